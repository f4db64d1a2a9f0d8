// Stand-in for the skeletal-animation runtime's Animation and timelines (namespace Spine). An animation
// has a name, a duration and timelines; the fields match what src/SpineSerialized copies. Posing is plain
// linear interpolation between keys (curves are kept, not evaluated); draw order, mesh deform and IK
// timelines are carried as data only. Key layouts: rotate [time, angle]..., translate and scale
// [time, x, y]..., colour [time, r, g, b, a]..., attachment and event [time]... with one name or event per key.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        public string name;
        public float duration;
        public ExposedList<Timeline> timelines;

        public Animation(string name, ExposedList<Timeline> timelines, float duration)
        {
            if (name == null) throw new ArgumentNullException("name");
            this.name = name;
            this.timelines = timelines ?? new ExposedList<Timeline>();
            this.duration = duration;
        }

        public string Name { get { return name; } }
        public float Duration { get { return duration; } set { duration = value; } }
        public ExposedList<Timeline> Timelines { get { return timelines; } }

        // Poses the skeleton at the given time of this animation.
        public void Apply(Skeleton skeleton, float time, bool loop)
        {
            if (loop && duration > 0) time %= duration;
            for (int i = 0; i < timelines.Count; i++)
                if (timelines.Items[i] != null) timelines.Items[i].Apply(skeleton, time);
        }

        // Adds to events each event key with from < time <= to (animation time, already unwrapped).
        internal void CollectEvents(float from, float to, List<Event> events)
        {
            for (int i = 0; i < timelines.Count; i++)
            {
                EventTimeline timeline = timelines.Items[i] as EventTimeline;
                if (timeline == null || timeline.frames == null) continue;
                for (int k = 0; k < timeline.frames.Length; k++)
                    if (timeline.frames[k] > from && timeline.frames[k] <= to) events.Add(timeline.Events[k]);
            }
        }

        // Index of the last key at or before time in frames with the given stride, or -1.
        internal static int KeyAt(float[] frames, int stride, float time)
        {
            int found = -1;
            if (frames == null) return found;
            for (int i = 0; i < frames.Length; i += stride)
                if (frames[i] <= time) found = i;
            return found;
        }

        // Value number `value` (1-based) of the key layout, interpolated linearly at time.
        internal static float ValueAt(float[] frames, int stride, int value, float time)
        {
            int i = KeyAt(frames, stride, time);
            if (i < 0) return frames[value];
            if (i + stride >= frames.Length) return frames[i + value];
            float t = (time - frames[i]) / (frames[i + stride] - frames[i]);
            return frames[i + value] + (frames[i + stride + value] - frames[i + value]) * t;
        }
    }

    public abstract class Timeline
    {
        internal virtual void Apply(Skeleton skeleton, float time) { }
    }

    public abstract class CurveTimeline : Timeline
    {
        public float[] curves = new float[0];
    }

    public class RotateTimeline : CurveTimeline
    {
        public int boneIndex;
        public float[] frames = new float[0];

        internal override void Apply(Skeleton skeleton, float time)
        {
            if (frames.Length == 0) return;
            Bone bone = skeleton.bones.Items[boneIndex];
            bone.rotation = bone.data.rotation + Animation.ValueAt(frames, 2, 1, time);
        }
    }

    public class TranslateTimeline : CurveTimeline
    {
        public int boneIndex;
        public float[] frames = new float[0];

        internal override void Apply(Skeleton skeleton, float time)
        {
            if (frames.Length == 0) return;
            Bone bone = skeleton.bones.Items[boneIndex];
            bone.x = bone.data.x + Animation.ValueAt(frames, 3, 1, time);
            bone.y = bone.data.y + Animation.ValueAt(frames, 3, 2, time);
        }
    }

    public class ScaleTimeline : CurveTimeline
    {
        public int boneIndex;
        public float[] frames = new float[0];

        internal override void Apply(Skeleton skeleton, float time)
        {
            if (frames.Length == 0) return;
            Bone bone = skeleton.bones.Items[boneIndex];
            bone.scaleX = bone.data.scaleX * Animation.ValueAt(frames, 3, 1, time);
            bone.scaleY = bone.data.scaleY * Animation.ValueAt(frames, 3, 2, time);
        }
    }

    public class ColorTimeline : CurveTimeline
    {
        public int slotIndex;
        public float[] frames = new float[0];

        internal override void Apply(Skeleton skeleton, float time)
        {
            if (frames.Length == 0) return;
            Slot slot = skeleton.slots.Items[slotIndex];
            slot.r = Animation.ValueAt(frames, 5, 1, time);
            slot.g = Animation.ValueAt(frames, 5, 2, time);
            slot.b = Animation.ValueAt(frames, 5, 3, time);
            slot.a = Animation.ValueAt(frames, 5, 4, time);
        }
    }

    public class AttachmentTimeline : Timeline
    {
        public int slotIndex;
        public float[] frames = new float[0];
        public string[] attachmentNames = new string[0];

        internal override void Apply(Skeleton skeleton, float time)
        {
            int i = Animation.KeyAt(frames, 1, time);
            if (i < 0) return;
            string attachmentName = attachmentNames[i];
            skeleton.slots.Items[slotIndex].Attachment = attachmentName == null ? null : skeleton.GetAttachment(slotIndex, attachmentName);
        }
    }

    public class EventTimeline : Timeline
    {
        public float[] frames = new float[0];
        public Event[] Events { get; set; } = new Event[0];
    }

    public class DrawOrderTimeline : Timeline
    {
        public float[] frames = new float[0];
        public int[][] DrawOrders { get; set; } = new int[0][];
    }

    public class FFDTimeline : CurveTimeline
    {
        public int slotIndex;
        public float[] frames = new float[0];
        public float[][] frameVertices = new float[0][];
        // The attachment's name (the game's serialized copy keeps it as a string).
        public string attachment;
    }

    public class IkConstraintTimeline : CurveTimeline
    {
        public int ikConstraintIndex;
        public float[] frames = new float[0];

        public IkConstraintTimeline() { }

        public IkConstraintTimeline(float[] curves, int index, float[] frames)
        {
            this.curves = curves;
            ikConstraintIndex = index;
            this.frames = frames;
        }
    }
}
