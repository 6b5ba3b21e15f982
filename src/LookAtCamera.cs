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
            // Faces the camera, then copies its right and up axes so the object stays aligned with
            // the screen.
            transform.forward = target.position - transform.position;
            transform.right = target.right;
            transform.up = target.up;
        }
    }
}
