/*
 * Plays the ending after the player picks moon or sun. The matching petroglif animation plays, the
 * listed scene objects fade out together and are then deactivated, the petroglif slides across
 * moveRange, and a thank-you bubble appears when the slide ends. A BaseTimer sized by
 * cameraAnimationTime starts with the camera animations and is paused on selection. The time it
 * has left sets how long the slide lasts, and Update advances both the timer and the tweener every
 * frame.
 */
using Valrerex;
using Spine.Unity;
using UnityEngine;

public class Scene20EndGameAnimation : MonoBehaviour
{
    public AlphaColorAnimation petroglifAlphaAnimation;
    public SpeechBubbleController thankYouBubble;

    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation petroglifSkeleton;

    [SpineAnimation(dataField = nameof(petroglifSkeleton))]
    public string moonSelectedAnim;

    [SpineAnimation(dataField = nameof(petroglifSkeleton))]
    public string sunSelectedAnim;

    [SceneObject(typeOfTheComponent = typeof(MonoBehaviour), withInterface = typeof(IColorHolder))]
    public MonoBehaviour[] sceneSkeletonsToFadeOut;

    public AlphaColorAnimation sceneObjectsColorAnimation;

    [Header("Petroglif move animation")] public Vector3Range moveRange;
    public FadeParamsBase moveParams;
    private Tweener petroglifMoveTweener;
    public Transform petroglifTransform;

    private const string END_GAME_MOVE_CAMERA_ANIMATION = "MovementFadeOut";
    private const string END_GAME_RESIZE_CAMERA_ANIMATION = "SizeFadeOut";
    
    /// <summary>
    /// Created in Awake with cameraAnimationTime, so changing that field after Awake does not
    /// affect it.
    /// </summary>
    private BaseTimer baseTimer;

    public float delay;
    public float cameraAnimationTime = 30f;

    private void Awake()
    {
        baseTimer = new BaseTimer(cameraAnimationTime);

        petroglifAlphaAnimation.Init();
        petroglifSkeleton.Initialize(false);
        petroglifMoveTweener = new Tweener();

        // The inspector array is typed MonoBehaviour, so each entry is cast to IColorHolder so
        // that one MultipleObjectsColorHolder can fade them all; the explicit cast throws for an
        // entry that does not implement the interface.
        var skeletonsToFadeOut = new IColorHolder[sceneSkeletonsToFadeOut.Length];
        for (var i = 0; i < sceneSkeletonsToFadeOut.Length; i++)
        {
            skeletonsToFadeOut[i] = (IColorHolder) sceneSkeletonsToFadeOut[i];
        }

        sceneObjectsColorAnimation.colorHolder = new MultipleObjectsColorHolder(skeletonsToFadeOut);
    }

    public void MoonSelected()
    {
        ShowPetroglif(moonSelectedAnim);
    }

    public void SunSelected()
    {
        ShowPetroglif(sunSelectedAnim);
    }

    public void StartCameraAnimations()
    {
        CameraAnimation.instance.PlayAnimation(END_GAME_MOVE_CAMERA_ANIMATION, false);
        CameraAnimation.instance.PlayAnimation(END_GAME_RESIZE_CAMERA_ANIMATION, false);
        baseTimer.Start();
    }

    private void ShowPetroglif(string anim)
    {
        // The tween duration is baseTimer.timeLeft, read before the timer is paused below.
        petroglifMoveTweener.TweenValue(moveParams, baseTimer.timeLeft, true);
        petroglifMoveTweener.AddOnCompleteListener(ShowThankYouBubble);
        petroglifMoveTweener.AddOnUpdateListener(SetPetroglifPosition);
        baseTimer.Pause();
        // Only the skeleton animation and the fades wait for delay seconds; the tween and its
        // listeners are set up right away.
        TimersManager.AddTimer(delay, () =>
        {
            // The skeleton is posed at the start frame of anim, plays it once on track 0, and then
            // loops idle after it.
            petroglifSkeleton.state.SetToStartAnimationPose(anim, 0);
            petroglifSkeleton.state.SetAnimation(0, anim, false);
            petroglifSkeleton.state.AddAnimation(0, "idle", true, 0);
            petroglifAlphaAnimation.Animate();
            sceneObjectsColorAnimation.Animate(() =>
            {
                // The objects are deactivated only in the completion callback, after the combined
                // fade has finished.
                for (var i = 0; i < sceneSkeletonsToFadeOut.Length; i++)
                {
                    sceneSkeletonsToFadeOut[i].gameObject.SetActive(false);
                }
            });
        });
    }

    private void ShowThankYouBubble()
    {
        thankYouBubble.PlayShowAnimation();
    }

    private void SetPetroglifPosition(float progress)
    {
        // Tween progress is mapped through moveRange to a local position on every update.
        petroglifTransform.localPosition = moveRange.GetLerpedValue(progress);
    }

    private void Update()
    {
        // The timer advances only while it is active, so Pause holds its timeLeft; the tweener is
        // updated every frame regardless.
        if (baseTimer.isActive)
        {
            baseTimer.Update();
        }

        petroglifMoveTweener.Update();
    }
}
