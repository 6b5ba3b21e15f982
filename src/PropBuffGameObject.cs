/*
 * When a buff prop is removed, it takes the named pickup effect from the pool at the prop's
 * position and sets its AutoInnerPool delay to 1 second. It adds that component if it is missing,
 * plays the pickup sound, then does the base removal.
 */
using UnityEngine;

public class PropBuffGameObject : PropGameObject
{
    public string pickupEffectName;

    public override void DestroySelf()
    {
        GameObject go = GameManager.Instance.gameObjectPoolManager.GetObject(pickupEffectName);
        go.transform.localPosition = transform.localPosition;

        AutoInnerPool auto = go.GetComponent<AutoInnerPool>();
        if (auto == null)
        {
            auto = go.AddComponent<AutoInnerPool>();
        }
        auto.DelayTime = 1f;
        GameManager.Instance.audioManager.PlayPropAudio();
        base.DestroySelf();

    }
}
