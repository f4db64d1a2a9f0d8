// Stand-in for the skeletal-animation runtime's data classes (namespace Spine): SkeletonData, BoneData,
// SlotData, Skin, EventData, Event, IkConstraintData, TransformConstraintData and ExposedList, with the
// fields that src/ (and its serialized copy, src/SpineSerialized) reads and writes.
// The skeleton art is not in the repository, so SkeletonData.FindBone/FindSlot/FindAnimation never answer
// null: a name the data lacks gets a blank entry, created and added on first request (a bone at the origin
// under the first bone, a slot on the first bone, an animation one second long with no timelines).
// A host or a test builds the data it needs (bones, animations with an EventTimeline, ...) by hand.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items;
        public int Count;

        public ExposedList() : this(4) { }

        public ExposedList(int capacity) { Items = new T[Math.Max(capacity, 0)]; }

        public void Add(T item)
        {
            if (Count == Items.Length) Array.Resize(ref Items, Math.Max(4, Count * 2));
            Items[Count++] = item;
        }

        public T Find(Predicate<T> match)
        {
            for (int i = 0; i < Count; i++)
                if (match(Items[i])) return Items[i];
            return default(T);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return Items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum BlendMode { normal, additive, multiply, screen }

    public class BoneData
    {
        public string name;
        public BoneData parent;
        public float length, x, y, rotation, scaleX = 1, scaleY = 1;
        public bool inheritScale = true, inheritRotation = true;

        public BoneData(string name, BoneData parent)
        {
            if (name == null) throw new ArgumentNullException("name");
            this.name = name;
            this.parent = parent;
        }

        public string Name { get { return name; } }
        public BoneData Parent { get { return parent; } }
    }

    public class SlotData
    {
        public string name;
        public BoneData boneData;
        public string attachmentName;
        public BlendMode blendMode;
        public float r = 1, g = 1, b = 1, a = 1;

        public SlotData() { }

        /// <summary>
        /// There is no null check on name or boneData here, whereas the runtime throws
        /// ArgumentNullException for them.
        /// </summary>
        public SlotData(string name, BoneData boneData)
        {
            this.name = name;
            this.boneData = boneData;
        }

        public string Name { get { return name; } }
        public BoneData BoneData { get { return boneData; } }
    }

    public class Skin
    {
        public string name;
        public Dictionary<AttachmentKeyTuple, Attachment> attachments = new Dictionary<AttachmentKeyTuple, Attachment>();

        public Skin(string name) { this.name = name; }

        public string Name { get { return name; } }

        public void AddAttachment(int slotIndex, string name, Attachment attachment)
        {
            // This accepts a null attachment, which the runtime rejects with
            // ArgumentNullException.
            attachments[new AttachmentKeyTuple(slotIndex, name)] = attachment;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment attachment;
            attachments.TryGetValue(new AttachmentKeyTuple(slotIndex, name), out attachment);
            return attachment;
        }

        public struct AttachmentKeyTuple : IEquatable<AttachmentKeyTuple>
        {
            public int slotIndex;
            public string name;

            public AttachmentKeyTuple(int slotIndex, string name)
            {
                this.slotIndex = slotIndex;
                this.name = name;
            }

            public bool Equals(AttachmentKeyTuple other) { return slotIndex == other.slotIndex && name == other.name; }

            public override bool Equals(object obj) { return obj is AttachmentKeyTuple && Equals((AttachmentKeyTuple)obj); }

            public override int GetHashCode() { return slotIndex * 397 ^ (name == null ? 0 : name.GetHashCode()); }
        }
    }

    public class EventData
    {
        public string name;
        public int Int;
        public float Float;
        public string String;

        public EventData(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            this.name = name;
        }

        public string Name { get { return name; } }
    }

    public class Event
    {
        readonly EventData data;

        public Event(float time, EventData data)
        {
            Time = time;
            this.data = data;
        }

        public EventData Data { get { return data; } }
        public float Time { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public override string ToString() { return data.name; }
    }

    public class IkConstraintData
    {
        public string name;
        public List<BoneData> bones = new List<BoneData>();
        public BoneData target;
        public int bendDirection = 1;
        public float mix = 1;

        public IkConstraintData(string name) { this.name = name; }
    }

    public class TransformConstraintData
    {
        public string name;
        public BoneData bone, target;
        public float translateMix, x, y;

        public TransformConstraintData(string name) { this.name = name; }
    }

    public class SkeletonData
    {
        public string name;
        public ExposedList<BoneData> bones = new ExposedList<BoneData>();
        public ExposedList<SlotData> slots = new ExposedList<SlotData>();
        public ExposedList<Skin> skins = new ExposedList<Skin>();
        public Skin defaultSkin;
        public ExposedList<EventData> events = new ExposedList<EventData>();
        public ExposedList<Animation> animations = new ExposedList<Animation>();
        public ExposedList<IkConstraintData> ikConstraints = new ExposedList<IkConstraintData>();
        public ExposedList<TransformConstraintData> transformConstraints = new ExposedList<TransformConstraintData>();
        public float width, height;
        public string version, hash, imagesPath;

        public string Name { get { return name; } }
        public ExposedList<BoneData> Bones { get { return bones; } }
        public ExposedList<SlotData> Slots { get { return slots; } }
        public ExposedList<Skin> Skins { get { return skins; } }
        public Skin DefaultSkin { get { return defaultSkin; } }
        public ExposedList<EventData> Events { get { return events; } }
        public ExposedList<Animation> Animations { get { return animations; } }

        // A missing bone is added as a blank one at the origin, under the first bone.
        public BoneData FindBone(string boneName)
        {
            // The runtime answers null for an unknown name. Here, if no bones exist yet, the new
            // bone becomes a root with no parent; otherwise it hangs under whichever bone is first
            // in the list.
            int index = FindBoneIndex(boneName);
            if (index >= 0) return bones.Items[index];
            BoneData bone = new BoneData(boneName, bones.Count > 0 ? bones.Items[0] : null);
            bones.Add(bone);
            return bone;
        }

        public int FindBoneIndex(string boneName)
        {
            if (boneName == null) throw new ArgumentNullException("boneName");
            for (int i = 0; i < bones.Count; i++)
                if (bones.Items[i].name == boneName) return i;
            return -1;
        }

        // A missing slot is added as a blank one on the first bone.
        public SlotData FindSlot(string slotName)
        {
            int index = FindSlotIndex(slotName);
            if (index >= 0) return slots.Items[index];
            // The runtime answers null for an unknown name. With an empty bone list, FindBone
            // first adds a parentless bone named root, so the slot always gets some bone and the
            // bone list is never left empty.
            SlotData slot = new SlotData(slotName, bones.Count > 0 ? bones.Items[0] : FindBone("root"));
            slots.Add(slot);
            return slot;
        }

        public int FindSlotIndex(string slotName)
        {
            if (slotName == null) throw new ArgumentNullException("slotName");
            for (int i = 0; i < slots.Count; i++)
                if (slots.Items[i].name == slotName) return i;
            return -1;
        }

        public Skin FindSkin(string skinName)
        {
            if (skinName == null) throw new ArgumentNullException("skinName");
            return skins.Find(s => s.name == skinName);
        }

        public EventData FindEvent(string eventDataName)
        {
            if (eventDataName == null) throw new ArgumentNullException("eventDataName");
            return events.Find(e => e.name == eventDataName);
        }

        // A missing animation is added as a blank one, one second long, with no timelines.
        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException("animationName");
            Animation animation = animations.Find(a => a.name == animationName);
            // The runtime answers null here. This stub instead keeps the blank animation in the
            // list, so later lookups return that same one.
            if (animation == null)
            {
                animation = new Animation(animationName, new ExposedList<Timeline>(), 1f);
                animations.Add(animation);
            }
            return animation;
        }
    }
}
