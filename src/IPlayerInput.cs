/// <summary>
/// 玩家输入
/// </summary>
public interface IPlayerInput
{
    bool Up();

    bool Down();

    bool Left();

    bool Right();

    bool CreateBoom();
}
