/*
 * Pools toast popups. ShowToast reuses an idle toast or makes a new one, and Recycle hides a
 * finished toast and adds it back. The list holds only idle toasts, and none are destroyed, so the
 * pool grows to the largest number shown at once.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ToastManager : MonoBehaviour
{
    public Transform ToastParent;
    public GameObject ToastPrefab;
    List<Toast> toasts;

    private void Awake()
    {
        toasts = new List<Toast>();
    }
    public void ShowToast(string content)
    {
         if(toasts.Count>0)
        {
            var toast = toasts[0];
            toast.transform.localScale=Vector3.one;
            toast.gameObject.SetActive(true);
            // Moving the toast to the last sibling draws it above the others under the same
            // parent.
            toast.transform.SetAsLastSibling();
            toast.Show(content);
            // The toast leaves the pool while it is shown and comes back through Recycle.
            toasts.Remove(toast);
        }
        else
        {
            Toast toast= Instantiate(ToastPrefab, ToastParent)?.GetComponent<Toast>();
            if (toast != null)
            {
                // A new toast needs this reference so that its timer can call Recycle.
                toast.ToastManager = this;
                toast.Show(content);
            }
        }
    }
    public void Recycle(Toast toast)
    {
        toast.gameObject.SetActive(false);
        // Checking for the toast first keeps a double Recycle from adding it twice.
        if(!toasts.Contains(toast))
        {
            toasts.Add(toast);
        }
    }
}
