/*
 * Calls PlaySoundEvents once in Awake on each listed skeleton's animation state.
 */
using UnityEngine;
using Spine.Unity;

public class RegisterSoundEventsForSkeletons : MonoBehaviour
{
    public SkeletonAnimation[] skeletons;

    private void Awake() {
        for (int i = 0; i < skeletons.Length; i++) {
            skeletons[i].state.PlaySoundEvents();
        }
    }
}
