using UnityEngine;

/// <summary>
/// A pool of copies of a prefab, made under parent; the copies keep the prefab's active state.
/// </summary>
public class ObjectsPoolMono<T> : ObjectsPool<T> where T : Component, IPoolObject
{
    public ObjectsPoolMono(GameObject prefab, Transform parent, int startCount)
        : base(startCount, () => CreateFromPrefab(prefab, parent))
    {
    }

    static T CreateFromPrefab(GameObject prefab, Transform parent)
    {
        GameObject newObject = GameObject.Instantiate(prefab, parent) as GameObject;
        return newObject.GetComponent<T>();
    }
}
