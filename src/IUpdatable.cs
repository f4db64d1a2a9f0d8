using UnityEngine;

/// <summary>
/// Holders stop updating an object once canBeRemovedFromUpdate is true after its Update.
/// </summary>
public interface IUpdatable
{
    bool canBeRemovedFromUpdate { get; }//NOTE IF YOU OVERRIDE THE INTERFACE REMEMEBER TO INCLUDE IT BECAUSE WE REMOVE IUPDATE OBJECTS AFTER UPDATING THEM WHEN THEY ARE NOT ACTIVE!
    void Update();
}
