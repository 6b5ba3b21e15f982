/*
 * Recolours a floor tile's team renderer: color2 for red ownership and color1 for blue.
 */
using UnityEngine;

public class Floor2 : MapCellGameobject
{
    public MeshRenderer teamRender;
    public Color color1, color2;

    private Material material;

    private void Awake()
    {
        material = teamRender.material;
    }

    public override void UpdateState(OwnershipStatus OwnershipStatus)
    {
        base.UpdateState(OwnershipStatus);
        switch (OwnershipStatus)
        {
            case OwnershipStatus.OwnershipRed:
                material.color = color2;
                break;
            case OwnershipStatus.OwnershipBlue:
                material.color = color1;
                break;
            // Unowned and unlisted states keep the last colour; this class never hides the
            // renderer.
            case OwnershipStatus.OwnershipNone:
                break;
        }
    }
}
