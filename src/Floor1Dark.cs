/*
 * Shows a dark floor tile only while it is owned, swapping in matType2 for red and matType1 for
 * blue.
 */
using UnityEngine;

public class Floor1Dark : MapCellGameobject
{
    public MeshRenderer meshRenderer;

    public Material matType1;
    public Material matType2;

    private void Awake()
    {
        meshRenderer.enabled= false;
    }

	public override void UpdateState(OwnershipStatus OwnershipStatus)
	{
		base.UpdateState(OwnershipStatus);
		switch (OwnershipStatus)
		{
			// Unowned and unlisted states hide the renderer, which also starts hidden from Awake.
			case OwnershipStatus.OwnershipNone:
				meshRenderer.enabled = false;
				break;
			case OwnershipStatus.OwnershipRed:
				meshRenderer.enabled = true;
                meshRenderer.material = matType2;
				break;
			case OwnershipStatus.OwnershipBlue:
				meshRenderer.enabled = true;
                meshRenderer.material = matType1;
				break;
			default:
				meshRenderer.enabled = false;
				break;
		}
	}
}
