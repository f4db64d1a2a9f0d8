/*
 * Serializes a Spine skin by sorting its attachments by concrete type into four typed lists. Each
 * dictionary key becomes an AttachmentKeyTuple holding the slot index and attachment name together
 * with the list's class name and the attachment's position in it. CastToSpineType with a loader
 * reverses this: it creates a Spine.Skin and, for each tuple, picks the list by class name. It
 * then converts the entry at the stored index through the loader and adds it under the rebuilt
 * key. Tuples follow the order in which the source dictionary was enumerated.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using Spine;

namespace SpineSerialized 
{
	[System.Serializable]
	public class Skin : SerializedCopy<Spine.Skin, Skin>
	{
		public string name;
		/// <summary>
		/// One tuple per attachment, pairing its Spine key with the class name of the list that
		/// holds it and its position there.
		/// </summary>
		public AttachmentKeyTuple[] attachmentsToKeyTuplesMap;
		
		public WeightedMeshAttachmentDataList weightedMeshAttachments;
		public MeshAttachmentDataList meshAttachments;
		public RegionAttachmentDataList regionAttachments;
		public BoundingBoxAttachmentDataList boudingBoxAttachments;

		/// <summary>
		/// Each tuple converts implicitly to a Spine key built from its slotIndex and name, while
		/// its class name and index select the serialized attachment; Dictionary.Add throws if two
		/// tuples yield the same key.
		/// </summary>
		public Spine.Skin CastToSpineType(AttachmentLoader attachmentLoader)
		{
			Spine.Skin result = new Spine.Skin(name);
					
			result.attachments = new Dictionary<Spine.Skin.AttachmentKeyTuple, Attachment>(attachmentsToKeyTuplesMap.Length);
			
			for (int i = 0; i < attachmentsToKeyTuplesMap.Length; i ++)
			{
				result.attachments.Add(	attachmentsToKeyTuplesMap[i], GetAttachment(attachmentsToKeyTuplesMap[i].attachmentClassName,attachmentsToKeyTuplesMap[i].attachmentIndex, ref result, ref attachmentLoader));
			}
			
			return result;
		}
		
		/// <summary>
		/// Chooses the list whose class name equals className and converts its entry at index
		/// through the loader; returns null if no list matches.
		/// </summary>
		protected Attachment GetAttachment (string className, int index, ref Spine.Skin skin, ref AttachmentLoader attachmentLoader)
		{
			
			if (className == meshAttachments.getClassName)
			{
				return meshAttachments [index].CastToSpine (skin, attachmentLoader);
			}
			
			if (className == regionAttachments.getClassName)
			{
				return regionAttachments [index].CastToSpine (skin, attachmentLoader);
			}
			
			if (className == weightedMeshAttachments.getClassName)
			{
				return weightedMeshAttachments [index].CastToSpine (skin, attachmentLoader);
			}
			
			if (className == boudingBoxAttachments.getClassName)
			{
				return boudingBoxAttachments [index].CastToSpine (skin, attachmentLoader);
			}
			
			return null;
		}

		/// <summary>
		/// Runs the reflection copy, then replaces the map and all four lists with new ones filled
		/// from source.attachments.
		/// </summary>
		protected override void CopyFields (Spine.Skin source, Skin result)
		{
			base.CopyFields (source, result);
			
			attachmentsToKeyTuplesMap = new AttachmentKeyTuple[source.attachments.Count];
			
			weightedMeshAttachments = new WeightedMeshAttachmentDataList();
			meshAttachments = new MeshAttachmentDataList();
			regionAttachments = new RegionAttachmentDataList();
			boudingBoxAttachments = new BoundingBoxAttachmentDataList();
			
			int i = 0;		
			foreach (KeyValuePair<Spine.Skin.AttachmentKeyTuple, Attachment> kvp in source.attachments)
			{
				int index = 0;
				string className = string.Empty;
				
				// Each attachment is tested against the four types in this order and stored in the
				// first matching list; an attachment of none of them keeps index 0 and an empty
				// class name in its tuple.
				if (kvp.Value is Spine.WeightedMeshAttachment)
				{
					AddToDataList<Spine.WeightedMeshAttachment, Skin.WeightedMeshAttachment>(kvp.Value as Spine.WeightedMeshAttachment, new Skin.WeightedMeshAttachment(), weightedMeshAttachments, ref index, ref className);
				}
				else if (kvp.Value is Spine.MeshAttachment)
				{
					AddToDataList<Spine.MeshAttachment, Skin.MeshAttachment>(kvp.Value as Spine.MeshAttachment, new Skin.MeshAttachment(), meshAttachments, ref index, ref className);
				}					
				else if (kvp.Value is Spine.RegionAttachment)
				{
					AddToDataList<Spine.RegionAttachment, Skin.RegionAttachment> (kvp.Value as Spine.RegionAttachment, new Skin.RegionAttachment(), regionAttachments, ref index, ref className);
				}
				else if (kvp.Value is Spine.BoundingBoxAttachment)
				{
					
					AddToDataList<Spine.BoundingBoxAttachment, Skin.BoundingBoxAttachment>(kvp.Value as Spine.BoundingBoxAttachment, new Skin.BoundingBoxAttachment(), boudingBoxAttachments, ref index, ref className);
				}
				
				// The constructor sets the index and class name; Create then fills in the key's
				// fields by reflection.
				attachmentsToKeyTuplesMap[i] = Skin.AttachmentKeyTuple.Create(new Skin.AttachmentKeyTuple(index, className), kvp.Key);
				i++;
			}
		}
		
		/// <summary>
		/// Reports the list's class name and its lastIndex as read before the Add, then appends the
		/// reflection copy of source.
		/// </summary>
		protected void AddToDataList<From, To> (From source, To serialized ,DataListWithClassName<From, To> dataList, ref int dataListIndex , ref string className)
		where To : SerializedCopy<From, To>
		{
			className = dataList.getClassName;
			dataListIndex = dataList.lastIndex;
			dataList.Add(SerializedCopy<From, To>.Create(serialized, source));
		}
		
		
	
		/// <summary>
		/// Serializable copy of a weighted mesh attachment, rebuilt through the attachment loader.
		/// </summary>
		[System.Serializable]
		public class WeightedMeshAttachment : SerializedCopy<Spine.WeightedMeshAttachment, Skin.WeightedMeshAttachment>
		{
			public string Name;
			public string Path;
			
			public int[] bones;
			public float[] weights;						
			public float[] uvs;
			public float[] regionUVs;
			public int[] triangles;
			public int[] Edges;
			
			public float regionOffsetX;
			public float regionOffsetY;
			
			public float regionWidth;
			public float regionHeight;
			
			public float regionOriginalWidth;
			public float regionOriginalHeight;
			
			public int HullLength;
			
			public float r = 1;
			public float g = 1;
			public float b = 1;
			public float a = 1;

			/// <summary>
			/// Falls back to Name when Path is empty, so Path "" and Name "head" give "head"; the
			/// loader receives this as the path.
			/// </summary>
			protected  string getPath
			{
				get { return string.IsNullOrEmpty(Path) ? Name : Path; }
			}

			/// <summary>
			/// The loader creates the attachment from the name and path, the public fields stored
			/// here are copied over it, and UpdateUVs runs last so it works on the copied values.
			/// </summary>
			public Spine.WeightedMeshAttachment CastToSpine (Spine.Skin skin, Spine.AttachmentLoader attachmentLoader)
			{
				Spine.WeightedMeshAttachment result = attachmentLoader.NewWeightedMeshAttachment(skin, Name, getPath);
				Utility.CopyAllFieldsBack<Skin.WeightedMeshAttachment, Spine.WeightedMeshAttachment>(this, result, BindingFlags.Instance | BindingFlags.Public, true);
				result.UpdateUVs();
				return result;				
				
			}
		}
		
		[System.Serializable]
		public class MeshAttachment : SerializedCopy<Spine.MeshAttachment, Skin.MeshAttachment>
		{
			public string Name;
			public string Path;
			
			public float[] vertices;
			public float[] uvs;
			public float[] regionUVs;
			public int[] triangles;
			public int[] Edges;
			
			public float regionOffsetX;
			public float regionOffsetY;
			
			public float regionWidth;
			public float regionHeight;
			
			public float regionOriginalWidth;
			public float regionOriginalHeight;
			
			public int HullLength;
			
			public float r = 1;
			public float g = 1;
			public float b = 1;
			public float a = 1;
			
			protected  string getPath
			{
				get { return string.IsNullOrEmpty(Path) ? Name : Path; }
			}			
			
			/// <summary>
			/// Same sequence as the weighted mesh: create through the loader, copy the public
			/// fields back, then UpdateUVs on the copied values.
			/// </summary>
			public Spine.MeshAttachment CastToSpine (Spine.Skin skin, Spine.AttachmentLoader attachmentLoader)
			{
				Spine.MeshAttachment result = attachmentLoader.NewMeshAttachment(skin, Name, getPath);
				Utility.CopyAllFieldsBack<Skin.MeshAttachment, Spine.MeshAttachment>(this, result, BindingFlags.Instance | BindingFlags.Public, true);
				result.UpdateUVs();
				return result;		
			}
					
		}
		
		[System.Serializable]
		public class RegionAttachment : SerializedCopy<Spine.RegionAttachment, Skin.RegionAttachment>
		{
			public string Name;
			public string Path;
			
			public float x;
			public float y;
			public float rotation;
			
			public float width;
			public float height;
			
			public float[] offset;
			
			public float scaleX = 1;
			public float scaleY = 1;
			
			public float r = 1;
			public float g = 1;
			public float b = 1;
			public float a = 1;

			protected  string getPath
			{
				get { return string.IsNullOrEmpty(Path) ? Name : Path; }
			}
			
			
			/// <summary>
			/// Unlike the meshes, fields are assigned one by one; Path is set to the stored value
			/// even when empty, whereas the loader received the getPath fallback.
			/// </summary>
			public Spine.RegionAttachment CastToSpine (Spine.Skin skin, Spine.AttachmentLoader attachmentLoader)
			{
				Spine.RegionAttachment result = attachmentLoader.NewRegionAttachment(skin, Name, getPath);
				
				result.Path = this.Path;
				
				result.x = x;
				result.y = y;
				result.rotation = rotation;
				
				result.scaleX = scaleX;
				result.scaleY = scaleY;
				
				result.width = width;
				result.height = height;
				
				result.r = r;
				result.g = g;
				result.b = b;
				result.a = a;
				
				// offset is assigned as the same array reference, not a copy.
				result.offset = offset;
				
				return result;
				
			}
		}

		[System.Serializable]
		public class BoundingBoxAttachment : SerializedCopy<Spine.BoundingBoxAttachment, Skin.BoundingBoxAttachment>
		{
			public string Name;
			
			public float[] vertices;
			
			/// <summary>
			/// Created from the name alone; vertices then come over by the public-field copy.
			/// </summary>
			public Spine.BoundingBoxAttachment CastToSpine (Spine.Skin skin, Spine.AttachmentLoader attachmentLoader)
			{

				Spine.BoundingBoxAttachment result = attachmentLoader.NewBoundingBoxAttachment(skin, Name);
				Utility.CopyAllFieldsBack<Skin.BoundingBoxAttachment, Spine.BoundingBoxAttachment>(this, result, BindingFlags.Instance | BindingFlags.Public, true);
				
				return result;	
			}
		}
		
		[System.Serializable]
		public class AttachmentKeyTuple :  SerializedCopy<Spine.Skin.AttachmentKeyTuple, Skin.AttachmentKeyTuple>
		{
			public string name;
			public string attachmentClassName;
			public int attachmentIndex;
			public int slotIndex;			
			
			/// <summary>
			/// Sets only the list index and class name; name and slotIndex come from Create or
			/// Copy.
			/// </summary>
			public AttachmentKeyTuple (int _attachmentIndex, string _attachmentClassName)
			{
				attachmentIndex = _attachmentIndex;
				attachmentClassName = _attachmentClassName;
			}
			
			/// <summary>
			/// Produces the Spine dictionary key from slotIndex and name; the list fields play no
			/// part in it.
			/// </summary>
			public override Spine.Skin.AttachmentKeyTuple CastToSpineType ()
			{
				return new Spine.Skin.AttachmentKeyTuple(slotIndex, name);
			}
			

			/// <summary>
			/// Copies all four fields into a new tuple.
			/// </summary>
			public Skin.AttachmentKeyTuple Copy ()
			{
				return new Skin.AttachmentKeyTuple (attachmentIndex, attachmentClassName) { name = this.name, slotIndex = this.slotIndex };
			}
			
		}
	}
}
