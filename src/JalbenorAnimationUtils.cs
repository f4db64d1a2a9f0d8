/*
 * Static helpers around a Spine AnimationState that start animations and attach handlers to its
 * Complete and Event delegates. Each handler is a closure over a delegate variable declared as
 * null first, so the lambda can refer to itself and unsubscribe from the same state once its
 * condition is met. Each call adds a separate handler, so registering the same callback twice runs
 * it twice.
 */
using Spine;
using Spine.Unity;
using System;
public class JalbenorAnimationUtils
{
    public static bool IsAnimationPlayingOnTrack(AnimationState animState, string animName, int trackID = 0)
    {
        // GetCurrent is checked for null before its name is read, so an empty track gives false
        // instead of throwing.
        return animState.GetCurrent(trackID) != null && animState.GetCurrent(trackID).animation.name == animName;
    }

    public static void SetAnimationToEnd(SkeletonAnimation skeletonAnim, string animName, int track = 0)
    {
        skeletonAnim.state.SetAnimation(track, animName, false);
        // Right after the non-looping animation is set, advancing the state by its full duration
        // moves the playhead to the end, so the next apply shows the final pose.
        skeletonAnim.state.Update(skeletonAnim.state.GetCurrent(track).animation.duration);
    }

    /// <summary>
    /// The handler removes itself once counter equals callsCount. With 0 or a negative count,
    /// counter starts at 1 and only grows, so it never matches and the handler stays subscribed.
    /// </summary>
    public static void RegisterAnimationEvent(AnimationState state, string eventName, Action callBack, int callsCount = 1)
    {
        AnimationState.EventDelegate eventDelegate = null;


        int counter = 0;
        eventDelegate = (evenAnimState, trackIndex, e) =>
        {
            if (e.Data.name.Equals(eventName))
            {
                callBack();
                counter++;
                if (counter == callsCount)
                {
                    state.Event -= eventDelegate;
                }
            }
        };
        state.Event += eventDelegate;
    }

    public static void SetCallbackAfterAnimationComplete(AnimationState animState, string endedAnimName, Action callBack)
    {
        AnimationState.CompleteDelegate onComplete = null;
        onComplete = (state, trackIndex, loopCount) =>
        {
            // This checks the name of the entry now current on the track that raised Complete.
            // Completions of other animations leave the handler subscribed.
            if (state.GetCurrent(trackIndex).animation.name.Equals(endedAnimName))
            {
                if (callBack != null)
                {
                    callBack();
                }
                animState.Complete -= onComplete;
            }
        };

        animState.Complete += onComplete;
    }

    public static void PlayAnimationWithOnCompleteCallback(AnimationState animState, string animationName, Action callBack, int trackId = 0)
    {
        animState.SetAnimation(trackId, animationName, false);
        AnimationState.CompleteDelegate onCimplete = null;
        onCimplete = (state, trackIndex, loopCount) =>
        {
            if (state.GetCurrent(trackIndex).animation.name.Equals(animationName))
            {
                if (callBack != null)
                {
                    callBack();
                }
                animState.Complete -= onCimplete;
            }
        };

        animState.Complete += onCimplete;
    }

    /// <summary>
    /// Every state gets the animation, but only the state at index callBackIntex gets the
    /// completion callback. An index outside the array attaches no callback.
    /// </summary>
    public static void PlaySingleAnimationOnMultipleObjects(string animationName, Action callBack = null, int trackId = 0, int callBackIntex = 0, params AnimationState[] animStates)
    {
        for (int i = 0; i < animStates.Length; i++)
        {
            animStates[i].SetAnimation(trackId, animationName, false);
            if (callBack != null && callBackIntex == i)
            {
                SetCallbackAfterAnimationComplete(animStates[i], animationName, callBack);
            }

        }
    }

    public static void SetCallbackWhenWhereIsNoAnimationsInQueue(AnimationState animState, int trackIndex, Action callBack)
    {
        AnimationState.CompleteDelegate onComplete = null;
        onComplete = (state, trackInd, loopedCount) =>
        {
            // This fires only when the watched track completes with nothing queued after it, that
            // is, when the last queued animation on that track finishes.
            if (trackInd == trackIndex && state.GetNext(trackInd) == null)
            {
                if (callBack != null)
                {
                    callBack();
                }
                animState.Complete -= onComplete;
            }
        };
        animState.Complete += onComplete;

    }
}
