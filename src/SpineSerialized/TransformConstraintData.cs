/*
 * Keeps a Spine.TransformConstraintData with its bone and target bone stored as names rather than
 * references. GetSpineTypeInstance recreates the Spine object from the name alone.
 */
using System;
using UnityEngine;

namespace SpineSerialized
{
	[Serializable]
	public class TransformConstraintData : SerializedCopy<Spine.TransformConstraintData,TransformConstraintData>
	{
		public string name;
		public string boneName;

		public string targetBoneName;

		public float translateMix;
		public float x;
		public float y;

		#region implemented abstract members of SerializedCopy

		protected override void CopyFields (Spine.TransformConstraintData source, TransformConstraintData result)
		{
			base.CopyFields (source, result);
			// Only the names are kept; the bone objects themselves are not stored.
			boneName = source.bone.name;
			targetBoneName = source.target.name;
		}

		protected override Spine.TransformConstraintData GetSpineTypeInstance ()
		{
			return new Spine.TransformConstraintData (name);
		}

		#endregion
	}
}
