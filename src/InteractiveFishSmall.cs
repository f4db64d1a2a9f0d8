using Spine.Unity;
using UnityEngine;

//Class for the interactive small fish.
public class InteractiveFishSmall : InteractiveObject
{
    /// <summary>
    /// Swims between its start position and start plus movementOffset, pausing while its
    /// interaction animation plays.
    /// </summary>
    public SmallFishInteractiveParamsScriptableObject parameters;

    //Tweener for the moving fish.
    private Tweener moveTweener;

    [SerializeField]
    [GetComponentInEditor]
    private Rigidbody2D rigidBody;
    [SerializeField]
    [GetComponentInEditor]
    private Transform transformCach;

    //Range of movement.
    private Vector3Range moveRange;
    private Vector3 tempV3;

    protected override void Awake()
    {
        base.Awake();

        // Built here, as the skeleton's own Awake may not have run yet, so skeletonAnim.state exists.
        skeletonAnim.Initialize(false);
        SpineAnimationUtils.PlaySoundEvents(skeletonAnim.state);
        tempV3 = transformCach.position;
        // The range is captured once from the initial world position, the space the Rigidbody2D
        // moves in, so it doesn't drift afterwards.
        moveRange = new Vector3Range(tempV3, tempV3 + parameters.movementOffset);

        //Initialization of tweener.
        moveTweener = new Tweener();
        moveTweener.TweenValue(parameters.movementCurveParams, parameters.movementTime.getRandom, true, Tweener.EAnimationType.PING_PONG);
        moveTweener.AddOnUpdateListener(UpdateFishPosition);
        // Completion fires on each ping-pong cycle end, flipping the fish at each turn.
        moveTweener.callOnCompleteOnCycleEnd = true;
        moveTweener.AddOnCompleteListener(ChangeFishDirection);

        // The tweener lives outside this component and is driven by the shared updater.
        SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate(moveTweener);

        skeletonAnim.state.Complete += InteractiveComplete;
    }

    //Update callback of movement Tweener.
    private void UpdateFishPosition(float progress)
    {
        // Moving through the Rigidbody2D keeps the motion visible to physics.
        rigidBody.position = moveRange.GetLerpedValue(progress);
    }

    public override void OnInteraction()
    {
        base.OnInteraction();

        moveTweener.Pause(true);
    }

    //Callback triggered when the interaction is ended.
    private void InteractiveComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        moveTweener.Pause(false);
    }

    //Called when the Tweener of movement is completed.
    private void ChangeFishDirection()
    {
        tempV3 = transformCach.localScale;
        // Mirroring the X scale turns the fish to face its new direction.
        tempV3.x *= -1;
        transformCach.localScale = tempV3;
    }
}
