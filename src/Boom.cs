/*
 * Bomb timer state: each call to Update adds Time.deltaTime until the total reaches BurstTime,
 * then sets CanBurst and stops counting.
 */
using UnityEngine;

public class Boom 
{
    public Player Owner;

    public float BurstTime;

    public bool CanBurst;

    public int Range;

    public Vector2Int Pos;

    public PropData PropData;

    private float TimeCount = 0;

    public void Update()
    {
        if (!CanBurst)
        {
            TimeCount += Time.deltaTime;
            if (TimeCount >= BurstTime)
            {
                CanBurst = true;
            }
        }
    }
}
