/*
 * Clears the attachments of the named slots on a Spine skeleton. This happens in Awake by default,
 * in Start if disableOnStart is set, or in both. Subclasses can override DisableSlots to change
 * how slots are hidden.
 */
using UnityEngine;
using Spine.Unity;


public class DisableSpineSlotsOnStart : MonoBehaviour
{
    [SpineSlot]
    public string[] disabledSlots;
    [GetComponentInEditor]
    public SkeletonAnimation skeletonAnimation;
    public bool disableOnStart;
	public bool disableOnAwake = true;

	protected virtual void Awake ()
	{
		// Falls back to a component on this object when none was assigned.
		if (skeletonAnimation == null) {
			skeletonAnimation = GetComponent<SkeletonAnimation> ();
		}
		if (disableOnAwake) {
			DisableSlots ();
		}
	}

    protected virtual void Start ()
    {
        if (disableOnStart) {
            DisableSlots();
        }
    }

    protected virtual void DisableSlots()
    {
		// Initializes the skeleton first when it has not been built yet, since the slots are read
		// from it.
		if (skeletonAnimation.skeleton == null) {
			skeletonAnimation.Initialize (false);
		}
        foreach (var item in disabledSlots) {
            foreach (var slot in skeletonAnimation.skeleton.slots) {
                // Slots are matched by the slot name that the slot picker gives.
                if (slot.Attachment != null && slot.Data.Name == item) {
                    slot.Attachment = null;
                }
            }
        }
    }

    private void GetSkeletonComponent ()
    {
        skeletonAnimation = GetComponent<SkeletonAnimation>();
        if (skeletonAnimation != null && skeletonAnimation.skeleton == null) {
            skeletonAnimation.Initialize(false);
        }
    }
}
