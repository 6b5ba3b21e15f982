/// <summary>
/// 队伍
/// </summary>
public enum Team
{
    TeamRed,
    TeamBlue,
}

/// <summary>
/// 本地对局的阵营，P1 为蓝方，P2 为红方
/// </summary>
public enum TeamType
{
    P1,
    P2,
}

public enum OwnershipStatus
{
    OwnershipNone,
    OwnershipRed,
    OwnershipBlue,
}

public enum TerrainType
{
    TerrainEmpty,
    TerrainGrass,
    TerrainRock,
    TerrainSand,
    TerrainWall,
    TerrainBox,
}

public enum ItemType
{
    ItemNone,
    ItemBombPack,
    ItemCandyShield,
    ItemSweetPotion,
    ItemAgilityBoots,
}

/// <summary>
/// 地图风格；Length 放在最后，表示不覆盖服务器下发的风格
/// </summary>
public enum MapStyle
{
    Sweet,
    Dark,
    Huanghun,
    Alice,
    Length,
}

/// <summary>
/// 编辑器的区域类型；Normal 放在第一位，下拉框索引 0 即默认格子
/// </summary>
public enum AreaType
{
    Normal,
    void1,
    ground,
    ground2,
    ground3,
    wall2,
    mist,
}

public enum PlayerStatus
{
    PlayerStatusAlive,
    PlayerStatusDead,
}

public enum PlayerExtraStatus
{
    PlayerStatusInvincible,
    PlayerStatusLighting,
    PlayerStatusSoulSwap,
    PlayerStatusFight,
}

public enum Direction
{
    DirectionNone,
    DirectionUp,
    DirectionDown,
    DirectionLeft,
    DirectionRight,
}

public enum RandomEventType
{
    EventNone,
    EventSpeedBoost,
    EventBreak,
    EventBattle,
    EventItemRain,
    EventInvincibleMoment,
    EventSoulSwap,
    EventBombStorm,
    EventLightningBean,
}

/// <summary>
/// 角色头像的状态编号，与 CandyCharacterUIState 的 hello 一致
/// </summary>
public enum CharacterUIState
{
    HappyAction = 2,
}
