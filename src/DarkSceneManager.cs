/*
 * Links every WallDark under the level's map object parent to its grid neighbours whenever a
 * mapchange message arrives, then lets each wall refresh its shape.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DarkSceneManager : MonoBehaviour
{
    private Dictionary<int, List<int>> wallDarkMap;

    void Awake()
    {
        SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage("mapchange", OnMessage);
        wallDarkMap = new();
    }

    void OnDestroy()
    {
        SingletonMonobehaviour<MessageCenter>.Instance?.UnRegisterMessage("mapchange", OnMessage);
    }

    public void OnMessage(UnityMessageBase message)
    {
        RefreshShape();
    }

    public void RefreshShape()
    {
        // This dictionary is cleared but never filled.
        wallDarkMap.Clear();
        var wds = GameManager.Instance.levelManager.mapObjectParent.GetComponentsInChildren<WallDark>(true);
        // A linear search over all walls, inactive ones included, so each lookup scans the whole
        // array.
        WallDark GetWd(int x, int y)
        {
            return wds.FirstOrDefault(wd => wd.Pos.x == x && wd.Pos.y == y);
        }
        for(int i = 0; i < wds.Length; i++)
        {
            var current = wds[i];
            // Each missing link is looked up at x±1 or y±1, and the reverse link is set on the
            // neighbour. For example, a wall at (2,3) gains (1,3) as its left wall, and (1,3)
            // gains it as its right wall. Links already set are kept.
            if(current.leftWall == null)
            {
                var lw = GetWd(current.Pos.x - 1, current.Pos.y);
                if(lw != null)
                {
                    lw.rightWall = current;
                }
                current.leftWall = lw;
            }
			if (current.rightWall == null)
			{
				var rw = GetWd(current.Pos.x + 1, current.Pos.y);
				if (rw != null)
				{
					rw.leftWall = current;
				}
				current.rightWall = rw;
			}
			if (current.upWall == null)
			{
				var upw = GetWd(current.Pos.x, current.Pos.y + 1);
				if (upw != null)
				{
					upw.downWall = current;
				}
				current.upWall = upw;
			}
			if (current.downWall == null)
			{
				var dw = GetWd(current.Pos.x, current.Pos.y - 1);
				if (dw != null)
				{
					dw.upWall = current;
				}
				current.downWall = dw;
			}
			// All four links of the current wall are settled before its own refresh runs.
			current.RefreshShape();
        }



    }
}
