/*
 * Check reports whether minTime seconds have passed since Reset last recorded the time.
 */
using UnityEngine;

public class ClickCheck : MonoBehaviour
{
    public float minTime;
    private float lastTime;
    public bool Check()
    {
        return Time.time - lastTime >= minTime;
    }

    public void Reset()
    {
        lastTime = Time.time;
    }
}
