/*
 * Extension-method helpers on SkeletonAnimation and Spine's AnimationState. They set animations,
 * queue repeats, attach handlers to Start, CycleStart, Complete and Event, map animation events to
 * SoundManager sounds, and log state activity. The using aliases make AnimationState and Event
 * name Spine's types rather than Unity's. Most handlers are closures over a delegate variable
 * declared as null first, so they can unsubscribe themselves. The sound-pattern and debug handlers
 * never unsubscribe. Each call adds its own handler, so repeated calls stack.
 */
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;

public static class SpineAnimationUtils
{
    public static void SetAnimationToEnd(this SkeletonAnimation skeletonAnim, string animName, int track = 0)
    {
        skeletonAnim.state.SetAnimation(track, animName, false);
        // Advances by the animation's full duration so the pose jumps to its last frame.
        skeletonAnim.state.Update(skeletonAnim.state.GetCurrent(track).animation.duration);
    }

    public static void PlayAnimationGivenNumberOfTimes(this AnimationState animState, string animationName, int numberOfTimes, int trackID = 0)
    {
        // The first play comes from SetAnimation and the rest are queued. For example, 3 gives one
        // set plus two AddAnimation calls. A count of 1 or less plays it once.
        numberOfTimes--;
        animState.SetAnimation(trackID, animationName, false);
        for (int i = 0; i < numberOfTimes; i++)
        {
            animState.AddAnimation(trackID, animationName, false, 0f);
        }
    }

    public static void SetCallbackAfterAnimationComplete(this AnimationState animState, string endedAnimName, Action callBack)
    {
        AnimationState.CompleteDelegate onComplete = null;
        onComplete = (state, trackIndex, loopCount) =>
        {
            // Complete is raised at the end of every loop of a looping animation, so for a looping
            // endedAnimName the callback runs after the first cycle and the handler then removes
            // itself.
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

    /// <summary>
    /// With once false, the handler stays subscribed and runs the callback each time that animation
    /// starts on any track.
    /// </summary>
    public static void SetCallbackAtAnimationStart(this AnimationState animState, string startedAnimName, Action callBack, bool once = true)
    {
        AnimationState.StartEndDelegate onStart = null;
        onStart = (state, trackIndex) =>
        {
            if (state.GetCurrent(trackIndex).animation.name.Equals(startedAnimName))
            {
                if (callBack != null)
                {
                    callBack();
                }
                if (once)
                {
                    animState.Start -= onStart;
                }
            }
        };

        animState.Start += onStart;
    }

    public static void SetCallbackAtAnimationCycleStart(this AnimationState animState, string startedAnimName, Action callBack, bool once = true)
    {
        AnimationState.StartEndDelegate onStart = null;
        onStart = (state, trackIndex) =>
        {
            // This uses the same name check as SetCallbackAtAnimationStart, but listens on
            // CycleStart and unsubscribes from CycleStart.
            if (state.GetCurrent(trackIndex).animation.name.Equals(startedAnimName))
            {
                if (callBack != null)
                {
                    callBack();
                }
                if (once)
                {
                    animState.CycleStart -= onStart;
                }
            }
        };

        animState.CycleStart += onStart;
    }

    public static void PlayAnimationWithOnCompleteCallback(this AnimationState animationState, string animationName, Action callBack, int trackId = 0)
    {
        animationState.SetAnimation(trackId, animationName, false);
        AnimationState.CompleteDelegate onComplete = null;
        onComplete = (state, trackIndex, loopCount) =>
        {
            if (state.GetCurrent(trackIndex).animation.name.Equals(animationName))
            {

                // callBack must be non-null, because it is called here without a check.
                callBack();
                animationState.Complete -= onComplete;
            }
        };

        animationState.Complete += onComplete;
    }

    public static bool IsAnimationPlayingOnTrack(this AnimationState animState, string animName, int trackID = 0)
    {
        return animState.GetCurrent(trackID) != null && animState.GetCurrent(trackID).animation.name == animName;
    }

    public static void SetCallbackWhenWhereIsNoAnimationsInQueue(this AnimationState animState, int trackIndex, Action callBack)
    {
        AnimationState.CompleteDelegate onComplete = null;
        onComplete = (state, trackInd, loopedCount) =>
        {
            // Only a completion on trackIndex with nothing queued next fires the callback and
            // unsubscribes.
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

    public static void PlayAnimationByEvent(this AnimationState state, string eventName, string animationName, int trackID = 0, bool once = true)
    {
        AnimationState.EventDelegate eventDelegate = null;
        eventDelegate = (evenAnimState, trackIndex, e) =>
        {
            if (e.Data.name.Equals(eventName))
            {
                // The event can come from any track, but the new animation replaces whatever is
                // current on trackID.
                state.SetAnimation(trackID, animationName, false);

                if (once)
                {
                    state.Event -= eventDelegate;
                }
            }
        };
        state.Event += eventDelegate;
    }

    public static void RegisterAnimationEvent(this AnimationState state, string eventName, Action callBack, int callsCount = 1)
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

    public static void RegisterSoundEvent(this AnimationState state, string eventName, string parentFolder = null, bool once = true)
    {
        AnimationState.EventDelegate eventDelegate = null;
        eventDelegate = (evenAnimState, trackIndex, e) =>
        {
            if (e.Data.name.Equals(eventName))
            {
                if (string.IsNullOrEmpty(parentFolder))
                {
                    SoundManager.instance.PlaySoundByClipPath(eventName);
                }
                else
                {
                    // The folder and event name are joined with no separator, so parentFolder must
                    // end with one. For example, "Sounds/" and "step" give "Sounds/step".
                    SoundManager.instance.PlaySoundByClipPath(string.Format("{0}{1}", parentFolder, eventName));
                }

                if (once)
                {
                    state.Event -= eventDelegate;
                }
            }
        };
        state.Event += eventDelegate;
    }

    public static void PlaySoundByEventName(this AnimationState state, string eventAndSoundName, int callsCount = 1)
    {
        AnimationState.EventDelegate eventDelegate = null;
        int counter = 0;
        eventDelegate = (evenAnimState, trackIndex, e) =>
        {
            if (e.Data.name.Equals(eventAndSoundName))
            {
                // counter rises before the sound plays. With callsCount 0 or negative it never
                // matches, and the handler stays subscribed.
                counter++;
                SoundManager.instance.PlaySoundByClipName(eventAndSoundName);
                if (counter == callsCount)
                {
                    state.Event -= eventDelegate;
                }
            }
        };
        state.Event += eventDelegate;
    }

    private static void OnEventPlaySound(AnimationState evenAnimState, int trackIndex, Event e)
    {
        const string SEARCH_PATTERN = "_sound";
        // Only names with "_sound" after their first character qualify, because index 0 and -1
        // fail the check. The first occurrence is cut out, so "door_open_sound" plays "door_open"
        // and "jump_sound_big" plays "jump_big".
        int index = e.Data.name.IndexOf(SEARCH_PATTERN);
        if (index > 0)
        {
            Debug.Log(string.Format("SOUND EVENT ->( {0} {1} {2} )", e.Data.name.Remove(index, SEARCH_PATTERN.Length), evenAnimState.GetCurrent(trackIndex).animation.name, evenAnimState.GetCurrent(trackIndex).time * 30));
            SoundManager.instance.PlaySoundByClipName(e.Data.name.Remove(index, SEARCH_PATTERN.Length));
        }
    }

    public static void PlaySoundEvents(this AnimationState state)
    {
        // The static handler is added with no matching removal here, so calling this twice plays
        // each sound twice.
        state.Event += OnEventPlaySound;
    }

    public static void PlaySoundEventWithCondition(this AnimationState state, Func<Event, bool> condition)
    {
        AnimationState.EventDelegate eventDelegate = null;
        eventDelegate = (evenAnimState, trackIndex, e) =>
        {
            const string SEARCH_PATTERN = "_sound";
            int index = e.Data.name.IndexOf(SEARCH_PATTERN);
            // The && short-circuits, so condition only sees events that passed the "_sound" test.
            if (index > 0 && condition(e))
            {
                Debug.Log(string.Format("SOUND EVENT ->( {0} {1} {2} )", e.Data.name.Remove(index, SEARCH_PATTERN.Length), evenAnimState.GetCurrent(trackIndex).animation.name, evenAnimState.GetCurrent(trackIndex).time * 30));
                SoundManager.instance.PlaySoundByClipName(e.Data.name.Remove(index, SEARCH_PATTERN.Length));
            }
        };
        state.Event += eventDelegate;
    }

    public static void DebugEndedAnimations(this AnimationState animState)
    {
        AnimationState.StartEndDelegate endDelegate = null;
        endDelegate = (state, trackIndex) =>
        {
            // This handler and the two logging handlers below stay subscribed. Each call adds one
            // more log line per event.
            Debug.Log("Ended " + state.GetCurrent(trackIndex).animation.name);
        };
        animState.End += endDelegate;
    }

    public static void DebugCompletedAnimations(this AnimationState animState)
    {
        AnimationState.CompleteDelegate eventDelegate = null;
        eventDelegate = (state, trackIndex, loopCount) =>
        {
            Debug.Log("Completed " + state.GetCurrent(trackIndex).animation.name);
        };
        animState.Complete += eventDelegate;
    }

    public static void DebugAnimationEvents(this AnimationState animState)
    {
        AnimationState.EventDelegate eventDelegate = null;
        eventDelegate = (evenAnimState, trackIndex, e) =>
        {
            Debug.Log("Event " + e.Data.name + " " + evenAnimState.GetCurrent(trackIndex).animation.name);
        };
        animState.Event += eventDelegate;
    }
}
