/*
 * Base class for singleton components of type T: Instance returns a cached object and searches the
 * scene for one on first use. Awake of a global copy keeps the first one alive across scene loads
 * and destroys any later duplicate, then calls the subclass hook OnStart.
 */
using UnityEngine;

/// <summary>
/// 所有单例组件脚本的父类型
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    ///<value> 单例属性 </value>
    private static T instance;
    public static T Instance{
        get{
            if (instance ==null){
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }
    
    /// <value> 是否创建为全局物体 </value>
    public bool global =true;


    private void Awake() {
        if (global)
        {
            // If Instance was read before this Awake, it may already hold this very component, so
            // the comparison keeps it rather than destroying it.
            if (instance != null && instance!= gameObject.GetComponent<T>())
            {
                Destroy(gameObject);
                
                return;
            }     
            DontDestroyOnLoad(gameObject);
            
            instance = gameObject.GetComponent<T>();   
        }
        OnStart();
    }

    /// <summary>
    /// Subclasses put their setup here because Awake is private; a destroyed duplicate returns
    /// before reaching it.
    /// </summary>
    protected virtual void OnStart()
    {
       
    }
}
