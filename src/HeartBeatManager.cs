/*
 * Answers each "heartbeat" message from the MessageCenter with a "pong" and restarts a six-second
 * wait; if no heartbeat arrives before that wait ends, NetClient is told to reconnect. The first
 * wait is started by StartHeartBeat when the game socket opens, and StopHeartBeat cancels it when
 * the socket closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeartBeatManager : MonoBehaviour
{
    public NetworkClient NetClient;
    float waitTime = 6;
    Coroutine HeartBeatCor = null;
    void Awake()
    {
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("heartbeat",OnMessage);
    }

    void OnDestroy()
    {
         SingletonMonobehaviour<MessageCenter>.Instance?.UnRegisterMessage("heartbeat",OnMessage);
    }

    IEnumerator HeartBeatWait()
    {
        yield return new WaitForSeconds(waitTime);
         // Reached only when no heartbeat restarted the coroutine within waitTime.
         NetClient.Reconnect();
        
    }

    public void StartHeartBeat()
    {
        // Stops any running wait first, so at most one wait runs at a time.
        StopHeartBeat();
         HeartBeatCor = StartCoroutine(HeartBeatWait());
    }

    public void StopHeartBeat()
    {
        if(HeartBeatCor != null)
        {
             StopCoroutine(HeartBeatCor);
             HeartBeatCor = null;
        }
       
    }


    public void OnMessage(UnityMessageBase message)
    {
        SendAnswer();
        StartHeartBeat();
    }

    public void SendAnswer()
    {
         NetClient.SendMessage(new NetMessage(){message="pong"});
    }

    
}
