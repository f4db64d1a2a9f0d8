using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One ObjectsPoolMono per data entry, found by the name of the entry's prefab.
/// </summary>
public class MultipleObjectsPool<TData, TObj> where TData : IPoolObjectData where TObj : Component, IPoolObject
{
    private Dictionary<string, ObjectsPoolMono<TObj>> pools;

    public MultipleObjectsPool(TData[] data, Transform parent)
    {
        pools = new Dictionary<string, ObjectsPoolMono<TObj>>();
        // A manager created from code has no data, and an entry may lack a prefab: no pool.
        if (data == null)
            return;
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i].getPrefab != null)
                pools[data[i].getPrefab.name] = new ObjectsPoolMono<TObj>(data[i].getPrefab, parent, data[i].getStartCount);
        }
    }

    /// <summary>
    /// Null for a name that no entry has.
    /// </summary>
    public TObj GetObjectFromPoolByName(string name)
    {
        ObjectsPoolMono<TObj> pool;
        if (pools.TryGetValue(name, out pool))
            return pool.GetObjectFromPool();
        return null;
    }

    public List<TObj> GetAllObjectsInPool()
    {
        List<TObj> result = new List<TObj>();
        foreach (var pool in pools.Values)
        {
            pool.ExecuteOnAll(result.Add);
        }
        return result;
    }
}
