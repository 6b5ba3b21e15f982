/*
 * Defines the internal message names that MessageCenter keys on and the message objects it
 * carries. UnityMessageBase holds only a name and times; UnityMessageBase<T> adds a Data payload
 * parsed from a NetMessage; two subclasses preset their names in their constructors.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// 消息类型封装
/// </summary>
public class UnityMessageGather
{
    //结束游戏
    public const string EndGame = "pleaseendgame";

    //地图状态信息
    public const string GameState = "gamestate";

    //初始化地图信息
    public const string InitialMap = "initialmap";

    //随机事件
    public const string RandomEvent = "randomevent";

    //结果
    public const string Result = "result";

    //游戏剩余时间
    public const string CountTime = "countdown";

    //道具雨
    public const string ItemRain = "itemrain";

    public const string CharacterUIState = "characterUIState";
    public const string CharacterLiveState = "characterLiveState";
    public const string MapObstacleChange = "mapchange";


    public const string LossGrid = "lossgrid";
    public const string AddGrid = "addgrid";

    public const string HeartBeat = "heartbeat";
    public const string LastGameEnded = "lastgameended";
}

/// <summary>
/// 基础类型，不携带具体数据
/// </summary>
public class UnityMessageBase
{
    public string MessageName;
    public long Ticker;
    public DateTime Time;
    public override string ToString()
    {
        // Serializes the runtime object, so subclass fields appear too.
        return JsonConvert.SerializeObject(this);
    }
}

/// <summary>
/// 携带具体数据
/// </summary>
/// <typeparam name="T"></typeparam>
public class UnityMessageBase<T> : UnityMessageBase
{
    public T Data;

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// The only constructor takes a NetMessage, so typed messages are always built from network
    /// data.
    /// </summary>
    public UnityMessageBase(NetMessage message)
    {
        if (typeof(T) == typeof(string))
        {
            // A string payload is cast as it is.
            Data = (T)message.data;
        }
        else if (typeof(T) == typeof(ValueType))
        {
            Data = (T)message.data;
        }
        else
        {
            // Other types, int included since int is not ValueType itself, parse the string form
            // of data as JSON.
            Data = JsonConvert.DeserializeObject<T>(message.data.ToString());
        }

        Ticker = message.ticker;
        Time = message.timestamp;
    }
}

public class CharacterUIStateMessage : UnityMessageBase
{
    public int PlayerId;
    public int CharacterUIState;

    public CharacterUIStateMessage()
    {
        MessageName = UnityMessageGather.CharacterUIState;
    }
}

public class CharacterLiveStateMessage : UnityMessageBase
{
    public int PlayerId;
    public PlayerStatus PlayerStatus;

    public CharacterLiveStateMessage()
    {
        MessageName = UnityMessageGather.CharacterLiveState;
    }
}
