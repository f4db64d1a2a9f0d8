using UnityEngine;

/// <summary>
/// What a pool of prefab copies is built from: the prefab and how many copies to create at start.
/// </summary>
public interface IPoolObjectData
{
    GameObject getPrefab { get; }
    int getStartCount { get; }
}
