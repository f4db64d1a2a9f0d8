/*
 * Lets a mouse click on an object tagged "Interactive" trigger that object's interaction, and
 * plays a one-shot reaction animation with a sound across several Spine skeleton parts kept in
 * step on track 1. A static instance set in Awake gives other code access.
 * SetCurrentJalbenorSkeleton must supply the parts before the play and wait methods use them, and
 * the first part's track is checked for all of them.
 */
using System;
using Spine.Unity;
using UnityEngine;

public class JalbenorInteractiveController : MonoBehaviour
{
    public bool interactiveEnabled = true;

    private SkeletonAnimation[] jalbenorSkeletons;

    [SerializeField]
    private BoneFollower interactiveBoneFollower;

    [SerializeField, AudioResourcesFile]
    private string soundOnInteractive;

    private const int TRACK_ID = 1;
    private const string ANIMATION_NAME = "radost";
    private const string INTERACTIVE_TAG = "Interactive";

    private RaycastHit2D hitInfo;

    public static JalbenorInteractiveController instance { get; private set; }

    private void Awake() => instance = this;

    public void DisableAll()
    {
        interactiveEnabled = false;
        gameObject.SetActive(false);
        interactiveBoneFollower.gameObject.SetActive(false);
    }

    public void SetCurrentJalbenorSkeleton(SkeletonRenderer followThis, params SkeletonAnimation[] skeletonParts)
    {
        jalbenorSkeletons = skeletonParts;
        interactiveBoneFollower.skeletonRenderer = followThis;
        interactiveBoneFollower.Reset();
    }

    public void PlayInteractive()
    {
        // The animation starts only when track 1 of the first part is empty, so a click during a
        // running reaction neither restarts it nor replays the sound.
        if (jalbenorSkeletons != null && jalbenorSkeletons[0].state.GetCurrent(TRACK_ID) == null)
        {
            SoundManager.instance.PlaySoundByClipPath(soundOnInteractive);
            foreach (var jalbenorSkeleton in jalbenorSkeletons)
            {
                jalbenorSkeleton.state.SetAnimation(TRACK_ID, ANIMATION_NAME, false);
            }
        }
    }

    public void ExecuteActionAfterInteractiveAnimation(Action action)
    {
        // Clearing the flag first stops Update from starting new interactions while the action
        // waits.
        interactiveEnabled = false;

        if (jalbenorSkeletons == null || (jalbenorSkeletons[0].state.GetCurrent(TRACK_ID) == null))
        {
            action.Invoke();
        }
        else if (jalbenorSkeletons[0].state.GetCurrent(TRACK_ID).time > jalbenorSkeletons[0].state.GetCurrent(TRACK_ID).animation.duration)
        {
            action.Invoke();
        }
        else
            JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(jalbenorSkeletons[0].state, ANIMATION_NAME, action);
    }

    private void Update()
    {
        if (interactiveEnabled && Input.GetMouseButtonDown(0))
        {
            hitInfo = JalbenorUtils.Raycast2D();

            if (hitInfo.collider != null && hitInfo.collider.gameObject.CompareTag(INTERACTIVE_TAG))
            {
                hitInfo.collider.gameObject.GetComponent<IInteractiveObject>().OnInteraction();
            }
        }
    }
}
