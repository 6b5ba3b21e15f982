/*
 * Turns on and plays a list of particle systems together, and by default turns them off again 5
 * seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class YanhuaManager : MonoBehaviour
{
   public List<ParticleSystem> yanhuas;
   Coroutine  autoCloseCor;
    public void Play(bool autoClose=true)
    {
        // Cancels any pending close, so an earlier timer cannot cut a later play short. With
        // autoClose false, the effects stay on until Close is called.
        if (autoCloseCor != null)
        {
            StopCoroutine(autoCloseCor);
            autoCloseCor = null;
        }
        for (int i = 0; i < yanhuas.Count; i++)
        {
            yanhuas[i].gameObject.SetActive(true);
            yanhuas[i].Play();
        }
        if(autoClose)
            this.autoCloseCor = StartCoroutine(AutoClose());
    }

    IEnumerator AutoClose()
    {
        yield return new WaitForSeconds(5);
        Close();
    }

    public void Close()
    {
        for (int i = 0; i < yanhuas.Count; i++)
        {
            // Close only deactivates the GameObjects and does not touch any pending auto-close
            // timer.
            yanhuas[i].gameObject.SetActive(false);
        }
    }
}
