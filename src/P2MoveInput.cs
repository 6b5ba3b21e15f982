/*
 * Maps player two's controls to the arrow keys held for movement, and Return for a bomb, which
 * reports true only on the frame the key goes down.
 */
using UnityEngine;

public class P2MoveInput : IPlayerInput
{
    public bool Down()
    {
        return Input.GetKey(KeyCode.DownArrow);
    }
    public bool Left()
    {
        return Input.GetKey(KeyCode.LeftArrow);
    }

    public bool Right()
    {
        return Input.GetKey(KeyCode.RightArrow);
    }


    public bool Up()
    {
        return Input.GetKey(KeyCode.UpArrow);
    }

    public bool CreateBoom()
    {
        return Input.GetKeyDown(KeyCode.Return);
    }
}
