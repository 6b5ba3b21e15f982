// Working replacement for the Best HTTP calls the scripts make (Best.HTTP, Best.WebSockets):
// requests over HttpClient and a WebSocket over ClientWebSocket. Every callback and event reaches
// the scripts on the main thread, in a frame, through the stand-in's player loop.
using System;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Best.HTTP.Request.Upload;
using Best.HTTP.Shared.PlatformSupport.Memory;
using UnityEngine;

namespace Best.HTTP.Shared.PlatformSupport.Memory
{
    public readonly struct BufferSegment
    {
        public readonly byte[] Data;
        public readonly int Offset;
        public readonly int Count;
        public BufferSegment(byte[] data, int offset, int count) { Data = data; Offset = offset; Count = count; }
    }
}

namespace Best.HTTP.Request.Upload
{
    public abstract class UploadStreamBase
    {
        internal abstract HttpContent CreateContent();
    }

    /// <summary>The value serialized as a JSON body (application/json).</summary>
    public class JSonDataStream<T> : UploadStreamBase
    {
        readonly string json;
        public JSonDataStream(T content) { json = Newtonsoft.Json.JsonConvert.SerializeObject(content); }
        internal override HttpContent CreateContent() => new StringContent(json, Encoding.UTF8, "application/json");
    }

    public class UploadSettings
    {
        public UploadStreamBase UploadStream { get; set; }
    }
}

namespace Best.HTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest req, HTTPResponse resp);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public string DataAsText { get; internal set; }
    }

    public class HTTPRequest
    {
        static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(20) };
        readonly HttpMethod method;
        readonly string url;
        readonly OnRequestFinishedDelegate callback;
        public UploadSettings UploadSettings { get; } = new UploadSettings();

        HTTPRequest(HttpMethod method, string url, OnRequestFinishedDelegate callback)
        {
            this.method = method; this.url = url; this.callback = callback;
        }

        public static HTTPRequest CreateGet(string url, OnRequestFinishedDelegate callback) => new(HttpMethod.Get, url, callback);
        public static HTTPRequest CreatePost(string url, OnRequestFinishedDelegate callback) => new(HttpMethod.Post, url, callback);

        /// <summary>Sends in the background; a request with no response calls back with resp null.</summary>
        public HTTPRequest Send()
        {
            Task.Run(async () =>
            {
                HTTPResponse resp = null;
                try
                {
                    using var msg = new HttpRequestMessage(method, url) { Content = UploadSettings.UploadStream?.CreateContent() };
                    using var r = await client.SendAsync(msg);
                    resp = new HTTPResponse { StatusCode = (int)r.StatusCode, Message = r.ReasonPhrase, DataAsText = await r.Content.ReadAsStringAsync() };
                }
                catch (Exception) { resp = null; }
                Engine.Post(() => callback?.Invoke(this, resp));
            });
            return this;
        }
    }
}

namespace Best.WebSockets
{
    public enum WebSocketStatusCodes : ushort { NormalClosure = 1000, ClosedAbnormally = 1006 }
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, BufferSegment buffer);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, WebSocketStatusCodes code, string message);

    public class WebSocket
    {
        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketBinaryDelegate OnBinary;
        public OnWebSocketClosedDelegate OnClosed;
        readonly Uri uri;
        readonly ClientWebSocket socket = new();
        readonly CancellationTokenSource cancel = new();
        readonly object sendLock = new();
        int closedReported;

        /// <summary>http and https map to ws and wss.</summary>
        public WebSocket(Uri uri)
        {
            var b = new UriBuilder(uri);
            if (b.Scheme == "http") b.Scheme = "ws";
            else if (b.Scheme == "https") b.Scheme = "wss";
            this.uri = b.Uri;
        }

        public void Open() => Task.Run(Run);

        async Task Run()
        {
            try { await socket.ConnectAsync(uri, cancel.Token); }
            catch (Exception e) { Closed(WebSocketStatusCodes.ClosedAbnormally, e.Message); return; }
            Engine.Post(() => OnOpen?.Invoke(this));
            var buffer = new byte[64 * 1024];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    var r = await socket.ReceiveAsync(buffer, cancel.Token);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        Closed((WebSocketStatusCodes)(ushort)(r.CloseStatus ?? WebSocketCloseStatus.NormalClosure), r.CloseStatusDescription ?? "");
                        return;
                    }
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    var data = message.ToArray();
                    message.SetLength(0);
                    if (r.MessageType == WebSocketMessageType.Text)
                        Engine.Post(() => OnMessage?.Invoke(this, Encoding.UTF8.GetString(data)));
                    else
                        Engine.Post(() => OnBinary?.Invoke(this, new BufferSegment(data, 0, data.Length)));
                }
            }
            catch (Exception e) { Closed(WebSocketStatusCodes.ClosedAbnormally, e.Message); }
        }

        void Closed(WebSocketStatusCodes code, string message)
        {
            if (Interlocked.Exchange(ref closedReported, 1) == 0)
                Engine.Post(() => OnClosed?.Invoke(this, code, message));
        }

        /// <summary>Safe from any thread.</summary>
        public void Send(string message)
        {
            lock (sendLock)
                socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        }

        public void Close()
        {
            Task.Run(async () =>
            {
                try { await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); }
                catch (Exception) { }
                Closed(WebSocketStatusCodes.NormalClosure, "");
                cancel.Cancel();
            });
        }
    }
}
