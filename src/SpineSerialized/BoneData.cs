/*
 * Serializable copy of a Spine bone's setup values that keeps the parent reference only as the
 * parent's name. Converting back yields a Spine.BoneData without a parent, which
 * SerializedSkeletonData links by that name once every bone exists.
 */
using UnityEngine;
using Spine;

namespace SpineSerialized 
{
	[System.Serializable]
	public class BoneData : SerializedCopy<Spine.BoneData, BoneData>
	{
		public string name;
		public string parentBone;
		public float length;
		public float x;
		public float y;
		public float rotation = 0;
		public float scaleX = 1;
		public float scaleY = 1;
		
		public bool inheritScale = true;
		public bool inheritRotation = true;
		
		protected override void CopyFields (Spine.BoneData source, SpineSerialized.BoneData result)
		{
			base.CopyFields (source, result);

			// A root bone has no parent, so parentBone keeps its default value.
			if(source.parent != null)
				result.parentBone = source.parent.name;
		}
		
		public override Spine.BoneData CastToSpineType ()
		{
			return new Spine.BoneData(name, null) { name = name, length = length, x = x, y = y,  rotation = rotation, scaleX = scaleX, scaleY = scaleY, inheritScale = inheritScale, inheritRotation = inheritRotation  };			
		}
	}
	
}
