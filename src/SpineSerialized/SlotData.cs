/*
 * Serializable copy of a Spine slot's setup data that stores its bone reference as a name.
 * Converting back leaves the bone unset for SerializedSkeletonData to resolve.
 */
using UnityEngine;
using Spine;

namespace SpineSerialized 
{
	[System.Serializable]
	public class SlotData : SerializedCopy<Spine.SlotData, SlotData>
	{
		public string name;
		public string boneName;
		public string attachmentName;
		
		public Spine.BlendMode blendMode;
		
		public float r = 1, g = 1, b = 1, a = 1;
		
		protected override Spine.SlotData GetSpineTypeInstance ()
		{
			return new Spine.SlotData();
		}
		
		protected override void CopyFields (Spine.SlotData source, SlotData result)
		{
			base.CopyFields (source, result);
			
			if(source.boneData != null)
				result.boneName = source.boneData.name;
		}

		/// <summary>
		/// Builds the Spine slot from name, attachment, color and blend mode only; boneData stays
		/// unset here.
		/// </summary>
		public override Spine.SlotData CastToSpineType ()
		{
			return new Spine.SlotData() { name = name, attachmentName = attachmentName, r = r, g = g, b = b, a = a, blendMode = blendMode  };			
		}

	}
		
}
