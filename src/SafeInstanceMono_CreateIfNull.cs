using UnityEngine;

/// <summary>
/// Holds only the field. Each T gets its own _instance, since statics are per closed generic type.
/// </summary>
public class SafeInstanceMono_CreateIfNull<T> : MonoBehaviour where T : Component
{
    protected static T _instance;
}
