/*
 * Moves several transforms to follow one Spine bone, each with its own local x and y offset,
 * updated in LateUpdate while following. StartFollowing can measure every offset from the
 * transform's current position, so nothing jumps when following begins.
 */
using UnityEngine;
using Spine.Unity;
using System;

public class SetOffsetBySpineBone_Multiple : MonoBehaviour
{
    [Header("Note that this script using local positions")]
    [SpineBone(dataField = "skeletonAnimation")]
    public string followBone;

    [GetComponentInEditor(showInEditor = true)]
    public SkeletonAnimation skeletonAnimation;
    public OffsettedTransform[] targetTransforms;

    public bool getOffsetFromPosition;
    Spine.Bone targetBone;
    public bool autoStart;

    bool following;

    /// <summary>
    /// Pairs a target with its offset from the bone; Serializable so the array can be edited in the
    /// Inspector.
    /// </summary>
    [Serializable]
    public class OffsettedTransform
    {
        public Transform targetTransf;
        public Vector3 constantOffset;

        Vector3 newPos;

        public void Update(Spine.Bone targetBone) {
            // The current local position is read on each call, so the target keeps whatever z it
            // has at that moment.
            newPos = targetTransf.localPosition;
            newPos.x = targetBone.worldX + constantOffset.x;
            newPos.y = targetBone.worldY + constantOffset.y;
            targetTransf.localPosition = newPos;
        }
    }

    private void Awake() {
        if (skeletonAnimation == null) {
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

        skeletonAnimation.Initialize(false);
        targetBone = skeletonAnimation.skeleton.FindBone(followBone);

        if (autoStart) {
            StartFollowing();
        }
    }

    void Start() {

    }

    public void StartFollowing() {
        following = true;

        if (getOffsetFromPosition) {
            for (int i = 0; i < targetTransforms.Length; i++) {
                // Offset is the current local position minus the bone position; its z is left as
                // the transform's own z, which Update never uses.
                targetTransforms[i].constantOffset = targetTransforms[i].targetTransf.localPosition;
                targetTransforms[i].constantOffset.x -= targetBone.worldX;
                targetTransforms[i].constantOffset.y -= targetBone.worldY;
            }
        }
    }

    public void StopFollowing() {
        following = false;
    }

    private void LateUpdate() {
        if (following) {
            for (int i = 0; i < targetTransforms.Length; i++) {
                targetTransforms[i].Update(targetBone);
            }
        }
    }
}
