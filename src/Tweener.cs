/*
 * Maps a BaseTimer's progress, mirrored when running backward, through fadeParams and reports the
 * result to onUpdate on every tick. As an IUpdatable it can be ticked by MonoWrapperForIUpdatable
 * and reports itself removable once its timer stops. At a cycle's end ONCE fires the complete
 * listeners once and clears them, LOOP restarts in the same direction, and PING_PONG reverses and
 * restarts. Pause(true) freezes it with the timer still active, while Stop pauses the timer so
 * isActive turns false.
 */
using UnityEngine;

using System;
using UnityEngine.UI;

[Serializable]
public class Tweener : IUpdatable
{
    public bool callOnCompleteOnCycleEnd;

    public enum EAnimationType
    {
        ONCE, LOOP, PING_PONG
    }

    public EAnimationType animationType;

    [SerializeField]
    protected FadeParamsBase fadeParams;

    protected bool forwardDirection;
    protected BaseTimer timer;

    public float cachedValue { get; protected set; }

    protected Action onTweenComplete;

    protected Action<float> onUpdate;

    bool paused;

    public Tweener()
    {
        timer = new BaseTimer();
        animationType = EAnimationType.ONCE;
    }

    public Tweener(BaseTimer timer, Action<float> onUpdateCallBack, EAnimationType animType = EAnimationType.ONCE)
    {
        this.timer = timer;
        // Starts the timer at once with its own duration; since fadeParams is still null here,
        // this overload also supplies a FadeParamsBase on a linear 0-to-1 curve.
        TweenValue(timer.getTime, true);
        onUpdate = onUpdateCallBack;
        animationType = animType;
    }

    public Tweener(float time, Action<float> onUpdateCallBack = null, EAnimationType animType = EAnimationType.ONCE) : 
        this(new BaseTimer(time, false, null), onUpdateCallBack, animType){
        
    }

    public Tweener(FadeParamsBase _fadeParams, float time, bool forward = true, EAnimationType animType = EAnimationType.ONCE)
    {
        forwardDirection = forward;
        fadeParams = _fadeParams;
        animationType = animType;
        // The timer is built idle, so nothing runs until a TweenValue call starts it.
        timer = new BaseTimer(time, false, null);
    }

    public bool isActive { get { return timer.isActive; } }

    public bool canBeRemovedFromUpdate
    {
        get
        {
            return !isActive;
        }
    }

    public void TweenValue(FadeParamsBase _fadeParams, float time, bool forward = true, EAnimationType animType = EAnimationType.ONCE)
    {
        forwardDirection = forward;
        fadeParams = _fadeParams;
        animationType = animType;
        timer.Start(time);
    }

    public void TweenValue(float time, bool forward = true)
    {
        if (fadeParams == null) { fadeParams = new FadeParamsBase(AnimationCurve.Linear(0, 0, 1, 1)); }
        forwardDirection = forward;
        timer.Start(time);
    }

    public void TweenValue(bool forward = true)
    {
        forwardDirection = forward;
        timer.Start();
    }

    public void TweenValue(Action<float> onUpdateCallBack)
    {
        forwardDirection = true;
        onUpdate = onUpdateCallBack;
        timer.Start();
    }

    public void AddOnCompleteListener(Action listener)
    {
        onTweenComplete += listener;
    }

    public void AddOnUpdateListener(Action<float> listener)
    {
        onUpdate += listener;
    }

    public void ClearOnUpdateListeners()
    {
        onUpdate = null;
    }

    private void TweenComplete()
    {
        if (onTweenComplete != null)
        {
            onTweenComplete.Invoke();
            // Listeners are cleared after firing, so each must be added again for the next tween.
            onTweenComplete = null;
        }
    }

    public void Pause(bool pause) {
        paused = pause;
    }

    public virtual void Stop()
    {
        timer.Pause();
    }

    public void Update()
    {
        Update(Time.deltaTime);
    }

    public void Update(float timeDelta)
    {
        if (timer.isActive)
        {
            // Returning before the tick means the timer neither advances nor expires, and isActive
            // stays true.
            if (paused)
                return;

            timer.Update(timeDelta);

            // Backward runs mirror progress: progress 0.25 evaluates the curve at 0.75.
            cachedValue = fadeParams.Evaluate(forwardDirection ? timer.progress : 1f - timer.progress);
            if (onUpdate != null)
            {
                onUpdate(cachedValue);
            }
            if (!timer.isActive)
            {
                if (animationType == EAnimationType.LOOP)
                {
                    // timer.Start() reuses the last duration; the cycle's final sample has already
                    // been reported above.
                    timer.Start();
                }
                else if (animationType == EAnimationType.PING_PONG)
                {
                    forwardDirection = !forwardDirection;
                    timer.Start();
                    // PING_PONG notifies listeners at a cycle end only when
                    // callOnCompleteOnCycleEnd is set, and keeps them; ONCE clears them in
                    // TweenComplete.
                    if (callOnCompleteOnCycleEnd && onTweenComplete != null)
                        onTweenComplete.Invoke();
                }
                else
                {
                    TweenComplete();
                }
            }
        }
    }
}
