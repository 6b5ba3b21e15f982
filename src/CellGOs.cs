/*
 * Keeps the terrain, item and bomb objects for one map cell in step with the cell's latest data.
 * UpdateGOs compares the new Cell with the stored one and rebuilds only the parts that changed,
 * placing new objects at (Pos.x, 0, Pos.y), then stores the new cell for the next comparison. Pos
 * must be set before the first call.
 */
using UnityEngine;

public class CellGOs
{
    /// <summary>
    /// 地形预制体
    /// </summary>
    public MapCellGameobject TerrainGO;

    /// <summary>
    /// 道具预制体
    /// </summary>
    public PropGameObject ItemGO;

    /// <summary>
    /// 炸弹体
    /// </summary>
    public MapGameObject BombGO;

    public Cell cell;

    public Vector2Int Pos;

    public void UpdateGOs(Cell newCell)
    {
        // A null stored cell means this is the first call, so everything is built; terrain is
        // rebuilt when its type or shape changes, and a null result from the level manager leaves
        // no terrain.
        if (cell == null || newCell.terrain != cell.terrain || newCell.shape != cell.shape)
        {
            if (TerrainGO != null)
            {
                TerrainGO.DestroySelf();
            }

            var terraingo = GameManager.Instance.levelManager.CreateTerrain(newCell.terrain,newCell.shape);
            if (terraingo == null)
            {
                TerrainGO = null;
            }
            else
            {
                terraingo.Pos = Pos;
                TerrainGO = terraingo;
                terraingo.gameObject.transform.localPosition = new Vector3(Pos.x, 0, Pos.y);
                TerrainGO?.UpdateState(newCell.ownership);
            }
        }
        // An ownership-only change updates the terrain's state without rebuilding it.
        if (cell != null && cell.ownership != newCell.ownership)
        {
            TerrainGO?.UpdateState(newCell.ownership);
        }
        if (cell == null || cell.item != newCell.item)
        {
            if (ItemGO != null)
            {
                ItemGO.DestroySelf();
            }
            var itemGO = GameManager.Instance.levelManager.CreateProp(newCell.item);
            if (itemGO == null)
            {
                ItemGO = null;
            }
            else
            {
                itemGO.Pos = Pos;
                ItemGO = itemGO;
                itemGO.gameObject.transform.localPosition = new Vector3(Pos.x, 0, Pos.y);
            }
        }

        if (cell == null || cell.has_bomb != newCell.has_bomb)
        {
            // Bomb removal destroys the old object; bomb appearance creates a new one.
            if (cell != null && cell.has_bomb && BombGO != null)
            {
                BombGO.DestroySelf();
            }
            else if (newCell.has_bomb)
            {
                var bombGO = GameManager.Instance.levelManager.CreateBomb();

                if (bombGO != null)
                {
                    bombGO.Pos = Pos;
                    BombGO = bombGO;
                    BombGO.gameObject.transform.localPosition = new Vector3(Pos.x, 0, Pos.y);
                }

            }
            else
            {
                BombGO = null;
            }
        }
        cell = newCell;
    }
}
