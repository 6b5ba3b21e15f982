/*
 * Lazy singleton: the first access to Instance with no live instance creates a GameObject named
 * after T, adds T to it and reuses it afterwards.
 */
using UnityEngine;

public class SingletonMonobehaviourAutoCreat<T> : MonoBehaviour where T : SingletonMonobehaviourAutoCreat<T>
{
    private static T instancce;

    public static T Instance
    {
        get
        {
            // Unity's equality treats a destroyed component as null, so a destroyed instance is
            // replaced on the next access.
            if (instancce == null)
            {
                instancce = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instancce;
        }
    }




}
