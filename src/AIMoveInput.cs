/// <summary>
/// Input source driven by other code: each IPlayerInput query, including CreateBoom, returns the
/// current value of its matching public flag.
/// </summary>
public class AIMoveInput : IPlayerInput
{
    public bool MoveDown;

    public bool MoveUp;

    public bool MoveLeft;

    public bool MoveRight;

    public bool Boom;

    public bool Down()
    {
        return MoveDown;
    }

    public bool Left()
    {
        return MoveLeft;
    }

    public bool Right()
    {
        return MoveRight;
    }

    public bool Up()
    {
        return MoveUp;
    }

    public bool CreateBoom()
    {
        return Boom;
    }
}
