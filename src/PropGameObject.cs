/*
 * Map object carrying a PropData, which holds the prop's name and integer grid position.
 */
using UnityEngine;

public class PropGameObject : MapGameObject
{
    public PropData data;
}

public class PropData
{
    public string PropName;

    public Vector2Int position;
}
