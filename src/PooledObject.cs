using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object shown for a moment and used again instead of being destroyed, e.g. a flying coin.
/// Copies are made from a prefab and kept in that prefab's pool; a copy is free while it is
/// inactive.
/// </summary>
public class PooledObject : MonoBehaviour
{
    private const string canvasAboveUIName = "Canvas above UI";
    private const string canvasBelowUIName = "Canvas below UI";

    private static Dictionary<PooledObject, List<PooledObject>> pools = new Dictionary<PooledObject, List<PooledObject>>();

    /// <summary>
    /// Called on the prefab. Returns a free copy, or a new one when all are in use, active and
    /// placed last under the canvas of the given type.
    /// </summary>
    public T GetPooledInstance<T>(CanvasType canvasType) where T : PooledObject
    {
        List<PooledObject> pool;
        if (!pools.TryGetValue(this, out pool))
        {
            pool = new List<PooledObject>();
            pools.Add(this, pool);
        }
        // Copies are destroyed with the scene they were placed in.
        pool.RemoveAll(pooledObject => pooledObject == null);

        GameObject canvas = GameObject.Find(canvasType == CanvasType.AboveUI ? canvasAboveUIName : canvasBelowUIName);
        Transform parent = canvas != null ? canvas.transform : null;

        PooledObject instance = pool.Find(pooledObject => !pooledObject.gameObject.activeSelf);
        if (instance == null)
        {
            instance = Instantiate(gameObject, parent).GetComponent<PooledObject>();
            pool.Add(instance);
        }
        else
        {
            instance.transform.SetParent(parent, false);
        }

        instance.ResetObject();
        instance.gameObject.SetActive(true);
        return (T)instance;
    }

    /// <summary>
    /// Drawn above everything else on its canvas.
    /// </summary>
    public virtual void ResetObject()
    {
        transform.SetAsLastSibling();
    }

    public void ReturnToPool()
    {
        gameObject.SetActive(false);
    }
}
