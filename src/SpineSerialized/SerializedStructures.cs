/*
 * Typed, serializable lists of copies of Spine attachment and timeline objects. The generic
 * abstract base holds the add, index and cast-back logic and reaches its storage only through
 * getDataList. Each concrete subclass fixes the Spine type and its copy type, keeps the list in a
 * public dataList field that Unity can serialize, and reports a name string.
 * GetAtIndexAndCastToSourceType turns a stored copy back into its Spine type through the copy's
 * CastToSpineType.
 */
using UnityEngine;
using System.Collections.Generic;

using Spine;
using Spine.Unity;

namespace SpineSerialized{
	/// <summary>
	/// To is constrained to SerializedCopy&lt;From,To&gt;, which is what lets the base call
	/// CastToSpineType on stored items.
	/// </summary>
	public abstract class DataListWithClassName<From,To> where To: SerializedCopy<From,To>{
		protected abstract List<To> getDataList{get;set;}
		public abstract string getClassName{get;}

        public DataListWithClassName()
        {
            // The overridden setter runs from this base constructor, so each subclass's dataList
            // holds a new empty list as soon as the object is built.
            getDataList = new List<To>();
            lastIndex = 0;

        }
        /// <summary>
        /// Counts the items passed through Add since construction, so after three Add calls it is
        /// 3. Assigning dataList directly leaves it unchanged.
        /// </summary>
        public int lastIndex { get; protected set; }

		public virtual void Add(To item){
			getDataList.Add(item);
			lastIndex++;
		}

		public To this[int key]
		{
			// Indexes the list directly, so an index outside 0..Count-1 throws
			// ArgumentOutOfRangeException.
			get{
				return getDataList[key];
			}
		}

		/// <summary>
		/// Returns the Spine object rebuilt from the stored copy at index, not the copy itself.
		/// </summary>
		public From GetAtIndexAndCastToSourceType(int index){
			return getDataList[index].CastToSpineType();
		}

	}

	/// <summary>
	/// Each subclass below repeats one pattern: a public list field, a getDataList pair over it,
	/// and a name constant.
	/// </summary>
	[System.Serializable]
	public class WeightedMeshAttachmentDataList : DataListWithClassName<WeightedMeshAttachment,Skin.WeightedMeshAttachment>{
		/// <summary>
		/// Unity serializes this public field, and the protected getDataList pair gives the base
		/// class read and write access to the same list.
		/// </summary>
		public List<Skin.WeightedMeshAttachment> dataList;
		protected override List<Skin.WeightedMeshAttachment> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		/// <summary>
		/// In each subclass the name constant equals the simple name of its Spine From type, here
		/// WeightedMeshAttachment.
		/// </summary>
		const string CLASS_NAME = "WeightedMeshAttachment";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}

	/// <summary>
	/// Holds copies of MeshAttachment in its Skin copy type.
	/// </summary>
	[System.Serializable]
	public class MeshAttachmentDataList : DataListWithClassName<MeshAttachment,Skin.MeshAttachment>{
		public List<Skin.MeshAttachment> dataList;
		protected override List<Skin.MeshAttachment> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "MeshAttachment";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}

	/// <summary>
	/// Holds copies of RegionAttachment in its Skin copy type.
	/// </summary>
	[System.Serializable]
	public class RegionAttachmentDataList : DataListWithClassName<RegionAttachment,Skin.RegionAttachment>{
		public List<Skin.RegionAttachment> dataList;
		protected override List<Skin.RegionAttachment> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "RegionAttachment";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}

	/// <summary>
	/// Holds copies of BoundingBoxAttachment in its Skin copy type.
	/// </summary>
	[System.Serializable]
	public class BoundingBoxAttachmentDataList : DataListWithClassName<BoundingBoxAttachment,Skin.BoundingBoxAttachment>{
		public List<Skin.BoundingBoxAttachment> dataList;
		protected override List<Skin.BoundingBoxAttachment> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "BoundingBoxAttachment";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}



	/// <summary>
	/// Timeline lists start here: the From types are Spine animation timelines, and the copies are
	/// Animation types rather than Skin types.
	/// </summary>
	[System.Serializable]
	public class RotateTimeLineDataList : DataListWithClassName<RotateTimeline,Animation.RotateTimeline>{
		public List<Animation.RotateTimeline> dataList;
		protected override List<Animation.RotateTimeline> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "RotateTimeline";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}
	
	/// <summary>
	/// Holds copies of TranslateTimeline.
	/// </summary>
	[System.Serializable]
	public class TranslateTimelineDataList : DataListWithClassName<TranslateTimeline,Animation.TranslateTimeline>{
		public List<Animation.TranslateTimeline> dataList;
		protected override List<Animation.TranslateTimeline> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "TranslateTimeline";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}
	
	/// <summary>
	/// Holds copies of ScaleTimeline.
	/// </summary>
	[System.Serializable]
	public class ScaleTimelineDataList : DataListWithClassName<ScaleTimeline,Animation.ScaleTimeline>{
		public List<Animation.ScaleTimeline> dataList;
		protected override List<Animation.ScaleTimeline> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "ScaleTimeline";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}

	/// <summary>
	/// Holds copies of ColorTimeline.
	/// </summary>
	[System.Serializable]
	public class ColorTimelineDataList : DataListWithClassName<ColorTimeline,Animation.ColorTimeline>{
		public List<Animation.ColorTimeline> dataList;
		protected override List<Animation.ColorTimeline> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "ColorTimeline";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}
	
	/// <summary>
	/// Holds copies of AttachmentTimeline.
	/// </summary>
	[System.Serializable]
	public class AttachmentTimelineDataList : DataListWithClassName<AttachmentTimeline,Animation.AttachmentTimeline>{
		public List<Animation.AttachmentTimeline> dataList;
		protected override List<Animation.AttachmentTimeline> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "AttachmentTimeline";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}
	
	/// <summary>
	/// Holds copies of EventTimeline.
	/// </summary>
	[System.Serializable]
	public class EventTimelineDataList : DataListWithClassName<EventTimeline,Animation.EventTimeline>{
		public List<Animation.EventTimeline> dataList;
		protected override List<Animation.EventTimeline> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "EventTimeline";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}
	
	/// <summary>
	/// Holds copies of DrawOrderTimeline.
	/// </summary>
	[System.Serializable]
	public class DrawOrderTimelineDataList : DataListWithClassName<DrawOrderTimeline,Animation.DrawOrderTimeline>{
		public List<Animation.DrawOrderTimeline> dataList;
		protected override List<Animation.DrawOrderTimeline> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "DrawOrderTimeline";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}
	
	/// <summary>
	/// Holds copies of FFDTimeline.
	/// </summary>
	[System.Serializable]
	public class FFDTimelineDataList : DataListWithClassName<FFDTimeline,Animation.FFDTimeline>{
		public List<Animation.FFDTimeline> dataList;
		protected override List<Animation.FFDTimeline> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "FFDTimeline";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}
	
	/// <summary>
	/// Holds copies of IkConstraintTimeline, the last list in this set.
	/// </summary>
	[System.Serializable]
	public class IkConstraintTimelineDataList : DataListWithClassName<IkConstraintTimeline,Animation.IkConstraintTimeline>{
		public List<Animation.IkConstraintTimeline> dataList;
		protected override List<Animation.IkConstraintTimeline> getDataList{
			get{
				return dataList;
			}
			set{
				dataList = value;
			}
		}
		const string CLASS_NAME = "IkConstraintTimeline";
		public override string getClassName{
			get{
				return CLASS_NAME;
			}
		}
	}
}
