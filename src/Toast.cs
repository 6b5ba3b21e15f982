/*
 * A single popup message: Show sets the text and restarts a timer that defaults to 2 seconds. When
 * the timer ends, the toast returns itself to its ToastManager.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Toast : MonoBehaviour
{
    public TMP_Text Text;
    internal ToastManager ToastManager;
    float Time;
    public void Show(string content,float time=2)
    {
        Time = time;
        Text.text = content;
        // Restarting the timer means a second Show counts the full time again from that call.
        StopAllCoroutines();
        StartCoroutine(CountTime());
    }
    IEnumerator CountTime()
    {
        yield return new WaitForSeconds(Time);
        ToastManager.Recycle(this);
    }
}
