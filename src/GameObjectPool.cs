/*
 * Reuses instances of Resources prefabs, with one pool per resource path. GameObjectPoolManager
 * creates a pool the first time a path is requested. Every instance a pool creates carries a
 * PoolGameObject holding that path, which Inner uses to route a returned object back. Objects
 * without that tag, or whose path has no pool, are destroyed instead.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PoolGameObject : MonoBehaviour
{
    internal string path;

}

public class GameObjectPool
{

    private GameObject prefab;

    private string path;

    private GameObject PoolParent;

    Queue<GameObject> pool = new();

    public GameObjectPool(string name)
    {
        this.path = name;
        PoolParent = new();
        // The holder is named after the last path segment, so a path like Effects/Boom gives
        // GameObjectPool_Boom, and it survives scene loads.
        PoolParent.name = "GameObjectPool_" + name.Split("/", System.StringSplitOptions.None).Last();
        GameObject.DontDestroyOnLoad(PoolParent);
    }

    public GameObject GetGameObject()
    {
        GameObject res;
        if(pool.Count > 0)
        {
            res = pool.Dequeue();
        }
        else
        {
            if(prefab == null)
            {
                // The prefab is loaded on the first miss and cached for later misses.
                prefab = Resources.Load<GameObject>(this.path);
            }
            res = GameObject.Instantiate(prefab);
            res.AddComponent<PoolGameObject>().path = path;
        }
        res.SetActive(true);
        // The object is detached from the pool holder, so the zero local position is the world
        // origin; callers place the object afterwards.
        res.transform.SetParent(null);
        res.transform.localPosition = Vector3.zero;
        return res;
    }

    public void Inner(GameObject GO)
    {
        if(GO != null)
        {
            GO.SetActive(false);
            GO.transform.SetParent(PoolParent.transform);
            GO.transform.localPosition = Vector3.zero;
            GO.transform.localRotation = Quaternion.identity;
            pool.Enqueue(GO);
        }
    }

    public void Dispose()
    {
        // Only idle pooled objects are destroyed; instances still handed out are left alone.
        while (pool.Count > 0)
        {
            GameObject.Destroy(pool.Dequeue());
        }
        GameObject.Destroy(prefab);
        prefab = null;
        GameObject.Destroy(PoolParent);
        PoolParent = null;
    }

}
/// <summary>
/// 对象池
/// </summary>
public class GameObjectPoolManager
{

    Dictionary<string, GameObjectPool> poolDic;

    public GameObjectPoolManager()
    {
        poolDic = new();
    }

    public GameObject GetObject(string name)
    {
        if (poolDic.ContainsKey(name))
        {
            return poolDic[name].GetGameObject();
        }
        var pool = new GameObjectPool(name);
        poolDic.Add(name, pool);
        return pool.GetGameObject();
    }

    public void Inner(GameObject GO)
    {
        var com = GO.GetComponent<PoolGameObject>();
        if(com != null)
        {
            if(poolDic.ContainsKey(com.path))
            {
                poolDic[com.path].Inner(GO);
            }
            else
            {
                GameObject.Destroy(GO);
            }
        }
        else
        {
            GameObject.Destroy(GO);
        }
    }

    public void Dispose()
    {
        foreach (var item in poolDic.Values)
        {
            item.Dispose();
        }
        poolDic.Clear();
    }
}
