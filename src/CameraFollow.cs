/*
 * Each frame places this object at the target's position plus a fixed offset.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform target;

    public Vector3 offset;

    private void Update()
    {
        transform.position = target.position + offset;
    }
}
