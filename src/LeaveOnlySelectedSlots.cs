/*
 * In Awake, initializes the first SkeletonAnimation in this object or its children and clears the
 * attachment of every slot whose name is not listed in slotsToLeave.
 */
using UnityEngine;
using Spine;
using Spine.Unity;


public class LeaveOnlySelectedSlots : MonoBehaviour
{
    [SpineSlot]
    public string[] slotsToLeave;
    public int checkNumbers = 1;


    void Awake()
    {
        var skeletonAnimation = GetComponentInChildren<SkeletonAnimation> ();
        if (skeletonAnimation != null) {
            skeletonAnimation.Initialize(false);

            var slotsList = skeletonAnimation.skeleton.Slots;
            bool needToDisableAttachment = true;
            int count = 0;
            foreach (var slot in slotsList) {
                needToDisableAttachment = true;
                count = 0;
                for (int i = 0; i < slotsToLeave.Length; i++) {
                    if (slot.data.name == slotsToLeave[i]) {
                        needToDisableAttachment = false;
                        count++;
                        // The break only ends the search early once the name has matched
                        // checkNumbers times. Any single match already keeps the slot, so with
                        // checkNumbers at 1 the first match keeps it and stops the search.
                        if (count == checkNumbers) {
                            break;
                        }
                    }
                }
                if (needToDisableAttachment) {
                    slot.attachment = null;

                }
            }
        }

    }

    void Start()
    {

    }


}
