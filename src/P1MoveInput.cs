/*
 * Maps player one's controls to the keyboard: W, A, S and D held for movement, and Space for a
 * bomb, which is true only on the frame the key goes down.
 */
using UnityEngine;

public class P1MoveInput : IPlayerInput
{
    public bool Down()
    {
        return Input.GetKey(KeyCode.S);
    }

    public bool Left()
    {
        return Input.GetKey(KeyCode.A);

    }

    public bool Right()
    {
        return Input.GetKey(KeyCode.D);
    }

    public bool Up()
    {
        return Input.GetKey(KeyCode.W);
    }

    public bool CreateBoom()
    {
        return Input.GetKeyDown(KeyCode.Space);
    }
}
