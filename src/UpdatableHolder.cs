using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Updates every held object each frame and drops those whose canBeRemovedFromUpdate is true
/// after their Update, as MonoWrapperForIUpdatable does for one object. Paused, nothing is updated.
/// </summary>
public class UpdatableHolder : SafeInstanceMono_CreateIfNull<UpdatableHolder>
{
    private List<IUpdatable> updatableObjects = new List<IUpdatable>();

    private bool paused;

    /// <summary>
    /// An object already held is not added twice.
    /// </summary>
    public void AddToUpdate(IUpdatable updatable)
    {
        if (!updatableObjects.Contains(updatable))
            updatableObjects.Add(updatable);
    }

    public void ClearUpdatableObjects()
    {
        updatableObjects.Clear();
    }

    public static void TogglePauseState(bool pause)
    {
        instance.paused = pause;
    }

    void Update()
    {
        if (paused)
            return;

        // Indexed, because an Update may add objects or clear the list.
        for (int i = 0; i < updatableObjects.Count; i++)
        {
            IUpdatable updatable = updatableObjects[i];
            updatable.Update();
            if (updatable.canBeRemovedFromUpdate && updatableObjects.Remove(updatable))
                i--;
        }
    }
}
