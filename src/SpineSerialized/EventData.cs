/*
 * Serializable copy of a Spine event definition; CastToSpineType rebuilds a Spine.EventData from
 * the name and copies its Int, Float and String values.
 */
using UnityEngine;
using Spine;

namespace SpineSerialized 
{
	[System.Serializable]
	public class EventData : SerializedCopy<Spine.EventData, EventData>
	{
		public string name;
		public int Int;
		public float Float;
		public string String;

		public override Spine.EventData CastToSpineType ()
		{
			return new Spine.EventData(name) { Int = Int, Float = Float, String = this.String};	
		}
	}
}
