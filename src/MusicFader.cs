/*
 * Drives one AudioSource's volume over time and is meant for pooled, per-frame updated use. A fade
 * call stores the source, params, level and direction, resets progress, applies the starting
 * volume at once and starts the timer. Each Update copies timer.progress into fadeProgress and
 * recomputes the volume. When the timer stops, Update fires the completion listeners and clears
 * them. canBeUsed and canBeRemovedFromUpdate both follow the timer, so an instance counts as free
 * and removable only once its fade has ended.
 */
using System;
using UnityEngine;

public class MusicFader : IPoolObject, IUpdatable {
    
    protected AudioSource current;
    
    public FadeParamsBase fadeParams;

    protected BaseTimer timer;
    protected float fadeProgress;
    protected float soundLevel;

    protected Action<AudioSource> onFadeComplete;
    protected bool forward = true;

    public MusicFader() {
        timer = new BaseTimer();
    }

    public MusicFader(AudioSource _current, AnimationCurve _fadeCurve, float overTime) {
        timer = new BaseTimer();
        forward = true;
        FadeAudioSource(_current, _fadeCurve, overTime);
    }

    public bool canBeUsed => !timer.isActive;

    public bool canBeRemovedFromUpdate => !timer.isActive;

    public static MusicFader CreateNew() {
        return new MusicFader();
    }

    public void OnCreation() { }

    public void FadeAudioSource(AudioSource _current, AnimationCurve _fadeCurve, float overTime, bool animateForward = true, float soundLevel = 1f) {
        // Reuses the stored params only when they are exactly FadeParamsBase. A subclass such as
        // FadeParamsWithLerp is replaced, so its range does not carry into this fade.
        if (fadeParams == null || fadeParams.GetType() != typeof(FadeParamsBase)) {
            fadeParams = new FadeParamsBase(_fadeCurve);
        } else {
            fadeParams.fadeCurve = _fadeCurve;
        }
        FadeAudioSource(_current, fadeParams, overTime, animateForward, soundLevel);
    }

    public void FadeAudioSource(AudioSource _current, FadeParamsBase _fadeParams, float overTime, bool animateForward = true, float soundLevel = 1f) {
        this.soundLevel = soundLevel;
        forward = animateForward;
        current = _current;
        fadeParams = _fadeParams;
        fadeProgress = 0f;
        // Applying the volume before the timer starts means the first frame already shows the
        // progress-0 value instead of the source's old volume.
        UpdateVolumeChange();
        timer.Start(overTime);
    }

    public void AddListenerOnComplete(Action<AudioSource> listener) {
        onFadeComplete += listener;
    }

    protected virtual void FadeComplete() {
        if (onFadeComplete != null) {
            onFadeComplete(current);
            // Listeners run once per fade. Clearing them keeps a reused pooled instance from
            // calling back its previous user.
            onFadeComplete = null;
        }
    }

    protected virtual void UpdateVolumeChange() {
        // With forward false the curve is read from 1 down to 0, so the same curve plays in
        // reverse. The result is scaled by soundLevel: a curve value of 0.8 at level 0.5 gives
        // volume 0.4.
        current.volume = fadeParams.Evaluate(forward ? fadeProgress : 1f - fadeProgress) * soundLevel;
    }

    public void Update() {
        if (timer.isActive) {
            timer.Update();
            fadeProgress = timer.progress;
            UpdateVolumeChange();
            // Checked after the final volume update, so the end value is applied before the
            // listeners run.
            if (!timer.isActive) {
                FadeComplete();
            }
        }
    }
}
