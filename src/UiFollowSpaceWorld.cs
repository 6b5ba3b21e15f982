/*
 * Keeps a UI element over a point in the world on each physics step. The element follows the level
 * manager's current camera and is hidden by a zero scale when the point is behind the camera or
 * farther than MaxHideDistance. Otherwise the point is projected to the screen, converted into
 * TargetRect local coordinates and used as anchoredPosition. The element can also be scaled by
 * distance.
 */
using UnityEngine;

public class UiFollowSpaceWorld : MonoBehaviour
{
    public Camera TargetCamera;
    public float MinScale;
    public float MaxScale;
    public float MinDistance;
    public float MaxDistance;
    public bool AutoScale;
    public Transform Target;
    public RectTransform TargetRect;
    public Vector3 Offset;
    private Vector2 screenPos; // 屏幕坐标
    private Vector2 localCanvasPos; // 转换后的 Canvas 坐标！
    public float MaxHideDistance = 100;
    private Vector3 targetPosition;
   
    private void FixedUpdate()
    {
        
         UpdatePosition();
        
    }
    public void UpdatePosition()
    {
        // The camera is read again each step, so the element follows any camera switch.
        if(TargetCamera!=GameManager.Instance.levelManager.curGameCamera)
        {
            TargetCamera = GameManager.Instance.levelManager.curGameCamera;
        }  
        if (Target != null && TargetRect != null&& TargetCamera!=null)
        {
            Vector3 dirToTarget = Target.position - TargetCamera.transform.position;

            // A dot product of zero or less puts the target at or behind the camera plane, where a
            // projected screen point would not match its place on screen.
            if ( Vector3.Dot(TargetCamera.transform.forward, dirToTarget) <= 0)
            {
                transform.localScale = Vector3.zero;
                return;
            }
             // Offset is in Target's local space, so it turns and scales with the target.
             targetPosition = Target.TransformPoint(Offset);
            float dis = Vector3.Distance(TargetCamera.transform.position, targetPosition);
            if(dis> MaxHideDistance)
            {
                transform.localScale = Vector3.zero;
                return;
            }
            transform.localScale = Vector3.one;
            screenPos = TargetCamera.WorldToScreenPoint(targetPosition);
            // A null camera is what this conversion expects for a Screen Space - Overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(TargetRect, screenPos, null, out localCanvasPos);
            GetComponent<RectTransform>().anchoredPosition = localCanvasPos;
            
             if (AutoScale)
            {
               
                // If MinDistance equals MaxDistance, every distance falls into one of the first
                // two branches, so the division below never sees zero.
                if (dis <= MinDistance)
                {
                    transform.localScale = Vector3.one*MaxScale;
                }
                else if (dis >= MaxDistance)
                {
                    transform.localScale = Vector3.one * MinScale;
                }
                else
                {
                    // Example: with MinDistance 10, MaxDistance 30, MinScale 0.5, MaxScale 1.5 and
                    // dis 20, p is 0.5 and the scale is 1.0; nearer targets grow toward MaxScale.
                    float p = (MaxDistance - dis) / (MaxDistance - MinDistance);
                    transform.localScale = Vector3.one * (MinScale+p*(MaxScale-MinScale));
                }
            }
        }
    }
}
