/*
 * Plain data shapes for the server's JSON messages and HTTP replies, matched by Newtonsoft.Json on
 * field names except where TeamInfo names its keys. NetMessage keeps data untyped until
 * UnityMessageBase<T> parses it into one of the payload classes here. RegularUnity and FirstUnity
 * carry the map grid and the player list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class NetMessage
{
    /// <summary>
    /// 指令名称
    /// </summary>
    public string message;

    /// <summary>
    /// 传递指令
    /// </summary>
    public object data;

    /// <summary>
    /// 操作时间
    /// </summary>
    public long ticker;

    /// <summary>
    /// Copied into UnityMessageBase.Time, with ticker into Ticker, by the typed message
    /// constructor.
    /// </summary>
    public System.DateTime timestamp;
}

public class NetMessage<T>
{
    /// <summary>
    /// 指令名称
    /// </summary>
    public string message;

    /// <summary>
    /// 传递指令
    /// </summary>
    public T data;
}

public class RegularUnity
{
    public UnityRegularMap map;

    public UnityPlayer[] players;
    public UnityBombExplosion bombrange;
}

public class Cell
{
    public TerrainType terrain;
    public ItemType item;
    public OwnershipStatus ownership;
    /// <summary>
    /// Compared with player ids to count each player's cells; ownership gives the team.
    /// </summary>
    public int owner_id;
    public bool has_bomb;
    public int shape;
}

public class UnityRegularMap
{
    /// <summary>
    /// Jagged rows, read as grid[i][j]; rows may differ in length.
    /// </summary>
    public Cell[][] grid;
}

public class UnityPlayer
{
    public int id;
    public string name;
    public Team team;
    public string TeamName;
    public string companyName;
    public PlayerStatus status;
    public List<PlayerExtraStatus> extra_status;
    /// <summary>
    /// Its y becomes the world z axis in NetPlayer.
    /// </summary>
    public Vector2_S position;
    public Direction direction;

    /// <summary>
    /// Forms the character prefab name: the style followed by UI.
    /// </summary>
    public string style;

    //糖果个数
    public int bombpackcount;

    //糖浆个数
    public int sweetpotioncount;

    //敏捷鞋个数
    public int agilitybootscount;

    //糖果盾个数
    public int candyshieldcount;
}

public class UnityBombExplosion
{
    public Vector2_S[] damage_range;
    public Vector2_S[] destroyed_obstacles;
}

public class FirstUnity
{
    public FirstUnityMap map;
    public UnityPlayer[] players;
}

public class FirstUnityMap
{
    public int map_id;
    public string name;
    public string description;
    public Cell[][] grid;
    public int totalTime;
    public string bgm;
    public MapStyle mapstyle;
}

public class EventCommand
{
    public RandomEventType Event;
    public int maxvote;
    public long timestamp;
}

public class Teams
{
    public TeamInfo[] teams;
}

public class TeamInfo
{
    /// <summary>
    /// The JSON key company_id binds to companyName.
    /// </summary>
    [JsonProperty("team_id")] public int teamid;
    [JsonProperty("company_id")] public string companyName;
    [JsonProperty("team_name")] public string teamName;
    [JsonProperty("red_skin")] public string redskin;
    [JsonProperty("blue_skin")] public string blueskin;
}

public class SetTeamRequest
{
    public int redteamid;
    public int blueteamid;
}

public class CheckTeamHealthRequest
{
    public int team_id;
}

public class GameResult
{
    public TeamResultInfo winner;
    public TeamResultInfo loser;
}

public class TeamResultInfo
{
    public Team teamtype;
    public string teamcompany;
    public string teamname;
    public string style;
    public int occupycount;
    public int killcount;
    public int itemcount;
}

public class MatchInfo
{
    public int match_id;
    public int red_team_id;
    /// <summary>
    /// Wins per team; their sum plus one gives the current round number.
    /// </summary>
    public int red_score;
    public int blue_team_id;
    public int blue_score;
    public string room_name;
    public int total_match_number;
}

//道具雨信息
public class ItemRainItem
{
    public Vector2_S pos;
    public ItemType itemtype;
}

public class ItemRain
{
    public ItemRainItem[] items;
}

public class LossGrid
{
    public int id;
    public int loss_grid_num;
}

public class AddGrid
{
    public int id;
    public int add_grid_num;
}

public class TeamNetHealth
{
    public bool is_healthy;
}
