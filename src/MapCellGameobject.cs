/*
 * Map cell that records its ownership and, when removed, shrinks over half a second before
 * returning to the pool.
 */
using DG.Tweening;
using UnityEngine;

public class MapCellGameobject : MapGameObject
{
    public OwnershipStatus OwnershipStatus;

    public virtual void UpdateState(OwnershipStatus OwnershipStatus)
    {
        this.OwnershipStatus = OwnershipStatus;
    }

    public override void DestroySelf()
    {
        transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
        {
            // Scale is restored before pooling, so a reused cell does not appear at zero size.
            transform.localScale = Vector3.one;
            GameManager.Instance.gameObjectPoolManager.Inner(gameObject);
        });
    }
}
