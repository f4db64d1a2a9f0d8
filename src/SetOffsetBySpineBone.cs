/*
 * While following, LateUpdate keeps a transform's local x and y at a Spine bone's skeleton-space
 * position plus an offset. The offset is set by hand or, with getOffsetFromPosition, measured in
 * StartFollowing so the transform keeps its current distance from the bone. autoStart begins
 * following in Awake.
 */
using UnityEngine;
using Spine.Unity;

public class SetOffsetBySpineBone : MonoBehaviour
{
    [Header("Note that this script using local positions")]
    [SpineBone(dataField = "skeletonAnimation")]
    public string followBone;

    [GetComponentInEditor(componentType = typeof(SkeletonAnimation), showInEditor = true)]
    public SkeletonAnimation skeletonAnimation;
    public Transform targetTransf;

    public Vector3 constantOffset;
    public bool getOffsetFromPosition;


    Spine.Bone targetBone;
    public bool autoStart;

    Vector3 newPos;

    bool following;

    private void Awake() {
        if (skeletonAnimation == null) {
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

        if (targetTransf == null) {
            targetTransf = GetComponentInChildren<Collider2D>().transform;
        }

        skeletonAnimation.Initialize(false);
        targetBone = skeletonAnimation.skeleton.FindBone(followBone);

        if (autoStart) {
            StartFollowing();
        }
    }

    void Start() {

    }

    public void SetupByBoneAndDisalbe() {
        // LateUpdate moves the target only while following, so this snap does nothing unless
        // StartFollowing has run.
        LateUpdate();
        enabled = false;
        targetTransf.gameObject.SetActive(true);
    }

    public void DisableWithCollider() {
        enabled = false;
        targetTransf.gameObject.SetActive(false);
    }

    public void StartFollowing() {
        following = true;

        // Example: target at (3, 2) and bone at (1, 1) give offset (2, 1), so the first LateUpdate
        // leaves the target where it was.
        if (getOffsetFromPosition) {
            constantOffset = targetTransf.localPosition;
            constantOffset.x -= targetBone.worldX;
            constantOffset.y -= targetBone.worldY;
        }

        // newPos keeps the z captured here, so any later change to the target's z is overwritten
        // every frame.
        newPos = targetTransf.localPosition;
    }

    public void StopFollowing() {
        following = false;
    }

    private void LateUpdate() {
        if (following) {
            newPos.x = targetBone.worldX + constantOffset.x;
            newPos.y = targetBone.worldY + constantOffset.y;
            targetTransf.localPosition = newPos;
        }
    }
}
