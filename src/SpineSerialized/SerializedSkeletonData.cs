/*
 * Stores a Spine skeleton as Unity-serializable arrays and rebuilds a Spine.SkeletonData from them
 * on demand, keeping the result in a private cache field. Each serialized item is converted
 * through its implicit conversion to the Spine type. References are then restored by name: bone
 * parents, each slot's bone, constraint bones and the default skin are looked up in the bone or
 * skin list already built. Bones must therefore be converted first. ValueRange run-length encodes
 * float arrays, and SerializedCopy is the base the serialized types derive from, giving them a
 * reflection copy and an implicit conversion.
 */
using UnityEngine;
using System;
using Spine;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace SpineSerialized
{
	public class SerializedSkeletonData : ScriptableObject 
	{
		public string skeletonName;
		public BoneData[] bones;
		public SlotData[] slots;
		
		public Skin[] skins;
		public string defaultSkin;
		
		public EventData[] events;
		public Animation[] animations;
		
		public IkConstraintData[] ikConstraints;
		public TransformConstraintData[] transformConstraints;
		
		public float width;
		public float height;
		public string version;       
		public string hash;
		public string imagesPath;
		
		/// <summary>
		/// Holds the last built SkeletonData; CreateSpineSkeletonData writes it at its start, so
		/// the bone lookups in the slot and constraint callbacks read the object under
		/// construction.
		/// </summary>
		private Spine.SkeletonData cachedSkeletonData;
		
		/// <summary>
		/// Returns the cache as it is and never triggers a build.
		/// </summary>
		public Spine.SkeletonData getSpineSkeletonData { get { return cachedSkeletonData; } }
		
		
		/// <summary>
		/// Builds only when nothing is cached; later calls return the same object whatever loader
		/// they pass. With a null loader the build returns null, the cache stays null and the next
		/// call tries again.
		/// </summary>
		public Spine.SkeletonData CreateOrGetFromCatchSpineSkeletonData (AttachmentLoader attachmentLoader)
		{
			if (cachedSkeletonData == null) // Nicht gecacht...
			{
				try
				{
					CreateSpineSkeletonData (attachmentLoader);
				}
				catch
				{
					// A build that failed halfway is not kept.
					cachedSkeletonData = null;
					throw;
				}
			}
			
			return cachedSkeletonData;
		}
		
		
		/// <summary>
		/// Rebuilds unconditionally and replaces any cached object; a null loader returns null
		/// before the cache is touched.
		/// </summary>
		public Spine.SkeletonData CreateSpineSkeletonData (AttachmentLoader attachmentLoader)
		{
			
			if (attachmentLoader == null) 
			{
				return null;
			}

			cachedSkeletonData = new Spine.SkeletonData();

			// ---- Metadata ! ----//
			cachedSkeletonData.name = name;
			cachedSkeletonData.width = width;
			cachedSkeletonData.height = height;
			cachedSkeletonData.version = version;
			cachedSkeletonData.hash = hash;
			cachedSkeletonData.imagesPath = imagesPath;
			
			
			//-------BONES-AND-SLOTS -------//				
			CastBackToSpineType (ref cachedSkeletonData.bones, bones);

			// Parents are resolved in a second pass, after every bone has been converted, so a
			// parent may sit anywhere in the array; Items[i] matches bones[i] because the
			// conversion keeps the order.
			for(int i = 0; i < bones.Length; i++)
			{
				if(!string.IsNullOrEmpty(bones[i].parentBone))
				{
					cachedSkeletonData.bones.Items[i].parent = cachedSkeletonData.bones.Find((Spine.BoneData bone) => bone.name == bones[i].parentBone);
					
					// An unknown parent name aborts the build; when called through
					// CreateOrGetFromCatchSpineSkeletonData the cache is then cleared.
					if(cachedSkeletonData.bones.Items[i].parent == null)
						throw new Exception("Parent bone not found: " + bones[i].parentBone);
				}
			}
			// Slots come after the bones because SetBoneForSlot searches cachedSkeletonData.bones.
			CastBackToSpineType (ref cachedSkeletonData.slots, slots, SetBoneForSlot);
			
				
			
			//-------SKINS--------//			
			if(skins.Length > 0)
			{						
				// Count is set by hand so Items can be filled by index; skins need the attachment
				// loader, so they use their own CastToSpineType overload instead of the generic
				// helper.
				cachedSkeletonData.skins = new ExposedList<Spine.Skin>(skins.Length);
				cachedSkeletonData.skins.Count = skins.Length;
				for (int i = 0; i < skins.Length; i++) 
				{
					cachedSkeletonData.skins.Items[i] = skins[i].CastToSpineType(attachmentLoader);
				}
			}
			
			CastBackToSpineType (ref cachedSkeletonData.events, events);
			CastBackToSpineType (ref cachedSkeletonData.animations, animations);
			// The constraint callbacks also resolve bones by name, so these calls must stay after
			// the bone conversion.
			CastBackToSpineType (ref cachedSkeletonData.ikConstraints, ikConstraints, SetBonesForIKConstraint);
			CastBackToSpineType (ref cachedSkeletonData.transformConstraints, transformConstraints, SetBonesForTransformConstraint);
			
				
			
			// The default skin is matched by name among the rebuilt skins; an empty name leaves
			// defaultSkin unset.
			if(!string.IsNullOrEmpty(defaultSkin))
			{
				cachedSkeletonData.defaultSkin = cachedSkeletonData.skins.Find((Spine.Skin skin) => skin.name == defaultSkin);
			}
		
			return cachedSkeletonData;
		}

		// Not-Serializable Typen ï¿½ber ihre serialized Variante rekonstruieren.
		protected delegate void CastAction<SpineType, SerializedType> (ref SpineType spineObj, ref SerializedType serializedObj)
		where SerializedType : SerializedCopy<SpineType, SerializedType>;
		
		
		/// <summary>
		/// Replaces the target list with one converted item per serialized entry, in the same
		/// order. Each entry goes through the implicit operator, that is its CastToSpineType; the
		/// optional castAction then receives both objects by reference to fill in links the plain
		/// conversion cannot restore.
		/// </summary>
		protected void CastBackToSpineType <SpineType, SerializedType> 
		(ref ExposedList<SpineType> storeResultHere, SerializedType[] serializedData, CastAction <SpineType, SerializedType> castAction = null)
		where SerializedType : SerializedCopy<SpineType, SerializedType>
		{
			// Capacity and Count are both set to the length so Items[i] can be assigned directly;
			// an empty array yields an empty list.
			storeResultHere = new ExposedList<SpineType> (serializedData.Length);
			storeResultHere.Count = serializedData.Length;
			
			for(int i = 0; i < serializedData.Length; i ++)
			{
				SpineType spineObj = serializedData[i];
				
				if (castAction != null)
				{
					castAction (ref spineObj, ref serializedData[i]);
				}

				
				storeResultHere.Items[i] = spineObj;
			}
		}

		
		/// <summary>
		/// Throws when no bone carries the stored name, naming both the bone and the slot.
		/// </summary>
		protected void SetBoneForSlot (ref Spine.SlotData spineObj, ref SlotData serializedObj)
		{
			string boneName = serializedObj.boneName;
			spineObj.boneData = cachedSkeletonData.bones.Find((Spine.BoneData boneData) =>  boneData.name == boneName);
			
			if(spineObj.boneData == null)
				throw new Exception("Slot bone not found: " + boneName + " Slot: " + serializedObj.name);
		}

		/// <summary>
		/// Both bone and target are taken from the rebuilt bone list by name.
		/// </summary>
		protected void SetBonesForTransformConstraint (ref Spine.TransformConstraintData spineObj, ref TransformConstraintData serializedObj)
		{
			// Bone
			string boneName = serializedObj.boneName;
			spineObj.bone = cachedSkeletonData.bones.Find((Spine.BoneData boneData) =>  boneData.name == boneName);

			// Target
			string targetBoneName = serializedObj.targetBoneName;
			spineObj.target = cachedSkeletonData.bones.Find((Spine.BoneData boneData) =>  boneData.name == targetBoneName);
		}		
		
		/// <summary>
		/// The constraint's bone list is rebuilt in the stored order of _bones with one lookup per
		/// name, so order and repeated names carry over.
		/// </summary>
		protected void SetBonesForIKConstraint (ref Spine.IkConstraintData spineObj, ref IkConstraintData serializedObj)
		{
			string targetBoneName = serializedObj.targetBone;
			spineObj.target = cachedSkeletonData.bones.Find((Spine.BoneData boneData) =>  boneData.name == targetBoneName);

			spineObj.bones = new List<Spine.BoneData>(serializedObj._bones.Length);
			for (int i = 0; i < serializedObj._bones.Length; i ++)
			{
				string boneName = serializedObj._bones[i];
				spineObj.bones.Add(cachedSkeletonData.bones.Find((Spine.BoneData boneData) =>  boneData.name == boneName)); 
			}
		}

		/// <summary>
		/// Searches the serialized array, not the built skeleton, returning the first bone with
		/// that name or null.
		/// </summary>
		public BoneData GetBoneData (string name)
		{
			for (int i = 0; i < bones.Length; i++) 
			{
				if (bones[i].name == name)
					return bones[i];
			}
			return null;
		}
		
		/// <summary>
		/// Searches the serialized skins, returning the first one with that name or null.
		/// </summary>
		public Skin GetSkin (string name)
		{
			for (int i = 0; i < skins.Length; i++) 
			{
				if (skins[i].name == name)
					return skins[i];
			}
			return null;
		}
		
	}
	
	// Kompresst eine Reihe von Floats (fï¿½r Animation-Timelines)
	[System.Serializable]
	public class ValueRange
	{
		/// <summary>
		/// Run length: how many consecutive source entries share value.
		/// </summary>
		public short lenght;
		public float value;
		
		/// <summary>
		/// Starts at currentIndex and counts the run of equal values. For source {0, 0, 1} and
		/// index 0, value is 0 and lenght ends at 2, stopping at the 1; the caller must pass an
		/// index inside the array.
		/// </summary>
		public ValueRange (float[] source, int currentIndex)
		{
			this.value = source[currentIndex];
			
			// Equals is exact, and unlike == it takes NaN as equal to NaN, so a run of NaN advances
			// too.
			while (source[currentIndex].Equals(value))
			{
				// The end check follows the increment, so a run that reaches the last element
				// stops without reading past it.
				currentIndex ++;
				this.lenght ++;
				// Ende der Curve erreicht ?
				if (currentIndex == source.Length)
					break;
			}
		}
		
		
		/// <summary>
		/// Splits source into consecutive runs, each starting where the previous one ended.
		/// Example: {0, 0, 1, 1, 1} gives (lenght 2, value 0) and (lenght 3, value 1); an empty
		/// array gives an empty result.
		/// </summary>
		public static ValueRange[] CompressArray (float[] source)
		{
			List<ValueRange> tmpResult = new List<ValueRange>();
			
			int index = 0;

			
			while(index < source.Length)
			{
				ValueRange val = new ValueRange(source, index);
				index += val.lenght;
				tmpResult.Add(val);
			}
			
			return tmpResult.ToArray();
		}

		/// <summary>
		/// The loop counters and totals live in static fields shared by every call of
		/// GetSourceArray, which resets them at its start.
		/// </summary>
		static int i;
		static int j;
		static int k;
		
		static int length;
		static int rangesCount;
		
		/// <summary>
		/// Reverses CompressArray: it first sums all run lengths to size the result, then writes
		/// each value lenght times, so (2, 0) and (3, 1) expand back to {0, 0, 1, 1, 1}.
		/// </summary>
		public static void GetSourceArray (ref ValueRange[] valuesRange, out float[] result)
		{
			k = 0;
			length = 0;
			rangesCount = valuesRange.Length;
			
			for (i = 0; i < rangesCount; i ++ )
				length += valuesRange[i].lenght;
			
			result = new float[length];
			
			for (i = 0; i < rangesCount; i ++)
			{
				// length is reused here as the current run's size after serving as the total.
				length = valuesRange[i].lenght;
				
				for (j = 0; j < length ; j ++)
				{
					result[k] = valuesRange[i].value;
					k++;
				}
			}

		}
	}
	
	/// <summary>
	/// Generic base pairing a Spine type From with its serializable copy To; the constraint on To
	/// lets the static Create and the implicit operator work on the concrete subclass.
	/// </summary>
	public class SerializedCopy <From, To> 
	where To : SerializedCopy <From, To>
	{
	

		/// <summary>
		/// Fills a caller-supplied instance from the Spine object through the virtual CopyFields
		/// and returns that same instance.
		/// </summary>
		public static To Create (To result, From source)
		{
			result.CopyFields (source, result);
			return result;
		}
		
		/// <summary>
		/// Copies public and non-public instance fields from source to result by reflection; the
		/// overrides shown call this first and then store names in place of object references.
		/// </summary>
		protected virtual void CopyFields (From source, To result)
		{
			Utility.CopyAllFields<From, To> (source, result, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, true);
		}
		
		/// <summary>
		/// The reverse copy, from this instance into an existing Spine object.
		/// </summary>
		protected virtual From CastBackToSpineType (From result)
		{
			Utility.CopyAllFieldsBack<To, From> ( (To) this, result, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, true );
			return result;
		}
		
		protected virtual From GetSpineTypeInstance ()
		{
			return default (From);
		}
		
		/// <summary>
		/// Default conversion: take the instance from GetSpineTypeInstance and copy the fields back
		/// into it; BoneData, EventData, SlotData and AttachmentKeyTuple override this with
		/// explicit construction.
		/// </summary>
		public virtual From CastToSpineType ()
		{
			return CastBackToSpineType (GetSpineTypeInstance ());
		}
		
		// Implizites Casting von To --> From
		public static implicit operator From (SerializedCopy <From, To> source)
		{
			// Lets a serialized copy be assigned to its Spine type, as CastBackToSpineType in
			// SerializedSkeletonData does; the result is whatever CastToSpineType returns.
			return source.CastToSpineType ();
		}
	}
	
}
