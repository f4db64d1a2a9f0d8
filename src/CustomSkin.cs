/*
 * Holds skins that are each a set of attachment-to-slot assignments and applies the one at a given
 * index, ignoring out-of-range indices. If no skeleton is passed, it uses the first
 * SkeletonAnimation in this object or its children.
 */
using UnityEngine;
using Spine.Unity;
using Spine;


public class CustomSkin : MonoBehaviour
{
	[System.Serializable]
	public class ArrayOfAttachmentData
	{
		public AttachemntToSlotData[] attachmentsData;

		public void Appy (SkeletonAnimation skeleton)
		{
			foreach (var item in attachmentsData) {
				item.Apply (skeleton);
			}
		}
	}

	public ArrayOfAttachmentData[] skins;

	void Start ()
	{
		
	}

	public void SetSkinByIndex (int index, SkeletonAnimation skeleton = null)
	{
		if (skeleton == null) {
			skeleton = GetComponentInChildren<SkeletonAnimation> ();
		}
		if (index < skins.Length && index >= 0) {
			skins [index].Appy (skeleton);
		}
	}

}
