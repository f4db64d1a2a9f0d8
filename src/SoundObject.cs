/*
 * Pooled wrapper that adds its own AudioSource on creation. It counts as free only while it is
 * neither playing nor flagged paused, because a paused AudioSource reports isPlaying false.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class SoundObject : MonoBehaviour, IPoolObject {

    private bool paused = false;

    public AudioSource audioSource {
        get;
        private set;
    }

    public void PlayAudio(AudioClip clip, bool loop = false, float volume = 1f) {
        // Resetting the flag lets a reused object that was paused start fresh.
        paused = false;
        audioSource.volume = volume;
        audioSource.loop = loop;
        audioSource.clip = clip;
        audioSource.Play();
    }

    public void OnCreation() {
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
    }

    public bool canBeUsed => !audioSource.isPlaying && !paused;

    public void TogglePauseState(bool paused) {
        this.paused = paused;
        if (paused) {
            audioSource.Pause();
        } else {
            audioSource.UnPause();
        }
    }

    /// <summary>
    /// Leaves the AudioSource paused while making the object reusable.
    /// </summary>
    public void ClearPausedFlagWithoutUnpausing() {
        paused = false;
    }
}
