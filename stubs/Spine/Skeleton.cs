// Stand-in for the skeletal-animation runtime's Skeleton, Bone and Slot (namespace Spine): the posable
// instance of a SkeletonData. Bones keep a local pose (x, y, rotation, scale) and a world pose worked out
// from the parent chain by UpdateWorldTransform; the game's own scaleXOverride/scaleYOverride (default 1)
// multiply the local scale. A bone or slot the data lacks is added blank on first FindBone/FindSlot.
using System;

namespace Spine
{
    public class Skeleton
    {
        public SkeletonData data;
        public ExposedList<Bone> bones = new ExposedList<Bone>();
        public ExposedList<Slot> slots = new ExposedList<Slot>();
        public ExposedList<Slot> drawOrder = new ExposedList<Slot>();
        public Skin skin;
        public float r = 1, g = 1, b = 1, a = 1;
        public float x, y;
        public bool flipX, flipY;

        public Skeleton(SkeletonData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            this.data = data;
            AddMissing();
            if (data.defaultSkin != null) SetSkin(data.defaultSkin);
            UpdateWorldTransform();
        }

        public SkeletonData Data { get { return data; } }
        public ExposedList<Bone> Bones { get { return bones; } }
        public ExposedList<Slot> Slots { get { return slots; } }
        public ExposedList<Slot> DrawOrder { get { return drawOrder; } }
        public Skin Skin { get { return skin; } set { SetSkin(value); } }
        public float R { get { return r; } set { r = value; } }
        public float G { get { return g; } set { g = value; } }
        public float B { get { return b; } set { b = value; } }
        public float A { get { return a; } set { a = value; } }
        public float X { get { return x; } set { x = value; } }
        public float Y { get { return y; } set { y = value; } }
        public bool FlipX { get { return flipX; } set { flipX = value; } }
        public bool FlipY { get { return flipY; } set { flipY = value; } }

        // Adds the bones and slots of the data that this skeleton does not have yet (blanks added later),
        // so that indices stay the same as in the data.
        void AddMissing()
        {
            while (bones.Count < data.bones.Count) AddBone(data.bones.Items[bones.Count]);
            while (slots.Count < data.slots.Count) AddSlot(data.slots.Items[slots.Count]);
        }

        Bone AddBone(BoneData boneData)
        {
            Bone parent = null;
            if (boneData.parent != null)
                for (int i = 0; i < bones.Count; i++)
                    if (bones.Items[i].data == boneData.parent) parent = bones.Items[i];
            Bone bone = new Bone(boneData, this, parent);
            if (parent != null) parent.children.Add(bone);
            bones.Add(bone);
            return bone;
        }

        Slot AddSlot(SlotData slotData)
        {
            Bone bone = bones.Find(b => b.data == slotData.boneData);
            Slot slot = new Slot(slotData, bone);
            slots.Add(slot);
            drawOrder.Add(slot);
            if (slotData.attachmentName != null) slot.Attachment = GetAttachment(slots.Count - 1, slotData.attachmentName);
            return slot;
        }

        // A bone the data lacks is created blank (at the origin, under the root bone).
        public Bone FindBone(string boneName)
        {
            int index = FindBoneIndex(boneName);
            if (index >= 0) return bones.Items[index];
            // The runtime answers null for an unknown name. This stub instead adds the bone to the
            // shared SkeletonData, so every skeleton built from that data also gets the bone on
            // its own next FindBone or FindSlot.
            data.FindBone(boneName);
            AddMissing();
            Bone bone = bones.Items[FindBoneIndex(boneName)];
            bone.UpdateWorldTransform();
            return bone;
        }

        public int FindBoneIndex(string boneName)
        {
            if (boneName == null) throw new ArgumentNullException("boneName");
            for (int i = 0; i < bones.Count; i++)
                if (bones.Items[i].data.name == boneName) return i;
            return -1;
        }

        // A slot the data lacks is created blank, without an attachment.
        public Slot FindSlot(string slotName)
        {
            int index = FindSlotIndex(slotName);
            if (index >= 0) return slots.Items[index];
            // The runtime answers null here. This stub adds the slot to the shared data, and
            // AddMissing also picks up any bones that other skeletons have added to that data.
            data.FindSlot(slotName);
            AddMissing();
            return slots.Items[FindSlotIndex(slotName)];
        }

        public int FindSlotIndex(string slotName)
        {
            if (slotName == null) throw new ArgumentNullException("slotName");
            for (int i = 0; i < slots.Count; i++)
                if (slots.Items[i].data.name == slotName) return i;
            return -1;
        }

        public void SetSkin(string skinName)
        {
            Skin newSkin = data.FindSkin(skinName);
            if (newSkin == null) throw new ArgumentException("Skin not found: " + skinName, "skinName");
            SetSkin(newSkin);
        }

        public void SetSkin(Skin newSkin)
        {
            skin = newSkin;
            if (newSkin == null) return;
            // This always applies the new skin's setup attachments and keeps a slot's current one
            // where the skin has none. The runtime does this only when no skin was set, and
            // otherwise swaps just the shown attachments that belong to the old skin.
            for (int i = 0; i < slots.Count; i++)
            {
                string attachmentName = slots.Items[i].data.attachmentName;
                if (attachmentName != null) slots.Items[i].Attachment = newSkin.GetAttachment(i, attachmentName) ?? slots.Items[i].Attachment;
            }
        }

        // Looks in the current skin, then in the default skin.
        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            Attachment attachment = skin == null ? null : skin.GetAttachment(slotIndex, attachmentName);
            if (attachment == null && data.defaultSkin != null) attachment = data.defaultSkin.GetAttachment(slotIndex, attachmentName);
            return attachment;
        }

        public Attachment GetAttachment(string slotName, string attachmentName)
        {
            return GetAttachment(FindSlotIndex(slotName), attachmentName);
        }

        public void SetAttachment(string slotName, string attachmentName)
        {
            // An unknown slot is created, and an unknown attachment name leaves the slot empty;
            // the runtime throws in both cases.
            Slot slot = FindSlot(slotName);
            slot.Attachment = attachmentName == null ? null : GetAttachment(FindSlotIndex(slotName), attachmentName);
        }

        public void SetToSetupPose()
        {
            SetBonesToSetupPose();
            SetSlotsToSetupPose();
        }

        public void SetBonesToSetupPose()
        {
            for (int i = 0; i < bones.Count; i++) bones.Items[i].SetToSetupPose();
        }

        public void SetSlotsToSetupPose()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                Slot slot = slots.Items[i];
                slot.SetToSetupPose();
                slot.Attachment = slot.data.attachmentName == null ? null : GetAttachment(i, slot.data.attachmentName);
            }
        }

        public void UpdateWorldTransform()
        {
            // Only bones are updated, in list order. The data's IK and transform constraints are
            // never applied, unlike in the runtime.
            for (int i = 0; i < bones.Count; i++) bones.Items[i].UpdateWorldTransform();
        }

        // The game's own addition: the alpha of the whole skeleton.
        public void ChangeAlpha(float alpha)
        {
            a = alpha;
        }
    }

    public class Bone
    {
        public BoneData data;
        public Skeleton skeleton;
        public Bone parent;
        public ExposedList<Bone> children = new ExposedList<Bone>();
        public float x, y, rotation, scaleX, scaleY;
        public float scaleXOverride = 1, scaleYOverride = 1;
        public float worldX, worldY, worldRotation, worldScaleX, worldScaleY;
        public float m00, m01, m10, m11;

        public Bone(BoneData data, Skeleton skeleton, Bone parent)
        {
            if (data == null) throw new ArgumentNullException("data");
            this.data = data;
            this.skeleton = skeleton;
            this.parent = parent;
            SetToSetupPose();
        }

        public BoneData Data { get { return data; } }
        public Skeleton Skeleton { get { return skeleton; } }
        public Bone Parent { get { return parent; } }
        public ExposedList<Bone> Children { get { return children; } }
        public float X { get { return x; } set { x = value; } }
        public float Y { get { return y; } set { y = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public float ScaleX { get { return scaleX; } set { scaleX = value; } }
        public float ScaleY { get { return scaleY; } set { scaleY = value; } }
        public float WorldX { get { return worldX; } }
        public float WorldY { get { return worldY; } }
        public float WorldRotation { get { return worldRotation; } }
        public float WorldScaleX { get { return worldScaleX; } }
        public float WorldScaleY { get { return worldScaleY; } }
        public float M00 { get { return m00; } }
        public float M01 { get { return m01; } }
        public float M10 { get { return m10; } }
        public float M11 { get { return m11; } }

        public void SetToSetupPose()
        {
            x = data.x;
            y = data.y;
            rotation = data.rotation;
            scaleX = data.scaleX;
            scaleY = data.scaleY;
        }

        // The game's own addition: drops the scale overrides.
        public void ResetOverridedScale()
        {
            scaleXOverride = 1;
            scaleYOverride = 1;
        }

        public void UpdateWorldTransform()
        {
            float sx = scaleX * scaleXOverride, sy = scaleY * scaleYOverride;
            if (parent == null)
            {
                worldX = skeleton.flipX ? skeleton.x - x : skeleton.x + x;
                worldY = skeleton.flipY ? skeleton.y - y : skeleton.y + y;
                worldScaleX = sx;
                worldScaleY = sy;
                worldRotation = rotation;
            }
            else
            {
                worldX = x * parent.m00 + y * parent.m01 + parent.worldX;
                worldY = x * parent.m10 + y * parent.m11 + parent.worldY;
                worldScaleX = data.inheritScale ? parent.worldScaleX * sx : sx;
                worldScaleY = data.inheritScale ? parent.worldScaleY * sy : sy;
                worldRotation = data.inheritRotation ? parent.worldRotation + rotation : rotation;
            }
            float radians = worldRotation * (float)Math.PI / 180;
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            m00 = cos * worldScaleX;
            m10 = sin * worldScaleX;
            m01 = -sin * worldScaleY;
            m11 = cos * worldScaleY;
            if (skeleton.flipX) { m00 = -m00; m01 = -m01; }
            if (skeleton.flipY) { m10 = -m10; m11 = -m11; }
        }

        public override string ToString() { return data.name; }
    }

    public class Slot
    {
        public SlotData data;
        public Bone bone;
        public Attachment attachment;
        public float r, g, b, a;

        public Slot(SlotData data, Bone bone)
        {
            if (data == null) throw new ArgumentNullException("data");
            this.data = data;
            // A null bone is accepted here, though the runtime throws ArgumentNullException;
            // reading Skeleton then fails.
            this.bone = bone;
            SetToSetupPose();
        }

        public SlotData Data { get { return data; } }
        public Bone Bone { get { return bone; } }
        public Skeleton Skeleton { get { return bone.skeleton; } }
        public Attachment Attachment { get { return attachment; } set { attachment = value; } }
        public float R { get { return r; } set { r = value; } }
        public float G { get { return g; } set { g = value; } }
        public float B { get { return b; } set { b = value; } }
        public float A { get { return a; } set { a = value; } }

        public void SetToSetupPose()
        {
            // This resets only the colour. The runtime also restores the setup attachment, which
            // here is left to Skeleton.SetSlotsToSetupPose.
            r = data.r;
            g = data.g;
            b = data.b;
            a = data.a;
        }

        public override string ToString() { return data.name; }
    }
}
