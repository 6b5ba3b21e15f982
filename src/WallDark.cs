/*
 * Wall cell that shows one of its wallShapes models, chosen by which of its four neighbors are
 * also walls. Other code fills the neighbor links, and RefreshShape must run again whenever they
 * change. DestroySelf unlinks the wall from its neighbors and has each of them redraw without it
 * before the cell itself is removed.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class WallDark : MapCellGameobject
{
    public List<GameObject> wallShapes;
    internal WallDark leftWall;
    internal WallDark rightWall;
    internal WallDark upWall;
    internal WallDark downWall;
    internal bool Left => leftWall != null;
    internal bool Right => rightWall != null;
    internal bool Up => upWall != null;
    internal bool Down => downWall != null;
    /// <summary>
    /// The order matters: each value's position is used as an index into wallShapes.
    /// </summary>
    enum PosShape
    {
         four,
         three_R, 
         three_U,
         three_L,
         three_D,
         two_UD,
         two_LR,
         two_LD,
         two_LU,
         two_RU,
         two_RD,
         one_D,
         one_L,
         one_U,
         one_R,
         zero,
    }
    private PosShape posShape;
    /// <summary>
    /// Each of the 16 on/off combinations of the four neighbors matches exactly one condition, so
    /// posShape is always set. For example, a wall with only a left neighbor gets three_R, at
    /// position 1, so wallShapes[1] is shown. wallShapes needs all 16 models in the enum's order.
    /// </summary>
    public void RefreshShape()
    {
        //左右上下有没墙
        if (!Left && !Right && !Up && !Down) { posShape = PosShape.four; }
        if (Left && !Right && !Up && !Down) { posShape = PosShape.three_R; }
        if (!Left && !Right && !Up && Down) { posShape = PosShape.three_U; }
        if (!Left && Right && !Up && !Down) { posShape = PosShape.three_L; }
        if (!Left && !Right && Up && !Down) { posShape = PosShape.three_D; }
        if (!Left && !Right && Up && Down) { posShape = PosShape.two_UD; }
        if (Left && Right && !Up && !Down) { posShape = PosShape.two_LR; }
        if (!Left && Right && Up && !Down) { posShape = PosShape.two_LD; }
        if (!Left && Right && !Up && Down) { posShape = PosShape.two_LU; }
        if (Left && !Right && !Up && Down) { posShape = PosShape.two_RU; }
        if (Left && !Right && Up && !Down) { posShape = PosShape.two_RD; }
        if (Left && Right && Up && !Down) { posShape = PosShape.one_D; }
        if (!Left && Right && Up && Down) { posShape = PosShape.one_L; }
        if (Left && Right && !Up && Down) { posShape = PosShape.one_U; }
        if (Left && !Right && Up && Down) { posShape = PosShape.one_R; }
        if (Left && Right && Up && Down) { posShape = PosShape.zero; }
        // All models are hidden first, so exactly one stays visible.
        for (int i = 0; i < wallShapes.Count; i++)
        {
            wallShapes[i].SetActive(false);
        }
        wallShapes[(int)posShape].SetActive(true);
    }
    public override void DestroySelf()
    {
        if(leftWall!=null)
        {
            // The back-link is cleared before the neighbor refreshes; otherwise that neighbor
            // would still count this wall when it picks its shape.
            leftWall.rightWall = null;
            leftWall.RefreshShape();
            leftWall = null;
        }
        if (rightWall != null)
        {
            rightWall.leftWall = null;
            rightWall.RefreshShape();
            rightWall = null;
        }
        if (upWall != null)
        {
            upWall.downWall = null;
            upWall.RefreshShape();
            upWall = null;
        }
        if (downWall != null)
        {
            downWall.upWall = null;
            downWall.RefreshShape();
            downWall = null;
        }
        // The base removal runs only after every neighbor has been unlinked and redrawn.
        base.DestroySelf();
    }
}
