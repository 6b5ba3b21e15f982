/*
 * Destroys its own GameObject once DelayTime seconds have passed after Start, using a coroutine
 * wait.
 */
using UnityEngine;
using System.Collections;

public class AutoDestory : MonoBehaviour {

    public float DelayTime;
    // Use this for initialization
    void Start () {
        StartCoroutine(DelayDestory());
	}

    IEnumerator DelayDestory()
    {
        yield return new WaitForSeconds(DelayTime);
        Destroy(this.gameObject);
    }
}
