/*
 * Plays a Spine animation on one track after a delay from randomDelay, and restarts that delay
 * after each play through a BaseTimer ticked in Update. With playAutomaticallyWhenNoAnimation set,
 * it listens to the skeleton's animation state: another animation starting on the track pauses the
 * timer, and another animation completing restarts it with playAutomaticallyStartDelay.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class PlayAnimationWithDelay : MonoBehaviour
{
    public FloatRange randomDelay;

    [SpineAnimation("", "", "animationStartsWith", null)]
    public string animationName;

    [SerializeField]
    private int trackID;



    [SerializeField]
    [GetComponentInEditor(showInEditor = true)]
    private SkeletonAnimation skeleton;

    private BaseTimer timer;

    [SerializeField]
    bool autoStart;
    [SerializeField]
    bool resetOnEnable;
    [SerializeField]
    bool playAutomaticallyWhenNoAnimation;
    [SerializeField]
    float playAutomaticallyStartDelay;

    private void Awake() {

        if(skeleton == null) {
            skeleton = GetComponent<SkeletonAnimation>();
        }

        // The timer gets the first delay and calls PlayAnimation on expiry; autoStart decides
        // whether it counts down at once.
        timer = new BaseTimer(randomDelay.getRandom, autoStart, PlayAnimation);
        if (playAutomaticallyWhenNoAnimation) {
            skeleton.state.Start += State_Start;
            skeleton.state.Complete += State_Complete;
        }
    }

    private void Start() {

    }

    void OnEnable() {
        if (resetOnEnable) {
            timer.Start(randomDelay.getRandom);
            skeleton.state.SetAnimation(trackID, animationName, false);
        }
    }

    private void Update() {
        timer.Update();
    }

    private void State_Start(Spine.AnimationState state, int trackIndex) {
        if (state.GetCurrent(trackID) != null && state.GetCurrent(trackID).animation.name != animationName) {
            timer.Pause();
        }
    }

    private void State_Complete(Spine.AnimationState state, int trackIndex, int loopCount) {
        TrackEntry trackEntry = state.GetCurrent(trackID);
        if (trackEntry != null && trackEntry.animation.name != animationName) {
            timer.Start(playAutomaticallyStartDelay);
        }
    }

    public void PlayAnimation() {
        timer.Start(randomDelay.getRandom);
        // The animation is set only when the track is empty, so one already playing is not
        // interrupted; the timer restarts either way.
        if (skeleton.state.GetCurrent(trackID) == null) {
            skeleton.state.SetAnimation(trackID, animationName, false);
        }
    }

    public void PlayAnimation(float oneTimeDelay) {
        timer.Start(oneTimeDelay);
    }

    public void StopAnimation() {
        timer.Pause();
    }
}
