/*
 * Extends the base interaction so that, after the base sound and animation, the same animation
 * name also starts unlooped on each extra skeleton, on that skeleton's own track.
 */
using Spine.Unity;
using UnityEngine;

/**
 * Contains InteractiveObjectBase features and plays an additional skeleton animation
 */
public class InteractiveObjectsWithAdditionalSkeletons : InteractiveObject
{
    [SerializeField]
    private SkeletonAndTrackID[] additionalSkeletons;

    protected override void PlayAnimationOnInteraction()
    {
        base.PlayAnimationOnInteraction();

        // Each extra skeleton needs an animation with the name in animationOnInteraction.
        for (int i = 0; i < additionalSkeletons.Length; ++i)
        {
            additionalSkeletons[i].skeleton.state.SetAnimation(additionalSkeletons[i].trackID, animationOnInteraction, false);
        }
    }

    [System.Serializable]
    public class SkeletonAndTrackID
    {
        public SkeletonAnimation skeleton;
        public int trackID;
    }
}
