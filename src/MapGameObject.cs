/*
 * Base for pooled map objects: Pos holds the grid cell, and DestroySelf returns the object to the
 * pool.
 */
using UnityEngine;

public class MapGameObject : MonoBehaviour
{
    [HideInInspector] public Vector2Int Pos;

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void DestroySelf()
    {
        GameManager.Instance.gameObjectPoolManager.Inner(gameObject);
    }
}
