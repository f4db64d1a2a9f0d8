/*
 * Keeps a Spine.IkConstraintData with its bone and target references reduced to bone names, so it
 * can be stored. GetSpineTypeInstance recreates the Spine object from the name alone.
 */
using System;
using UnityEngine;

namespace SpineSerialized
{
	[Serializable]
	public class IkConstraintData : SerializedCopy<Spine.IkConstraintData,IkConstraintData>
	{
		public string name;
		public string[] _bones;
		public string targetBone;
		public int bendDirection = 1;
		public float mix = 1f;

		#region implmented abstract members of SerializedCopy

		protected override void CopyFields (Spine.IkConstraintData source, IkConstraintData result)
		{
			base.CopyFields (source, result);
			// Bones are stored by name, one per entry in source.bones, in the same order.
			targetBone = source.target.name;
			_bones = new string[source.bones.Count];
			for (int i = 0; i < _bones.Length; i++) {
				_bones[i] = source.bones[i].name;
			}
		}

		protected override Spine.IkConstraintData GetSpineTypeInstance ()
		{
			return new Spine.IkConstraintData (name);
		}

		#endregion
	}
}
