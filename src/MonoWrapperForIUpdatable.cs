/*
 * Drives a plain IUpdatable from a MonoBehaviour: Create spawns a GameObject carrying this
 * wrapper, which calls the target every frame until it reports it can be removed.
 */
using UnityEngine;

public class MonoWrapperForIUpdatable : MonoBehaviour {
	private IUpdatable updatableObj;

    private bool disableAfter;
    private bool destroyAfter;

    public static void Create(IUpdatable target, bool disableAfter = true, bool destroyAfter = false) {
        MonoWrapperForIUpdatable mono = new GameObject("IUpdatableMonoWrapper").AddComponent<MonoWrapperForIUpdatable>();
        mono.updatableObj = target;
        mono.disableAfter = disableAfter;
        mono.destroyAfter = destroyAfter;
    }

    void Update() {
        updatableObj.Update();
        if (updatableObj.canBeRemovedFromUpdate) {
            // disableAfter wins; destroyAfter applies only when disableAfter is false, and with
            // both false the wrapper keeps calling the target.
            if (disableAfter)
                gameObject.SetActive(false);
            else if(destroyAfter)
                Destroy(gameObject);
        }
    }
}
