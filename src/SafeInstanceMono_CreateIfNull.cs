using UnityEngine;

/// <summary>
/// Each T gets its own _instance, since statics are per closed generic type. The instance is
/// created on first access, without looking in the scene, and kept across scene loads.
/// </summary>
public class SafeInstanceMono_CreateIfNull<T> : MonoBehaviour where T : Component
{
    protected static T _instance;
    public static T instance {
        get {
            // Unity's null check treats a destroyed instance as null, so it is created again.
            if (_instance == null) {
                _instance = new GameObject(typeof(T) + "_INSTANCE").AddComponent<T>();
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }
}
