/*
 * Turns each network message into a MessageCenter message, mapping the network name to an internal
 * name and, for messages with a payload, parsing data into a typed object. It only enqueues, so
 * handlers run later in MessageCenter's Update. A name that matches none of the branches is logged
 * and then dropped.
 */
using UnityEngine;

public class MessageDispatch
{
    public void Dispatch(NetMessage message)
    {
        // Every message other than game state is logged with its data.
        if (message.message != NetMessageGather.GameStateRes)
        {
            Debug.Log(message.message + message.data?.ToString());
        }

        if (message.message == NetMessageGather.PleaseEndGameRes)
        {
            // End-game, heartbeat and last-game-ended messages carry only a name; their data,
            // ticker and timestamp are not passed on.
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase
            {
                MessageName = UnityMessageGather.EndGame
            });
        }
        else if (message.message == NetMessageGather.GameStateRes)
        {
            // The typed constructor parses data at once, so a payload that fails to parse throws
            // here and nothing is queued.
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase<RegularUnity>(message)
            {
                MessageName = UnityMessageGather.GameState
            });
        }
        else if (message.message == NetMessageGather.InitialMapRes)
        {
            // The network name init maps to the internal name initialmap.
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase<FirstUnity>(message)
            {
                MessageName = UnityMessageGather.InitialMap
            });
        }
        else if (message.message == NetMessageGather.RandomEventRes)
        {
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase<RandomEventType>(message)
            {
                MessageName = UnityMessageGather.RandomEvent
            });
        }
        else if (message.message == NetMessageGather.ResultRes)
        {
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase<GameResult>(message)
            {
                MessageName = UnityMessageGather.Result
            });
        }
        else if (message.message == NetMessageGather.CountTimeRes)
        {
            // A countdown with data 90 becomes an int message, which the level panel shows as
            // 01:30.
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase<int>(message)
            {
                MessageName = UnityMessageGather.CountTime
            });
        }
        else if (message.message == NetMessageGather.ItemRainRes)
        {
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase<ItemRain>(message)
            {
                MessageName = UnityMessageGather.ItemRain
            });
        }
        else if (message.message == NetMessageGather.LossGridRes)
        {
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase<LossGrid>(message)
            {
                MessageName = UnityMessageGather.LossGrid
            });
        }
        else if (message.message == NetMessageGather.AddGridRes)
        {
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase<AddGrid>(message)
            {
                MessageName = UnityMessageGather.AddGrid
            });
        }
        else if (message.message == NetMessageGather.HeartBeatRes)
        {
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase
            {
                MessageName = UnityMessageGather.HeartBeat
            });
        }else if (message.message == NetMessageGather.LastGameEndedRes)
        {
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase
            {
                MessageName = UnityMessageGather.LastGameEnded
            });
        }
    }
}
