/*
 * Keeps this component's object alive across scene loads.
 */
using UnityEngine;

public class DontDestory : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
