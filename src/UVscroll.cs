using UnityEngine;

public class UVscroll : MonoBehaviour
{

    public float scrollSpeedX = 0.5f;
    public float scrollSpeedY = 0.5f;
    public int materialId;

    private Renderer rend;
    // Start is called before the first frame update
    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // The offset comes from total elapsed time rather than accumulating per frame; at 0.5 it
        // reads 5 after 10 seconds.
        float offsetU = Time.time * scrollSpeedX;
        float offsetV = Time.time * scrollSpeedY;

        // materialId must index an existing slot; materials hands back this renderer's own copies.
        rend.materials[materialId].SetTextureOffset("_MainTex", new Vector2(offsetU, offsetV));
    }
}
