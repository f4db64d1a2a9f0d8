/*
 * Assigns attachments from a skeleton's own data to named slots. The serializable entry type also
 * serves as CustomSkin's skin entries, and the component applies its own list to the first child
 * skeleton in Awake.
 */
using UnityEngine;
using Spine.Unity;
using Spine;


[System.Serializable]
public class AttachemntToSlotData
{
	[SpineAttachment]
	public string attachmentPath;
	[SpineSlot]
	public string targetSlot;

	public void Apply(SkeletonAnimation skeletonData)
	{
		skeletonData.Initialize(false);
		skeletonData.skeleton.FindSlot(targetSlot).Attachment = SpineAttachment.GetAttachment (attachmentPath, skeletonData.skeletonDataAsset);
	}
}

public class SetAttachmentsToSlots : MonoBehaviour
{
    public AttachemntToSlotData[] attachmentsData;

    void Awake()
    {
        var skeleton = GetComponentInChildren<SkeletonAnimation>();
        foreach (var item in attachmentsData) {
            item.Apply(skeleton);
        }
    }
}
