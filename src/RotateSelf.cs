/*
 * Spins the object about its own up axis by Speed degrees per second.
 */
using UnityEngine;

public class RotateSelf : MonoBehaviour
{
    public float Speed;

    private void Update()
    {
        transform.Rotate(Vector3.up, Speed * Time.deltaTime);
    }
}
