/*
 * Crossfades two sources. The new one follows the curve through the base fader, the previous one
 * reads the same curve at 1 - progress, and the previous one is paused when the mix ends.
 */
using UnityEngine;

public class MusicMixer : MusicFader {

    protected AudioSource previous;

    public MusicMixer() {
        timer = new BaseTimer();
    }

    public MusicMixer(AudioSource _previous, AudioSource _current, AnimationCurve _fadeInCurve, float overTime) {
        forward = true;
        timer = new BaseTimer();
        this.MixTracks(_previous, _current, _fadeInCurve, overTime);
    }

    public static new MusicMixer CreateNew() {
        return new MusicMixer();
    }

    public void MixTracks(AudioSource _previous, AudioSource _current, AnimationCurve _fadeInCurve, float overTime, float soundLevel = 1f) {
        previous = _previous;
        this.soundLevel = soundLevel;
        FadeAudioSource(_current, _fadeInCurve, overTime, true, soundLevel);
    }

    protected override void FadeComplete() {
        // The pause happens before the listeners run, so a listener already sees the old track
        // paused.
        previous.Pause();
        base.FadeComplete();
    }

    protected override void UpdateVolumeChange() {
        // At progress 0.25 the old track reads the curve at 0.75 and the new one at 0.25, since
        // MixTracks always fades forward.
        previous.volume = fadeParams.Evaluate(1f - fadeProgress) * soundLevel;
        base.UpdateVolumeChange();
    }
}
