/*
 * Shows a floor tile's team colour: hidden when unowned or in an unlisted state, tinted color2 for
 * red ownership and color1 for blue.
 */
using UnityEngine;

public class Floor1 : MapCellGameobject
{
    public Color color2, color1;

    Material material;

    public MeshRenderer meshRenderer;

    private void Awake()
    {
        // Reading .material gives this renderer its own material instance, so tinting one tile
        // leaves other tiles that share the asset unchanged; the tile starts hidden until a state
        // arrives.
        material = meshRenderer.material;
        meshRenderer.enabled = false;
    }
    public override void UpdateState(OwnershipStatus OwnershipStatus)
    {
        base.UpdateState(OwnershipStatus);
        switch (OwnershipStatus)
        {
            case OwnershipStatus.OwnershipNone:
                meshRenderer.enabled = false;
                break;
            case OwnershipStatus.OwnershipRed:
                meshRenderer.enabled = true;
                material.color = color2;
                break;
            case OwnershipStatus.OwnershipBlue:
                meshRenderer.enabled = true;
                material.color = color1;
                break;
            default:
                meshRenderer.enabled = false;
                break;
        }
    }
}
