/*
 * Quits on Escape and, as the application quits, sets GameManager.Instance.GameRunning to false.
 */
using UnityEngine;
using DG.Tweening;
using Newtonsoft.Json;
public class GlobalManager : MonoBehaviour
{
    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
    private void OnApplicationQuit() {
        GameManager.Instance.GameRunning = false;
    }
}
