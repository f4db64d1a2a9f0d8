/*
 * Stores a Spine.Animation in a form Unity can serialize, and rebuilds it later. CopyFields walks
 * the source timelines in order and sorts each, by runtime type, into one of nine typed lists
 * through SerializedCopy.Create. For each position it records an AnimationData pair: a type code
 * and the entry's place in that list. CastToSpineType walks those pairs in the same order and asks
 * GetTimeLine to convert each entry back, so the rebuilt animation keeps the original timeline
 * order. Curve data is kept compressed as ValueRange arrays and expanded again on the way back.
 */
using System;
using UnityEngine;

namespace SpineSerialized
{
    [Serializable]
    // Basicaly spine.animation serialized version
    public class Animation : SerializedCopy<Spine.Animation, Animation>
    {
        /// <summary>
        /// Passed with the rebuilt timelines to the Spine.Animation constructor in CastToSpineType.
        /// </summary>
        public string name;
        public float duration;

        // Animation could contains several timelines of different types,
        // so store togather timeline datas and then seperate by data list.
        public AnimationData[] timeLinesData;

        /// <summary>
        /// One list per timeline kind; the place an entry takes here is the index recorded in
        /// timeLinesData.
        /// </summary>
        public RotateTimeLineDataList rotateTimeLines;
        public TranslateTimelineDataList translateTimeLines;
        public ScaleTimelineDataList scaleTimeLines;
        public ColorTimelineDataList colorTimeLines;
        public AttachmentTimelineDataList attachmentTimeLines;
        public EventTimelineDataList eventTimeLines;
        public DrawOrderTimelineDataList drawOrderTimeLines;
        public FFDTimelineDataList ffdTimeLines;
        public IkConstraintTimelineDataList ikConstraintTimeLines;

        #region data

        // Keep class name and index 
        [Serializable]
        public class AnimationData
        {
            /// <summary>
            /// Type code set in CopyFields: 0 rotate, 1 scale, 2 translate, 3 color, 4 attachment,
            /// 5 event, 6 draw order, 7 FFD, 8 IK constraint. GetTimeLine must use the same
            /// numbers.
            /// </summary>
            public byte timeLineNameIndex;
            /// <summary>
            /// Place of the entry inside the typed list chosen by timeLineNameIndex.
            /// </summary>
            public int index;

            public AnimationData(byte timeLineNameIndex, int index)
            {
                this.timeLineNameIndex = timeLineNameIndex;
                this.index = index;
            }
        }

        /// <summary>
        /// Common base for the timeline wrappers; index is the timeline's position in the source
        /// animation's list, passed in by CopyFields as savedIndex.
        /// </summary>
        public class TimeLine<From, To> : SerializedCopy<From, To>
             where To : SerializedCopy<From, To>
        {
            public int index;

            public TimeLine(int _index)
            {
                index = _index;
            }
        }

        /// <summary>
        /// For Spine timelines that carry curve data. The source's curves array is compressed into
        /// curvesValues after the base copy, and each subclass's CastToSpineType expands it again
        /// with ValueRange.GetSourceArray.
        /// </summary>
        public class CurvedTimeLine<From, To> : Animation.TimeLine<From, To>
                              where From : Spine.CurveTimeline
                              where To : SerializedCopy<From, To>
        {
            
            public ValueRange[] curvesValues;

            public CurvedTimeLine(int _index) : base(_index)
            {
            }

            protected override void CopyFields(From source, To result)
            {
                base.CopyFields(source, result);
                curvesValues = ValueRange.CompressArray(source.curves);
            }
        }

        [Serializable]
        public class RotateTimeline : CurvedTimeLine<Spine.RotateTimeline, RotateTimeline>
        {
            public int boneIndex;
            public float[] frames;

            public RotateTimeline(int _index) : base(_index)
            {
            }

            #region implemented abstract members of SerializedCopy

            /// <summary>
            /// Builds a fresh Spine timeline, expands the compressed curves into it, and assigns
            /// boneIndex and the same frames array reference. The translate, scale and color
            /// wrappers below follow this pattern with their own index field.
            /// </summary>
            public override Spine.RotateTimeline CastToSpineType()
            {
                Spine.RotateTimeline res = new Spine.RotateTimeline();
                ValueRange.GetSourceArray(ref curvesValues, out res.curves);
                res.boneIndex = boneIndex;
                res.frames = frames;
                return res;
            }

            #endregion
        }

        [Serializable]
        public class TranslateTimeline : CurvedTimeLine<Spine.TranslateTimeline, TranslateTimeline>
        {
            public int boneIndex;
            public float[] frames;

            public TranslateTimeline(int _index) : base(_index)
            {
            }

            #region implemented abstract members of SerializedCopy

            public override Spine.TranslateTimeline CastToSpineType()
            {
                Spine.TranslateTimeline res = new Spine.TranslateTimeline();
                ValueRange.GetSourceArray(ref curvesValues, out res.curves);
                res.boneIndex = boneIndex;
                res.frames = frames;
                return res;
            }

            #endregion
        }

        [Serializable]
        public class ScaleTimeline : CurvedTimeLine<Spine.ScaleTimeline, ScaleTimeline>
        {
            public int boneIndex;
            public float[] frames;

            public ScaleTimeline(int _index) : base(_index)
            {
            }

            #region implemented abstract members of SerializedCopy

            public override Spine.ScaleTimeline CastToSpineType()
            {
                Spine.ScaleTimeline res = new Spine.ScaleTimeline();
                ValueRange.GetSourceArray(ref curvesValues, out res.curves);
                res.boneIndex = boneIndex;
                res.frames = frames;
                return res;
            }

            #endregion
        }

        [Serializable]
        public class ColorTimeline : CurvedTimeLine<Spine.ColorTimeline, ColorTimeline>
        {
            public int slotIndex;
            public float[] frames;

            public ColorTimeline(int _index) : base(_index)
            {
            }

            #region implemented abstract members of SerializedCopy

            public override Spine.ColorTimeline CastToSpineType()
            {
                Spine.ColorTimeline res = new Spine.ColorTimeline();
                ValueRange.GetSourceArray(ref curvesValues, out res.curves);
                res.slotIndex = slotIndex;
                res.frames = frames;
                return res;
            }

            #endregion
        }

        [Serializable]
        public class AttachmentTimeline : TimeLine<Spine.AttachmentTimeline, AttachmentTimeline>
        {
            public int slotIndex;
            public float[] frames;
            public string[] attachmentNames;

            public AttachmentTimeline(int _index) : base(_index)
            {
            }

            #region implemented abstract members of SerializedCopy

            /// <summary>
            /// Has no curves, so it derives from TimeLine directly and supplies only a new
            /// Spine.AttachmentTimeline; the rest of the conversion is left to SerializedCopy.
            /// </summary>
            protected override Spine.AttachmentTimeline GetSpineTypeInstance()
            {
                return new Spine.AttachmentTimeline();
            }

            #endregion
        }

        [Serializable]
        public class EventTimeline : TimeLine<Spine.EventTimeline, EventTimeline>
        {
            public float[] frames;
            public Event[] _events;

            public EventTimeline(int _index) : base(_index)
            {
            }

            #region data

            [Serializable]
            public class Event : SerializedCopy<Spine.Event, Event>
            {
                public EventData eventData;
                public int Int;
                public float Float;
                public string String;
                public float Time;

                public Event()
                {
                }

                protected override void CopyFields(Spine.Event source, Event result)
                {
                    base.CopyFields(source, result);
                    eventData = SerializedCopy<Spine.EventData, EventData>.Create(new EventData(), source.Data);
                }

                /// <summary>
                /// Rebuilds the Spine event at the stored Time from the serialized eventData and
                /// copies back the Int, Float and String payloads.
                /// </summary>
                public override Spine.Event CastToSpineType()
                {
                    return new Spine.Event(Time, eventData)
                    {
                        Int = Int,
                        Float = Float,
                        String = String
                    };
                }
            }

            #endregion

            #region implemented abstract members of SerializedCopy

            protected override void CopyFields(Spine.EventTimeline source, EventTimeline result)
            {
                base.CopyFields(source, result);
                // One serialized Event per entry of source.Events, in the same order.
                _events = new Event[source.Events.Length];
                for (int i = 0; i < _events.Length; i++)
                {
                    _events[i] = SerializedCopy<Spine.Event, Event>.Create(new Event(), source.Events[i]);
                }
            }

            /// <summary>
            /// Shares the frames array and converts each stored Event, by assignment, into a new
            /// Spine.Event array of the same length.
            /// </summary>
            public override Spine.EventTimeline CastToSpineType()
            {
                Spine.EventTimeline res = new Spine.EventTimeline();
                res.frames = frames;
                Spine.Event[] events = new Spine.Event[_events.Length];
                for (int i = 0; i < _events.Length; i++)
                {
                    events[i] = _events[i];
                }
                res.Events = events;
                return res;
            }

            #endregion
        }

        [Serializable]
        public class DrawOrderTimeline : TimeLine<Spine.DrawOrderTimeline, DrawOrderTimeline>
        {
            public float[] frames;
            public DrawOrder[] _drawOrders;

            public DrawOrderTimeline(int _index) : base(_index)
            {
            }

            #region data

            /// <summary>
            /// Unity does not serialize jagged arrays, so each row of Spine's int[][] draw orders
            /// is wrapped in its own serializable object.
            /// </summary>
            [Serializable]
            public class DrawOrder
            {
                public int[] drawOrders;
            }

            #endregion

            #region implemented abstract members of SerializedCopy

            protected override void CopyFields(Spine.DrawOrderTimeline source, DrawOrderTimeline result)
            {
                base.CopyFields(source, result);
                _drawOrders = new DrawOrder[source.DrawOrders.GetLength(0)];

                for (int i = 0; i < _drawOrders.Length; i++)
                {
                    _drawOrders[i] = new DrawOrder();
                    _drawOrders[i].drawOrders = source.DrawOrders[i];
                }
            }

            public override Spine.DrawOrderTimeline CastToSpineType()
            {
                Spine.DrawOrderTimeline res = new Spine.DrawOrderTimeline();
                res.frames = frames;
                int[][] drawOrders = new int[_drawOrders.Length][];
                for (int i = 0; i < _drawOrders.Length; i++)
                {
                    // Unity's serializer stores a null array as an empty one, and Spine treats a
                    // null row as setup draw order for that key. So an empty row is turned back
                    // into null, and a row of length zero never comes back as an empty array.
                    drawOrders[i] = _drawOrders[i].drawOrders.Length == 0 ? null : _drawOrders[i].drawOrders;
                }
                res.DrawOrders = drawOrders;
                return res;
            }

            #endregion
        }

        [Serializable]
        public class FFDTimeline : CurvedTimeLine<Spine.FFDTimeline, FFDTimeline>
        {
            public int slotIndex;
            public float[] frames;
            public float[][] frameVertices;
            public string attachment;

            public FFDTimeline(int _index) : base(_index)
            {
            }

            #region implemented abstract members of SerializedCopy

            protected override Spine.FFDTimeline GetSpineTypeInstance()
            {
                return new Spine.FFDTimeline();
            }

            #endregion

            #region implmented abstract members of SerializedCopy

            /// <summary>
            /// Lets CastBackToSpineType fill the new timeline's fields, then expands the compressed
            /// curves into it.
            /// </summary>
            public override Spine.FFDTimeline CastToSpineType()
            {
                Spine.FFDTimeline res = new Spine.FFDTimeline();
                CastBackToSpineType(res);
                ValueRange.GetSourceArray(ref curvesValues, out res.curves);
                return res;
            }

            #endregion
        }

        [Serializable]
        public class IkConstraintTimeline : CurvedTimeLine<Spine.IkConstraintTimeline, IkConstraintTimeline>
        {
            public int ikConstraintIndex;
            public float[] frames;

            public IkConstraintTimeline(int _index) : base(_index)
            {
            }

            #region implemented abstract members of SerializedCopy

            /// <summary>
            /// Expands the curves into a local array and passes it, with the constraint index and
            /// frames, to the Spine.IkConstraintTimeline constructor.
            /// </summary>
            public override Spine.IkConstraintTimeline CastToSpineType()
            {
                float[] curves = null;
                ValueRange.GetSourceArray(ref curvesValues, out curves);
                return new Spine.IkConstraintTimeline(curves, ikConstraintIndex, frames);
            }

            #endregion
        }

        #endregion

        #region implemented abstract members of SerializedCopy

        /// <summary>
        /// Creates fresh typed lists on every call, so converting again replaces earlier data
        /// rather than adding to it. index follows the source order and becomes the wrapper's
        /// stored position; shortIndex is set by AddToDataList to the entry's place in its typed
        /// list.
        /// </summary>
        protected override void CopyFields(Spine.Animation source, Animation result)
        {
            base.CopyFields(source, result);

            int index = 0;

            timeLinesData = new AnimationData[source.timelines.Count];

            rotateTimeLines = new RotateTimeLineDataList();
            translateTimeLines = new TranslateTimelineDataList();
            scaleTimeLines = new ScaleTimelineDataList();
            colorTimeLines = new ColorTimelineDataList();
            attachmentTimeLines = new AttachmentTimelineDataList();
            eventTimeLines = new EventTimelineDataList();
            drawOrderTimeLines = new DrawOrderTimelineDataList();
            ffdTimeLines = new FFDTimelineDataList();
            ikConstraintTimeLines = new IkConstraintTimelineDataList();

            foreach (var timeline in source.timelines)
            {
                int savedIndex = index;
                int shortIndex = 0;
                byte classIndex = 0;

                if (timeline is Spine.RotateTimeline)
                {
                    AddToDataList(timeline as Spine.RotateTimeline, new RotateTimeline(savedIndex), rotateTimeLines, ref shortIndex);
                }
                else if (timeline is Spine.ScaleTimeline)
                {
                    // Scale is tested before translate because the Spine runtime derives
                    // ScaleTimeline from TranslateTimeline. In the other order every scale
                    // timeline would be filed as a translation with code 2.
                    classIndex = 1;
                    AddToDataList(timeline as Spine.ScaleTimeline, new ScaleTimeline(savedIndex), scaleTimeLines, ref shortIndex);
                }
                else if (timeline is Spine.TranslateTimeline)
                {
                    classIndex = 2;
                    AddToDataList(timeline as Spine.TranslateTimeline, new TranslateTimeline(savedIndex), translateTimeLines, ref shortIndex);
                }
                else if (timeline is Spine.ColorTimeline)
                {
                    classIndex = 3;
                    AddToDataList(timeline as Spine.ColorTimeline, new ColorTimeline(savedIndex), colorTimeLines, ref shortIndex);
                }
                else if (timeline is Spine.AttachmentTimeline)
                {
                    classIndex = 4;
                    AddToDataList(timeline as Spine.AttachmentTimeline, new AttachmentTimeline(savedIndex), attachmentTimeLines, ref shortIndex);
                }
                else if (timeline is Spine.EventTimeline)
                {
                    classIndex = 5;
                    AddToDataList(timeline as Spine.EventTimeline, new EventTimeline(savedIndex), eventTimeLines, ref shortIndex);
                }
                else if (timeline is Spine.DrawOrderTimeline)
                {
                    classIndex = 6;
                    AddToDataList(timeline as Spine.DrawOrderTimeline, new DrawOrderTimeline(savedIndex), drawOrderTimeLines, ref shortIndex);
                }
                else if (timeline is Spine.FFDTimeline)
                {
                    classIndex = 7;
                    AddToDataList(timeline as Spine.FFDTimeline, new FFDTimeline(savedIndex), ffdTimeLines, ref shortIndex);
                }
                else if (timeline is Spine.IkConstraintTimeline)
                {
                    classIndex = 8;
                    AddToDataList(timeline as Spine.IkConstraintTimeline, new IkConstraintTimeline(savedIndex),
                        ikConstraintTimeLines, ref shortIndex);
                }
                else
                {
                    // An unmatched type only logs an error. Its entry is still recorded below,
                    // with classIndex and shortIndex left at 0.
                    Debug.LogError("Unhandled timeline " + timeline.GetType());
                }


                // Add animation data for correct casting back
                timeLinesData[index] = new AnimationData(classIndex, shortIndex);
                index++;
            }
        }

        /// <summary>
        /// Reports the list's lastIndex, read before the Add, as the position the new entry will be
        /// looked up by. It then fills serialized from source through SerializedCopy.Create and
        /// appends it.
        /// </summary>
        protected void AddToDataList<From, To>(From source, To serialized, DataListWithClassName<From, To> dataList,
                                               ref int dataListIndex)
            where To : SerializedCopy<From, To>
        {
            dataListIndex = dataList.lastIndex;
            dataList.Add(SerializedCopy<From, To>.Create(serialized, source));
        }

        /// <summary>
        /// Sizes the ExposedList and sets Count directly so Items can be written by position. Entry
        /// i comes from timeLinesData[i], which restores the source order; for example, a pair with
        /// code 5 is read back from eventTimeLines.
        /// </summary>
        public override Spine.Animation CastToSpineType()
        {
            Spine.ExposedList<Spine.Timeline> timeLines = new Spine.ExposedList<Spine.Timeline>(timeLinesData.Length);
            timeLines.Count = timeLinesData.Length;
            for (int i = 0; i < timeLinesData.Length; i++)
            {
                timeLines.Items[i] = GetTimeLine(timeLinesData[i].timeLineNameIndex, timeLinesData[i].index);
            }
            return new Spine.Animation(name, timeLines, duration);
        }

        /// <summary>
        /// The case numbers must match the classIndex values chosen in CopyFields: case 1 is scale
        /// and case 2 is translate. An unknown code logs an error and leaves a null timeline in the
        /// rebuilt list.
        /// </summary>
        protected Spine.Timeline GetTimeLine(byte classNameIndex, int index)
        {
            switch (classNameIndex)
            {
                case 0:
                    return rotateTimeLines[index].CastToSpineType();
                case 2:
                    return translateTimeLines[index].CastToSpineType();
                case 1:
                    return scaleTimeLines[index].CastToSpineType();
                case 3:
                    return colorTimeLines[index].CastToSpineType();
                case 6:
                    return drawOrderTimeLines[index].CastToSpineType();
                case 5:
                    return eventTimeLines[index].CastToSpineType();
                case 4:
                    return attachmentTimeLines[index].CastToSpineType();
                case 7:
                    return ffdTimeLines[index].CastToSpineType();
                case 8:
                    return ikConstraintTimeLines[index].CastToSpineType();
            }
            Debug.LogError("Null " + classNameIndex + " " + index);
            return null;
        }

        #endregion
    }
}
