/*
 * Renders cropCamera into an off-screen texture of Size pixels and, each time Space is pressed,
 * copies that image into a CPU-side texture and saves it as a PNG under Application.dataPath. The
 * render texture must already be assigned to the camera, which Start does, before Update reads
 * from it.
 */
using System.IO;
using UnityEngine;

public class TakePhoto : MonoBehaviour
{
    public Camera cropCamera;
    public Vector2 Size;
    RenderTexture renderTexture;
    Texture2D texture2D;
    // Start is called before the first frame update
    void Start()
    {
        // Size is truncated to whole pixels, so (512.7, 256) gives a 512x256 target with a 32-bit
        // depth buffer.
        renderTexture = new RenderTexture((int)Size.x, (int)Size.y,32);
        texture2D= new Texture2D((int)Size.x, (int)Size.y, TextureFormat.ARGB32, false);
        cropCamera.targetTexture = renderTexture;
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Space)){

            // ReadPixels copies from whichever render texture is active, so the camera's target is
            // made active first and reset afterwards.
            RenderTexture.active = renderTexture;
         
            // 读取屏幕像素信息并存储为纹理数据，  
            texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            texture2D.Apply();
            RenderTexture.active = null;
            // 然后将这些纹理数据，成一个png图片文件  
            byte[] bytes = texture2D.EncodeToPNG();
            // The file name is the milliseconds since the Unix epoch in UTC, a double, so it may
            // carry a fractional part.
            File.WriteAllBytes(Application.dataPath + "/" +(System.DateTime.UtcNow- new System.DateTime(1970,1,1,0,0,0,0)).TotalMilliseconds.ToString()+ ".png", bytes);
        }
    }

    void OnDestroy()
    {
        Destroy(renderTexture);
        Destroy(texture2D);
    }
}
