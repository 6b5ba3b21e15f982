/*
 * Each time the object is enabled, waits until DelayTime is nonzero, then that many seconds, then
 * returns the object to the pool.
 */
using UnityEngine;
using System.Collections;

public class AutoInnerPool : MonoBehaviour
{
    public float DelayTime;

    private void OnEnable()
    {
        StartCoroutine(DelayDestory());
    }

    IEnumerator DelayDestory()
    {
        while (DelayTime == 0)
        {
            yield return null;
        }
        yield return new WaitForSeconds(DelayTime);
        GameManager.Instance.gameObjectPoolManager.Inner(gameObject);
    }
}
