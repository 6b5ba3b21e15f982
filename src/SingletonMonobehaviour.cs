using UnityEngine;

/// <summary>
/// The instance is set in Awake and cleared in its own OnDestroy, so it is null before Awake and
/// after destruction. When there are two instances, the later one wins.
/// </summary>
public class SingletonMonobehaviour<T> : MonoBehaviour where T : SingletonMonobehaviour<T>
{
    private static T instancce;

    public static T Instance
    {
        get
        {
            return instancce;
        }
    }

    protected void Awake()
    {
        instancce = (T)this;
    }

    protected void OnDestroy()
    {
        if (instancce == this)
            instancce = null;
    }

}
