/*
 * Queues named messages and delivers them on the main thread. SendMessage only enqueues under a
 * lock, so any thread may call it; Update drains the queue each frame and invokes the handlers
 * registered for each message's name. Awake builds the dictionary and the queue, so registering
 * before it runs throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MessageCenter : SingletonMonobehaviour<MessageCenter>
{
    private Dictionary<string, Action<UnityMessageBase>> MessageActions;

    private Queue<UnityMessageBase> messageQueue;
    object lockObj = new object();

    private void Awake()
    {
        base.Awake();
        MessageActions = new Dictionary<string, Action<UnityMessageBase>>();
        messageQueue = new Queue<UnityMessageBase>();
    }

    /// <summary>
    /// 注册方法
    /// </summary>
    /// <param name="messageName"></param>
    /// <param name="action"></param>
    public void RegisterMessage(string messageName, Action<UnityMessageBase> action)
    {
        if (MessageActions.ContainsKey(messageName))
        {
            // Handlers for a name are chained into one multicast delegate and called in the order
            // they were added.
            MessageActions[messageName] += action;
        }
        else
        {
            MessageActions.Add(messageName, action);
        }
    }

    /// <summary>
    /// 删除方法
    /// </summary>
    /// <param name="messageName"></param>
    /// <param name="action"></param>
    public void UnRegisterMessage(string messageName, Action<UnityMessageBase> action)
    {
        if (MessageActions.ContainsKey(messageName))
        {
            if (MessageActions[messageName] != null)
            {
                // The key stays after its last handler is removed, leaving a null delegate that
                // Update skips.
                MessageActions[messageName] -= action;
            }
        }
        else
        {
            Debug.Log(string.Format("MessageCenter don't contains message: {0}", messageName));
        }
    }

    /// <summary>
    /// 发送消息
    /// </summary>
    /// <param name="message"></param>
    public void SendMessage(UnityMessageBase message)
    {
        lock (lockObj)
        {
            messageQueue.Enqueue(message);
        }
    }

    private void Update()
    {
        lock (lockObj)
        {
            // The lock is held while handlers run; C# locks are reentrant, so a handler that calls
            // SendMessage on the main thread adds to this queue, and its message is handled in the
            // same pass.
            while (messageQueue.Count > 0)
            {
                var item = messageQueue.Dequeue();
                if (item != null)
                {
                    // Messages whose name has no registered handler are dropped.
                    if (MessageActions.ContainsKey(item.MessageName) == true)
                    {
                        Action<UnityMessageBase> unityMessages;
                        MessageActions.TryGetValue(item.MessageName, out unityMessages);
                        unityMessages?.Invoke(item);
                    }
                }
            }
        }
    }
}
