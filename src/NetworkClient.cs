/*
 * Keeps a WebSocket connection and moves JSON messages through it on two background threads.
 * SendMessage queues outgoing NetMessage objects. The Send thread serializes them and writes them
 * while the socket is open. Text frames and length-prefixed binary frames both end up as strings
 * in the response queue. The Recieve thread deserializes those strings and hands them to
 * MessageDispatch. Connet replaces any earlier socket and drops unsent requests, and OnClose calls
 * Reconnect, which reopens the socket once any client's socket has opened before.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Best.HTTP.Shared.PlatformSupport.Memory;
using Best.WebSockets;
using UnityEngine;

public class NetworkClient
{
    /// <summary>
    /// Static, so every NetworkClient shares it. OnOpen sets it, and Reconnect reads it to decide
    /// whether a closed socket should be reopened.
    /// </summary>
    public static bool NeedReconnet = false;

    /// <summary>
    /// SendMessage fills this from any thread and the Send thread drains it; SafeQueue's locking is
    /// what allows this cross-thread use.
    /// </summary>
    SafeQueue<NetMessage> RequestMessageQueue;
    /// <summary>
    /// Holds raw JSON strings from text frames and from ParsePackage; the Recieve thread drains it.
    /// </summary>
    SafeQueue<string> ResponseMessageQueue;

    public WebSocket webSocket;

    Thread SendThread;
    Thread ReceiveThread;

    /// <summary>
    /// OnOpen sets this and the close paths clear it; the Send thread dequeues requests only while
    /// it is true.
    /// </summary>
    internal bool Open;

    /// <summary>
    /// Loop condition for both worker threads; the finalizer clears it to end them.
    /// </summary>
    bool ThreadOn;

    MessageDispatch messageDispatch;

    string ipAdress;

    public Action OnClientOpen;
    public Action OnClientClose;


    public NetworkClient()
    {
        messageDispatch = new MessageDispatch();
        RequestMessageQueue = new SafeQueue<NetMessage>();
        ResponseMessageQueue = new SafeQueue<string>();
        ThreadOn = true;
        // Both threads start here, before any socket exists, so they run even while nothing is
        // connected.
        SendThread = new Thread(Send);
        SendThread.Start();

        ReceiveThread = new Thread(Recieve);
        ReceiveThread.Start();
    }

    ~NetworkClient()
    {
        // Clearing the flags first lets the loops end before the socket is closed and the threads
        // are aborted.
        Open = false;
        ThreadOn = false;

        if (webSocket != null)
        {
            webSocket.Close();
        }

        if (SendThread != null)
        {
            SendThread.Abort();
        }

        if (ReceiveThread != null)
        {
            ReceiveThread.Abort();
        }
    }

    public void Connet(string ipAdress)
    {
        if (webSocket != null)
        {
            // The handlers come off before the old socket closes so that its OnClose does not call
            // Reconnect and start a second connection.
            webSocket.OnOpen -= this.OnOpen;
            webSocket.OnMessage -= this.OnMessage;
            webSocket.OnBinary -= this.OnBinary;
            webSocket.OnClosed -= this.OnClose;
            webSocket.Close();
            Open = false;
            // Requests queued for the old connection are discarded, not resent on the new one.
            RequestMessageQueue.Clear();
        }
        this.ipAdress = ipAdress;

        // A malformed address makes new Uri throw here, after the old socket has already been
        // closed.
        webSocket = new WebSocket(new Uri(ipAdress));
        webSocket.OnOpen += this.OnOpen;
        webSocket.OnMessage += this.OnMessage;
        webSocket.OnBinary += this.OnBinary;
        webSocket.OnClosed += this.OnClose;
        webSocket.Open();
    }

    public void Close()
    {
        if (webSocket != null)
        {
            // This is the same teardown as in Connet, so closing this way does not trigger
            // Reconnect. ipAdress is kept, so a later Reconnect can reuse it.
            webSocket.OnOpen -= this.OnOpen;
            webSocket.OnMessage -= this.OnMessage;
            webSocket.OnBinary -= this.OnBinary;
            webSocket.OnClosed -= this.OnClose;
            webSocket.Close();
            Open = false;
            RequestMessageQueue.Clear();
        }
    }


    public void Reconnect()
    {
        // ipAdress stays unset until the first Connet, so a close before any connection does
        // nothing.
        if (NeedReconnet && !string.IsNullOrEmpty(ipAdress))
        {
            this.Connet(ipAdress);
        }
    }

    // 发送消息
    public void SendMessage(NetMessage message)
    {
        RequestMessageQueue.EnQueue(message);
    }

    // 接收消息
    public void RecieveMessage(string message)
    {
        ResponseMessageQueue.EnQueue(message);
    }


    /// <summary>
    /// Runs on SendThread. A request is dequeued only while Open is true, so requests queued during
    /// a reconnect wait for the next open socket unless Connet or Close clears them first. A
    /// serialization or send error is logged, and that message is dropped.
    /// </summary>
    public void Send()
    {
        while (ThreadOn && GameManager.Instance.GameRunning)
        {
            while (RequestMessageQueue.Count > 0)
            {
                if (Open)
                {
                    try
                    {
                        RequestMessageQueue.TryDequeue(out NetMessage message);
                        string messageStr = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                        webSocket.Send(messageStr);
                        Debug.Log($".......Send:{message.message}");
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }

                }
            }

        }
    }

    /// <summary>
    /// Runs on ReceiveThread, so MessageDispatch.Dispatch is called off Unity's main thread. A
    /// string that fails to deserialize or dispatch is logged together with its text and skipped.
    /// </summary>
    public void Recieve()
    {
        while (ThreadOn && GameManager.Instance.GameRunning)
        {
            while (ResponseMessageQueue.Count > 0)
            {
                ResponseMessageQueue.TryDequeue(out string message);
                try
                {
                    // A message dequeued after the game stops running is discarded, not
                    // dispatched.
                    if (GameManager.Instance.GameRunning)
                    {
                        NetMessage netMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<NetMessage>(message);
                        messageDispatch.Dispatch(netMessage);
                    }

                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message + message);
                }
            }

        }

    }

    public void OnOpen(WebSocket ws)
    {
        Debug.Log("...Open");
        Open = true;
        // Setting this is what lets later closes trigger Reconnect.
        NeedReconnet = true;
        OnClientOpen?.Invoke();
    }

    public void OnMessage(WebSocket ws, string message)
    {
        Debug.Log("Message....." + message);
        this.RecieveMessage(message);
    }

    public void OnBinary(WebSocket webSocket, BufferSegment data)
    {

        this.ReceiveData(data.Data, 0, data.Count);
    }

    public void OnClose(WebSocket ws, WebSocketStatusCodes code, string message)
    {
        Debug.Log("Close....." + message);
        Open = false;
        // Reconnect runs before the OnClientClose listeners, so a new socket may already be
        // opening when they run.
        this.Reconnect();
        OnClientClose?.Invoke();
    }

    #region 消息读取和拷贝
    /// <summary>
    /// Collects the bytes of binary frames. Its 65536-byte capacity limits how much unparsed data
    /// may be held, because ReceiveData throws instead of letting the stream grow.
    /// </summary>
    private MemoryStream stream = new MemoryStream(65536);
    /// <summary>
    /// Offset in the stream buffer where the next unparsed packet starts.
    /// </summary>
    private int readOffset = 0;
    /// <summary>
    /// Each packet is a 4-byte big-endian length followed by that many UTF-8 bytes.
    /// </summary>
    private int lengthbyteLength = 4;

    public void ReceiveData(byte[] data, int offset, int count)
    {
        // Example: with 65000 bytes pending, a 1000-byte frame throws because 66000 exceeds 65536,
        // and nothing is written.
        if (stream.Position + count > stream.Capacity)
        {
            throw new Exception("PackageHandler write buffer overflow");
        }

        stream.Write(data, offset, count);
        ParsePackage();
    }

    private bool ParsePackage()
    {
        // 先尝试解析一次,如果可以解析出一个包，则返回
        if (readOffset + lengthbyteLength < stream.Position)
        {
            byte[] lengthbyteArray = new byte[lengthbyteLength];
            Array.ConstrainedCopy(stream.GetBuffer(), readOffset, lengthbyteArray, 0, lengthbyteLength);
            // The header bytes are reversed before BitConverter reads them, so 00 00 01 02 reads
            // as 258 on a little-endian machine.
            Array.Reverse(lengthbyteArray);
            int length = BitConverter.ToInt32(lengthbyteArray, 0);

            // A negative or oversized length means the stream has lost its framing, so all
            // buffered data is dropped before the exception.
            if (length < 0 || length > stream.Capacity - lengthbyteLength)
            {
                readOffset = 0;
                stream.Position = 0;
                stream.SetLength(0);
                throw new Exception("PackageHandler ParsePackage faild,invalid package length");
            }

            // The long cast keeps a large length from overflowing the sum. Example: length 10 at
            // readOffset 0 needs Position to be at least 14.
            if ((long)length + readOffset + lengthbyteLength <= stream.Position)
            {
                byte[] protoBytes = new byte[length];
                Array.ConstrainedCopy(stream.GetBuffer(), readOffset + lengthbyteLength, protoBytes, 0, length);

                string message = UTF8Encoding.UTF8.GetString(protoBytes);
                if (message == null)
                {
                    throw new Exception("PackageHandler ParsePackage faild,invalid package");
                }


                this.RecieveMessage(message);
                // Moves past the header and the body, then recurses to parse any further complete
                // packet that is already buffered.
                readOffset += length + lengthbyteLength;

                return ParsePackage();
            }

        }

        // Moves the unparsed tail to the start of the buffer so the next frame is appended after
        // it. Example: Position 20 and readOffset 14 copy 6 bytes to offset 0 and set Position to
        // 6.
        if (readOffset > 0)
        {
            long lastLen = stream.Position - readOffset;
            if (readOffset < stream.Position)
            {

                Array.Copy(stream.GetBuffer(), readOffset, stream.GetBuffer(), 0, (stream.Position - readOffset));
            }


            readOffset = 0;
            stream.Position = lastLen;
            stream.SetLength(lastLen);

        }

        return true;
    }
    #endregion

}
