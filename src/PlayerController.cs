/*
 * Rolls the object's Rigidbody by applying torque from the horizontal and vertical input axes,
 * scaled by Speed.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public float Speed;
    private void Update()
    {
        float x = Input.GetAxis("Horizontal");
        float z = Input.GetAxis("Vertical");
        GetComponent<Rigidbody>().AddTorque(new Vector3(z, 0, -x) * Speed * Time.deltaTime);
    }
}
