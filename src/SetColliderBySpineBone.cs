/*
 * Places a collider's transform on one bone of a Spine skeleton every frame, optionally copying
 * the bone's rotation. Awake fills in the skeleton and collider from children when unset and looks
 * the bone up by name; with disableAtStart, following waits until the component is enabled.
 * SetupByBoneAndDisalbe snaps once, stops and shows the collider; DisableWithCollider stops and
 * hides it.
 */
using UnityEngine;
using Spine.Unity;

public class SetColliderBySpineBone : MonoBehaviour
{
    [SpineBone(dataField = "skeletonAnimation")]
    public string colliderFollowBone;

    [GetComponentInEditor(componentType = typeof(SkeletonAnimation), showInEditor = true)]
    public SkeletonAnimation skeletonAnimation;
    public Transform colliderTransf;


    private Spine.Bone targetBone;
    private Transform boneParent;

    public bool disableAtStart;

    public bool useRotation = true;
    [Header("Note if using local position collider transform must be child of the skeleton")]
    public bool useWorldPosition = true;

    private void Awake() {
        if (skeletonAnimation == null) {
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

        if (colliderTransf == null) {
            colliderTransf = GetComponentInChildren<Collider2D>().transform;
        }

        // Initializing first lets FindBone work even if the SkeletonAnimation's own Awake has not
        // run yet.
        skeletonAnimation.Initialize(false);
        targetBone = skeletonAnimation.skeleton.FindBone(colliderFollowBone);
        boneParent = skeletonAnimation.transform;
        if (disableAtStart) {
            enabled = false;
        }
    }

    public void SetupByBoneAndDisalbe() {
        Update();
        enabled = false;
        colliderTransf.gameObject.SetActive(true);
    }

    public void DisableWithCollider() {
        enabled = false;
        colliderTransf.gameObject.SetActive(false);
    }

    void Start() {
    }

    void Update() {
        // Local mode copies skeleton-space coordinates and keeps the collider's z; they match only
        // when the collider is a child of the skeleton.
        if (useWorldPosition) {
            colliderTransf.position = targetBone.GetWorldPosition(boneParent);
        }
        else
            colliderTransf.localPosition = new Vector3(targetBone.worldX, targetBone.worldY, colliderTransf.localPosition.z);

        if (useRotation) {
            colliderTransf.localEulerAngles = new Vector3(0, 0, targetBone.rotation);
        }
    }
}
