/*
 * Data types for maps saved as JSON: a map stores its size, style, a cell grid indexed
 * [width][length], spawn points, duration and music name.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeField]
public class Vector2_S
{
    public static Vector2_S zero = new Vector2_S(0, 0);
    public static Vector2_S one = new Vector2_S(1, 1);
    public float x;
    public float y;
    private Vector2 m_Vector2;

    public Vector2_S(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
    public Vector2 Vector2()
    {
        // Vector2 is a struct, so the caller gets a copy, and later changes to the cached field do
        // not reach it.
        m_Vector2.x = x;
        m_Vector2.y = y;
        return m_Vector2;
    }

    public override string ToString()
    {
        return $"({x},{y})";
    }
}

public class MapCellShape
{
    public Dictionary<AreaType, List<string>> MapCellShapes;
}

public class MapCellData
{
    public AreaType AreaType;
    public int Shape;
}

public class Map
{
    public string MapName;
    public MapStyle MapStyle;
    public int Length;
    public int Width;
    public MapCellData[][] MapCells;
	public List<Vector2_S> BornPoints;
    public float TotalTime;
    public string Bgm;
}
