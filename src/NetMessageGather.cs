/// <summary>
/// 消息类型封装
/// </summary>
public class NetMessageGather
{
    /// <summary>
    /// 加载地图
    /// </summary>
    public const string PleaseLoadMapReq = "pleaseloadmap";

    /// <summary>
    /// 开始游戏
    /// </summary>
    public const string PleaseStartGameReq = "pleasestartgame";

    /// <summary>
    /// 仿真医生发来心跳包测试
    /// </summary>
    public const string HeartBeatReq = "pong";


    /// <summary>
    /// 结束游戏
    /// </summary>
    public const string PleaseEndGameRes = "pleaseendgame";

    /// <summary>
    /// 游戏状态
    /// </summary>
    public const string GameStateRes = "gamestate";

    /// <summary>
    ///  初始地图信息
    /// </summary>
    public const string InitialMapRes = "init";

    /// <summary>
    /// 收到随机事件
    /// </summary>
    public const string RandomEventRes = "ramdomevent";

    /// <summary>
    /// 游戏结果
    /// </summary>
    public const string ResultRes = "result";

    /// <summary>
    /// 游戏剩余时间
    /// </summary>
    public const string CountTimeRes = "countdown";

    /// <summary>
    /// 道具雨
    /// </summary>
    public const string ItemRainRes = "itemrain";

    /// <summary>
    /// 地块变色信号
    /// </summary>
    public const string LossGridRes = "lossgrid";

    public const string AddGridRes = "addgrid";

    /// <summary>
    /// 心跳包测试
    /// </summary>
    public const string HeartBeatRes = "ping";

    /// <summary>
    /// 对局结束信号，请求下一局队伍信息
    /// </summary>
    public const string LastGameEndedRes = "lastgameended";
}
