using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    private Transform target;

    private void Update()
    {
        // The active game camera can change when the view switches, so it is re-read every frame.
        if (target != GameManager.Instance.levelManager.curGameCamera.transform)
        {
            target = GameManager.Instance.levelManager.curGameCamera.transform;
        }

        if (target != null)
        {
            // Faces the camera, with the camera's up axis as its own so the object stays upright on
            // the screen.
            transform.rotation = Quaternion.LookRotation(target.position - transform.position, target.up);
        }
    }
}
