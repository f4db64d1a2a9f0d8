using UnityEngine;

/// <summary>
/// This singleton will first find the instance on first acces, so if there is already an item in the scene it will use that one, otherwise it creates a new one.
/// </summary>
public class SafeInstanceMono_FindBeforeCreate<T> : MonoBehaviour where T : SafeInstanceMono_FindBeforeCreate<T>
{
    protected static T _instance;
    public static T instance {
        get {
            // Unity's null check treats a destroyed instance as null, so it is looked up again.
            if (_instance == null) {
                // An object found in the scene is used as is; Init runs only for one created here.
                _instance = FindObjectOfType<T>();

                if (_instance == null) {
                    _instance = new GameObject().AddComponent<T>();
                    _instance.name = _instance.GetType() + "_INSTANCE";

                    _instance.Init();
                }
            }

            return _instance;
        }
    }

    protected virtual void Init() {

    }
}
