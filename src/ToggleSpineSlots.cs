/*
 * Extends the slot hider so hidden attachments can be restored. DisableSlots records each cleared
 * slot and its attachment in parallel lists, and EnableSlots puts them back in that order and then
 * empties both lists.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;
using Spine.Unity;


public class ToggleSpineSlots : DisableSpineSlotsOnStart 
{
	private int i;
	private List<Slot> disabledSpineSlots;
	private List<Attachment> attachments;

	protected override void DisableSlots ()
	{
		if (skeletonAnimation.skeleton == null) {
			skeletonAnimation.Initialize (false);
		}
		// The lists keep every hidden slot until EnableSlots restores them, so a second hide in a
		// row loses none of the first.
		if (disabledSpineSlots == null) {
			disabledSpineSlots = new List<Slot>();
			attachments = new List<Attachment> ();
		}
		foreach (var item in disabledSlots) {
			foreach (var slot in skeletonAnimation.skeleton.slots) {
				if (slot.Attachment != null && slot.Data.Name == item) {
					disabledSpineSlots.Add (slot);
					attachments.Add (slot.attachment);
					slot.Attachment = null;
				}
			}
		}
	}

	public void ToggleSlots (bool enable)
	{
		if (enable) {
			EnableSlots ();
		}
		else {
			DisableSlots ();
		}
	}

	public void EnableSlots ()
	{
		// DisableSlots must have run at least once before this, since the lists are created there.
		int count = disabledSpineSlots.Count;
		for (i = 0; i < count; i ++) {
			disabledSpineSlots [i].Attachment = attachments [i];
		}
		disabledSpineSlots.Clear ();
		attachments.Clear ();
	}
}
