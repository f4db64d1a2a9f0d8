// Stand-in for the skeletal-animation runtime's engine components (namespace Spine.Unity): SkeletonDataAsset,
// SkeletonRenderer, SkeletonAnimation, BoneFollower, SkeletonExtensions, SpineAttachment.GetAttachment and
// the editor attributes. Nothing is drawn.
// How a host or a test gives a skeleton its data: build a Spine.SkeletonData, put it in an asset and give
// the asset to the component before its skeleton is first used:
//     var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
//     asset.skeletonData = data;                       // a Spine.SkeletonData built by hand
//     var anim = go.AddComponent<SkeletonAnimation>();
//     anim.skeletonDataAsset = asset;                  // then anim.state / anim.skeleton build it
// A component without an asset at its Awake waits: `skeleton`/`state`, Initialize(false) or its first
// Update build it; without any asset it gets an empty SkeletonData, whose bones, slots and
// animations are then created blank by name (see SkeletonData.cs). Initialize(true) rebuilds the skeleton
// and a new AnimationState (handlers on the old state are dropped, as in the runtime).
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        // The data this asset stands for; set by a host or a test.
        public SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null) skeletonData = new SkeletonData { name = name };
            return skeletonData;
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        // The runtime objects are kept in a holder that Instantiate shares rather than copies, so a copy
        // sees that they were built for another component and builds its own.
        [NonSerialized] Built built;

        class Built
        {
            public SkeletonRenderer owner;
            public Skeleton skeleton;
            public AnimationState state;
        }

        public bool valid { get { return built != null && ReferenceEquals(built.owner, this); } }

        public Skeleton skeleton
        {
            get
            {
                if (!valid) Initialize(false);
                return built.skeleton;
            }
        }

        internal AnimationState builtState
        {
            get
            {
                if (!valid) Initialize(false);
                return built.state;
            }
        }

        // The game's own addition: the component's object, valid even before its Awake.
        public GameObject gameObj_Cached { get { return gameObject; } }

        // The game's own addition: the MeshRenderer the runtime requires on its object.
        public MeshRenderer getMeshRenderer
        {
            get
            {
                MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
                if (meshRenderer == null) meshRenderer = gameObject.AddComponent<MeshRenderer>();
                return meshRenderer;
            }
        }

        public virtual void Awake()
        {
            if (skeletonDataAsset != null) Initialize(false);
        }

        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData { name = name };
            Skeleton newSkeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") newSkeleton.SetSkin(initialSkinName);
            AnimationState newState = new AnimationState(new AnimationStateData(data));
            newState.skeleton = newSkeleton;
            built = new Built { owner = this, skeleton = newSkeleton, state = newState };
            OnInitialized();
        }

        internal virtual void OnInitialized() { }

        // The runtime builds the mesh here; nothing is drawn in the stand-in.
        public virtual void LateUpdate() { }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        // The starting animation, played on track 0 with `loop` when the skeleton is built.
        public string animationName;
        public bool loop;
        public float timeScale = 1;

        public AnimationState state { get { return builtState; } }

        internal override void OnInitialized()
        {
            if (!string.IsNullOrEmpty(animationName))
            {
                state.SetAnimation(0, animationName, loop);
                state.Apply(skeleton);
                skeleton.UpdateWorldTransform();
            }
        }

        public void Update()
        {
            Update(Time.deltaTime);
        }

        public void Update(float deltaTime)
        {
            if (!valid) Initialize(false);
            deltaTime *= timeScale;
            Skeleton skel = skeleton;
            state.Update(deltaTime);
            if (!valid || skel != skeleton) return;
            state.Apply(skel);
            skel.UpdateWorldTransform();
        }
    }

    // Keeps its object on a bone of a skeleton (in the skeleton object's space).
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        public bool followZPosition = true, followBoneRotation = true;
        [NonSerialized] public Bone bone;

        public void Reset()
        {
            bone = null;
        }

        void LateUpdate()
        {
            if (skeletonRenderer == null || string.IsNullOrEmpty(boneName)) return;
            if (bone == null || bone.skeleton != skeletonRenderer.skeleton) bone = skeletonRenderer.skeleton.FindBone(boneName);
            Transform skeletonTransform = skeletonRenderer.transform;
            Vector3 position = skeletonTransform.TransformPoint(new Vector3(bone.worldX, bone.worldY, 0));
            if (!followZPosition) position.z = transform.position.z;
            transform.position = position;
            if (followBoneRotation)
                transform.rotation = skeletonTransform.rotation * Quaternion.Euler(0, 0, bone.worldRotation);
        }
    }

    public static class SkeletonExtensions
    {
        // Poses the skeleton with the animation at the given time.
        public static void PoseWithAnimation(this Skeleton skeleton, string animationName, float time, bool loop)
        {
            skeleton.data.FindAnimation(animationName).Apply(skeleton, time, loop);
            skeleton.UpdateWorldTransform();
        }

        public static void SetPosition(this Bone bone, Vector2 position)
        {
            bone.x = position.x;
            bone.y = position.y;
        }

        public static Vector3 GetWorldPosition(this Bone bone, Transform parentTransform)
        {
            return parentTransform.TransformPoint(new Vector3(bone.worldX, bone.worldY, 0));
        }
    }

    public class SpineAttribute : Attribute
    {
        public string dataField = "";
        public string startsWith = "";

        public SpineAttribute(string startsWith = "", string dataField = "")
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
        }
    }

    public class SpineAnimation : SpineAttribute
    {
        // The game's own additions: names of fields holding the prefix or the parts to look for.
        public string startsWithVar;
        public string containsStringVar;
        public string[] containsStrings;

        public SpineAnimation(string startsWith = "", string dataField = "", string startsWithVar = "", string[] containsStrings = null)
            : base(startsWith, dataField)
        {
            this.startsWithVar = startsWithVar;
            this.containsStrings = containsStrings;
        }
    }

    public class SpineBone : SpineAttribute
    {
        public SpineBone(string startsWith = "", string dataField = "") : base(startsWith, dataField) { }
    }

    public class SpineSlot : SpineAttribute
    {
        public SpineSlot(string startsWith = "", string dataField = "") : base(startsWith, dataField) { }
    }

    public class SpineEvent : SpineAttribute
    {
        public SpineEvent(string startsWith = "", string dataField = "") : base(startsWith, dataField) { }
    }

    public class SpineSkin : SpineAttribute
    {
        public SpineSkin(string startsWith = "", string dataField = "") : base(startsWith, dataField) { }
    }

    public class SpineAttachment : SpineAttribute
    {
        public SpineAttachment(string startsWith = "", string dataField = "") : base(startsWith, dataField) { }

        // attachmentPath is "skin/slot/attachment", or "slot/attachment" for the default skin; null if
        // there is no such attachment.
        public static Attachment GetAttachment(string attachmentPath, SkeletonDataAsset skeletonDataAsset)
        {
            if (string.IsNullOrEmpty(attachmentPath) || skeletonDataAsset == null) return null;
            SkeletonData data = skeletonDataAsset.GetSkeletonData(true);
            string[] parts = attachmentPath.Split('/');
            if (parts.Length < 2) return null;
            Skin skin = parts.Length > 2 ? data.FindSkin(parts[0]) : data.defaultSkin;
            int slotIndex = data.FindSlotIndex(parts[parts.Length - 2]);
            if (skin == null || slotIndex < 0) return null;
            return skin.GetAttachment(slotIndex, parts[parts.Length - 1]);
        }
    }
}
