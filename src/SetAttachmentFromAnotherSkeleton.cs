/*
 * In Awake, puts attachments taken from other skeletons' data into slots of the first
 * SkeletonAnimation in this object or its children. Each entry names its source skeleton,
 * attachment path and target slot.
 */
using UnityEngine;
using Spine.Unity;
using Spine;


public class SetAttachmentFromAnotherSkeleton : MonoBehaviour
{
	[System.Serializable]
	public class AttachemntFromSkeletonToSlotData
	{
		public SkeletonAnimation attachmentSource;
		[SpineAttachment(dataField = "attachmentSource")]
		public string attachmentPath;
		[SpineSlot]
		public string targetSlot;

		public void Apply(SkeletonAnimation skeletonData)
		{
			skeletonData.Initialize(false);
			// The FindSlot result is used directly, so the target slot must exist.
			skeletonData.skeleton.FindSlot(targetSlot).Attachment = SpineAttachment.GetAttachment (attachmentPath, attachmentSource.skeletonDataAsset);
		}
	}

	public AttachemntFromSkeletonToSlotData[] attachmentsData;

	void Awake ()
	{
		var skeleton = GetComponentInChildren<SkeletonAnimation> ();
		foreach (var item in attachmentsData) {
			item.Apply (skeleton);
		}
	}
}
