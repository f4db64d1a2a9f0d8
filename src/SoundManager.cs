/*
 * Lazily created singleton that owns game audio. It loads clip paths and tuning assets from
 * Resources, caches loaded clips and hands out pooled SoundObject sources for one-shot and looped
 * sounds. It also tracks one looped source as background music. Fades and crossfades use pooled
 * MusicFader and MusicMixer instances registered with UpdatableHolder, and their completion
 * callbacks swap in the new background source. Pause state lives in a shared list, and mute is
 * stored in PlayerPrefs under "SOUND".
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Audio;

public class SoundManager {
    private const string SOUNDS_RESOURCE_PATH = "Sounds";
    private const string SOUND_PARAMS_FILE = "Sounds/SoundParams";
    private const string SOUND_PATHS_DATA_FILE = "Sounds/SoundFilesPathsData";

    /// <summary>
    /// Background music is set to this level, and fades multiply their curve value by it.
    /// FadeBackgroundMusicVolume divides by it to recover a 0–1 factor.
    /// </summary>
    public const float MUSIC_SOUND_LVL = 0.5f;

    /// <summary>
    /// Keyed by path relative to the Sounds folder. A path that fails to load is cached too, as
    /// null.
    /// </summary>
    private Dictionary<string, AudioClip> loadedClips;

    private List<SoundObject> paused;

    ObjectsPoolMono<SoundObject> audioSourcesPool;
    ObjectsPool<MusicMixer> musicMixersPool;
    ObjectsPool<MusicFader> musicFadersPool;

    /// <summary>
    /// Null means no background track. Only the Set and Mix methods and the fader and mixer
    /// callbacks assign it.
    /// </summary>
    private AudioSource backgroundMusic = null;
    public bool isSoundMuted => AudioListener.volume == 0f;
    public bool isAnyBackgroundMusicPlaying => backgroundMusic != null;

    private SoundFilesPathsData soundFilesPathsData;

    SoundParamsScriptableObj soundParameters;

    Dictionary<string, string> audioFileNameToPathMap;

    public SoundManager() {
        loadedClips = new Dictionary<string, AudioClip>();
        GameObject soundPrefab = new GameObject("AudioSource_Prefab");
        soundPrefab.AddComponent<SoundObject>();
        GameObject soundsRoot = new GameObject(SOUNDS_RESOURCE_PATH);
        // The template and its root survive scene loads, and the root transform is passed to the
        // pool as the parent.
        Object.DontDestroyOnLoad(soundsRoot);
        soundPrefab.transform.SetParent(soundsRoot.transform);
        audioSourcesPool = new ObjectsPoolMono<SoundObject>(soundPrefab, soundsRoot.transform, 3);
        musicMixersPool = new ObjectsPool<MusicMixer>(1, MusicMixer.CreateNew);
        musicFadersPool = new ObjectsPool<MusicFader>(1, MusicFader.CreateNew);
        soundParameters = Resources.Load<SoundParamsScriptableObj>(SOUND_PARAMS_FILE);
        soundFilesPathsData = Resources.Load<SoundFilesPathsData>(SOUND_PATHS_DATA_FILE);
        audioFileNameToPathMap = soundFilesPathsData.getFilesMap;
        // The stored 1 or 0 leaves the listener either fully on or muted. The default 1 means
        // sound is on for a first run.
        AudioListener.volume = PlayerPrefs.GetInt("SOUND", 1);
    }

    private static SoundManager _instance;
    public static SoundManager instance {
        get {
            // Built on first access. The constructor needs both Resources assets to exist, since
            // it reads filesPaths right away.
            if (_instance == null) {
                _instance = new SoundManager();
            }
            return _instance;
        }
    }

    public float GetVolumeForClip(string clipName) {
        // Linear scan where the first match wins. Names that are not listed play at 1.
        for (int i = 0, ic = soundFilesPathsData.soundsWithOverriddenVolume.Length; i < ic; ++i) {
            if (soundFilesPathsData.soundsWithOverriddenVolume[i].soundFileName == clipName) {
                return soundFilesPathsData.soundsWithOverriddenVolume[i].volume;
            }
        }
        return 1f;
    }

    public MusicMixer GetMusicMixer() {
        return musicMixersPool.GetObjectFromPool();
    }

    public MusicFader GetMusicFader() {
        return musicFadersPool.GetObjectFromPool();
    }

    private AudioClip GetClip(string clipPath) {
        AudioClip clip = null;
        // Resources.Load runs at most once per path, and later calls return the cached clip.
        if (loadedClips.TryGetValue(clipPath, out clip)) {
            return clip;
        } else {
            clip = Resources.Load<AudioClip>(Path.Combine(SOUNDS_RESOURCE_PATH, clipPath));
            loadedClips.Add(clipPath, clip);
            return clip;
        }
    }

    public float GetClipLengthInSeconds(string clipName) {
        // The name must be a key in the map, or the indexer throws KeyNotFoundException.
        return GetClip(audioFileNameToPathMap[clipName]).length;
    }

    public float GetClipLengthInSecondsByClipPath(string clipPath) {
        return GetClip(clipPath).length;
    }

    public void PlaySoundByClipPath(string clipPath) {
        var acquiredObject = audioSourcesPool.GetObjectFromPool();
        acquiredObject.PlayAudio(GetClip(clipPath));
    }

    public void PlaySoundByClipName(string clipName) {
        var acquiredObject = audioSourcesPool.GetObjectFromPool();
        AudioClip soundClip = GetClip(audioFileNameToPathMap[clipName]);
        // Only name-based one-shots apply the override volume; path-based plays use 1.
        float audioCoef = GetVolumeForClip(clipName);
        acquiredObject.PlayAudio(soundClip, false, audioCoef);
    }

    public void ApplyFadeToSound(AudioSource audioSource, AnimationCurve curve, float overTime, System.Action<AudioSource> onComplete = null, float soundLevel = 1f) {
        var fader = musicFadersPool.GetObjectFromPool();
        // Always plays forward at soundLevel. onComplete receives the faded source once the timer
        // finishes.
        fader.FadeAudioSource(audioSource, curve, overTime, true, soundLevel);
        if (onComplete != null) {
            fader.AddListenerOnComplete(onComplete);
        }
        // Registering with the holder is what advances the fade, since MusicFader only moves its
        // timer in Update.
        SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate(fader);
    }

    public AudioSource PlaySoundLoopedByClipPath(string clipPath, float volume = 1f) {
        var acquiredObject = audioSourcesPool.GetObjectFromPool();
        acquiredObject.PlayAudio(GetClip(clipPath), true, volume);
        // The source stays owned by its pooled SoundObject, which counts as busy while the source
        // plays.
        return acquiredObject.audioSource;
    }

    public AudioSource PlaySoundLoopedByClipName(string clipName) {
        var acquiredObject = audioSourcesPool.GetObjectFromPool();
        acquiredObject.PlayAudio(GetClip(audioFileNameToPathMap[clipName]), true);
        return acquiredObject.audioSource;
    }

    public void FadeOutAndStopAllLoopedSoundsExceptBackground(float time) {
        AudioSource audioSource;
        List<AudioSource> playingAudioSource = null;
        // Collects looping sources that are playing and are not the background track. The list is
        // created lazily, so nothing is allocated when none match.
        audioSourcesPool.ExecuteOnAll((soundObj) => {
            audioSource = soundObj.audioSource;
            if (audioSource.isPlaying && audioSource.loop && backgroundMusic != audioSource) {
                if (playingAudioSource == null) {
                    playingAudioSource = new List<AudioSource>(5);
                }
                playingAudioSource.Add(audioSource);
            }
        });
        if (playingAudioSource != null) {
            Debug.Log(playingAudioSource.Count);
            int count = playingAudioSource.Count;
            // Start volumes are captured once, so each step scales from the original level: 0.8
            // with a remaining factor of 0.75 gives 0.6.
            List<float> startVolumes = playingAudioSource.ConvertAll(source => source.volume);
            System.Action<float> play = (progress) => {
                // The incoming value is inverted into a remaining factor. When it is exactly 0,
                // each source is stopped instead of having its volume set.
                progress = 1f - progress;
                bool isZero = progress == 0f;
                Debug.Log(progress);
                for (int i = 0; i < count; ++i) {
                    if (isZero) {
                        playingAudioSource[i].Stop();
                        continue;
                    }
                    playingAudioSource[i].volume = startVolumes[i] * progress;
                }
            };
            if (time == 0f) {
                // With zero time, play(1f) inverts to 0 and stops every collected source at once.
                play(1f);
                return;
            }
            Tweener tweener = new Tweener(time, play, Tweener.EAnimationType.ONCE);
            // The tween runs from its own wrapper, not from UpdatableHolder.
            MonoWrapperForIUpdatable.Create(tweener, false, true);
        }
    }

    public void PauseAll() {
        // A second pause adds to the list, so sounds paused the first time still resume.
        if (paused == null) {
            paused = new List<SoundObject>();
        }
        audioSourcesPool.ExecuteOnAll((soundObj) => {
            if (soundObj.audioSource.isPlaying) {
                soundObj.TogglePauseState(true);
                paused.Add(soundObj);
            }
        });
    }

    public void PauseAllExceptBackground() {
        if (paused == null) {
            paused = new List<SoundObject>();
        }
        audioSourcesPool.ExecuteOnAll((soundObj) => {
            if (soundObj.audioSource.isPlaying && soundObj.audioSource != backgroundMusic) {
                soundObj.TogglePauseState(true);
                paused.Add(soundObj);
            }
        });
    }

    public void FreePausedSounds() {
        if (paused == null) {
            return;
        }
        for (int i = 0; i < paused.Count; ++i) {
            // The sources stay paused but lose their flag, so SoundObject.canBeUsed lets the pool
            // hand them out and the next PlayAudio reuses them.
            paused[i].ClearPausedFlagWithoutUnpausing();
        }
        paused.Clear();
    }

    public void ResumeAllPaused() {
        if (paused == null) {
            return;
        }
        for (int i = 0; i < paused.Count; ++i) {
            // Resumes only the sources this manager paused. Clearing the list makes a second
            // resume do nothing.
            paused[i].TogglePauseState(false);
        }
        paused.Clear();
    }

    public static void ToggleMusicAndSounds(bool enable) {
        PlayerPrefs.SetInt("SOUND", enable ? 1 : 0);
        // Static, so it can change the mute setting without creating the singleton.
        AudioListener.volume = enable ? 1f : 0f;
    }

    public bool IsCurrentlyPlayingBackgroundMusic(string clipName) {
        if (backgroundMusic != null && backgroundMusic.clip != null) {
            // Compares against AudioClip.name, the asset name, not a map key or path.
            return backgroundMusic.clip.name == clipName;
        }
        return false;
    }

    public void SetBackgroundMusicVolume(float volume) {
        if (backgroundMusic != null) {
            backgroundMusic.volume = volume;
        }
    }

    public void SetBackgroundMusicVolumeWithSoundLvl(float volume) {
        if (backgroundMusic != null) {
            backgroundMusic.volume = volume * MUSIC_SOUND_LVL;
        }
    }

    public void SetNewBackgroundMusicIfNone(string clipPath) {
        if (backgroundMusic == null) {
            SetNewBackgroundMusic(clipPath);
        }
    }

    public void SetNewBackgroundMusic(AudioSource source) {
        if (backgroundMusic != null) {
            // The old source is released only by clearing its clip. The new one is set to
            // MUSIC_SOUND_LVL whatever its volume was.
            backgroundMusic.clip = null;
        }
        backgroundMusic = source;
        backgroundMusic.volume = MUSIC_SOUND_LVL;
    }

    public void SetNewBackgroundMusic(string clipPath) {
        if (backgroundMusic != null) {
            backgroundMusic.clip = null;
        }
        backgroundMusic = PlaySoundLoopedByClipPath(clipPath);
        backgroundMusic.volume = MUSIC_SOUND_LVL;
    }

    public void SetNewBackgroundMusic(string clipPath, AnimationCurve fadeInCurve, float fadeInTime) {
        if (backgroundMusic != null) {
            backgroundMusic.clip = null;
        }
        // The fader sets the starting volume at once, curve value at 0 times MUSIC_SOUND_LVL, so
        // the track does not start at full level.
        backgroundMusic = PlaySoundLoopedByClipPath(clipPath);
        var fader = musicFadersPool.GetObjectFromPool();
        fader.FadeAudioSource(backgroundMusic, fadeInCurve, fadeInTime, true, MUSIC_SOUND_LVL);
        SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate(fader);
    }

    public void MixNewBackgroundMusic(string clipPath) {
        MixNewBackgroundMusic(clipPath, soundParameters.fadeInCurve, soundParameters.musicMixTime);
    }

    /// <summary>
    /// With no current track this is a plain fade-in. Otherwise backgroundMusic keeps pointing at
    /// the old source until the mixer finishes. Its listener then passes the new source to
    /// SetNewBackgroundMusic(AudioSource), which clears the old clip and sets the music level.
    /// </summary>
    public void MixNewBackgroundMusic(string clipPath, AnimationCurve fadeInCurve, float fadeInTime) {
        if (backgroundMusic == null) {
            SetNewBackgroundMusic(clipPath, fadeInCurve, fadeInTime);
            return;
        } else {
            var audioSource = PlaySoundLoopedByClipPath(clipPath);
            MusicMixer tracksMixer = musicMixersPool.GetObjectFromPool();
            tracksMixer.MixTracks(backgroundMusic, audioSource, fadeInCurve, fadeInTime, MUSIC_SOUND_LVL);
            tracksMixer.AddListenerOnComplete(SetNewBackgroundMusic);
            SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate(tracksMixer);
        }
    }

    public void MixNewBackgroundMusicFromCurVolLvl(string clipPath, bool checkIfClipPlaying = true) {
        if (checkIfClipPlaying && backgroundMusic != null) {
            AudioClip clip = GetClip(clipPath);
            // The clips are compared by reference through the GetClip cache. A clip already at
            // MUSIC_SOUND_LVL is left alone, and any other level is faded back.
            if (clip != backgroundMusic.clip) {
                MixNewBackgroundMusicFromCurVolLvl(clipPath, soundParameters.fadeInCurve, soundParameters.musicMixTime);
            } else {
                if (backgroundMusic.volume == MUSIC_SOUND_LVL) {
                    return;
                } else {
                    // Resolves to the two-argument overload, which fades with the plain curve. The
                    // volume therefore follows fadeInCurve from its start rather than from the
                    // current level.
                    FadeBackgroundMusicVolume(soundParameters.fadeInCurve, soundParameters.musicMixTime);
                }
            }
        } else {
            MixNewBackgroundMusicFromCurVolLvl(clipPath, soundParameters.fadeInCurve, soundParameters.musicMixTime);
        }
    }

    public void MixNewBackgroundMusicFromCurVolLvl(string clipPath, AnimationCurve fadeInCurve, float fadeInTime) {
        if (backgroundMusic == null) {
            SetNewBackgroundMusic(clipPath, fadeInCurve, fadeInTime);
            return;
        } else {
            // backgroundMusic still points at the old track here. The new source fades in on one
            // pooled fader and becomes the background track when it completes.
            var audioSource = PlaySoundLoopedByClipPath(clipPath);
            ApplyFadeToSound(audioSource, fadeInCurve, fadeInTime, SetNewBackgroundMusic, MUSIC_SOUND_LVL);
            // The old track fades on a second fader. Its factor starts at the current volume
            // divided by MUSIC_SOUND_LVL and is lerped toward 0 by the curve.
            FadeBackgroundMusicVolume(fadeInCurve, fadeInTime, 0f, true);
        }
    }

    public void FadeBackgroundMusicVolume(AnimationCurve byCurve, float byTime) {
        this.FadeBackgroundMusicVolume(new FadeParamsBase(byCurve), byTime, true);
    }

    public void FadeBackgroundMusicVolume(AnimationCurve byCurve, float byTime, float toVolume = 1f, bool forward = true) {
        // Needs a background track. A current volume of 0.25 gives a start factor of 0.5, because
        // the fader multiplies by MUSIC_SOUND_LVL again.
        this.FadeBackgroundMusicVolume(new FadeParamsWithLerp(byCurve, new FloatRange(backgroundMusic.volume / MUSIC_SOUND_LVL, toVolume)), byTime, forward);
    }

    public void FadeBackgroundMusicVolume(FadeParamsBase fadeParams, float byTime, bool forward = true) {
        var fader = musicFadersPool.GetObjectFromPool();
        fader.FadeAudioSource(backgroundMusic, fadeParams, byTime, forward, MUSIC_SOUND_LVL);
        SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate(fader);
    }

    public void SetAudioMixerGroupForBackgroundMusic(AudioMixerGroup audioMixerGroup) {
        backgroundMusic.outputAudioMixerGroup = audioMixerGroup;
    }

    public void ClearAudioMixerGroupForBackgroundMusic() {
        if (backgroundMusic == null) {
            return;
        }
        backgroundMusic.outputAudioMixerGroup = null;
    }

    //story bubbles
    public int getStoryBubblesNumber {
        get {
            return soundParameters.storyBubbles.Length;
        }
    }

    //INTERACTIVE BUBBLES
    public void PlayInteractiveBubblesSound_Single() {
        PlaySoundByClipPath(soundParameters.singleInteractiveBubble_Sound);
    }

    public void PlayInteractiveBubblesSound_Group() {
        PlaySoundByClipPath(soundParameters.groupOfInteractiveBubbles_Sound);
    }

    public void PlayInteractiveBubblesSound_Complex() {
        PlaySoundByClipPath(soundParameters.complexInteractiveBubble_Sound);
    }

    public void PlayComplexBubbleCorrectSolutionSound() {
        PlaySoundByClipPath(soundParameters.correctSolutionInBubbleSound);
    }

    int currentStoryBubbleIndex = 0;

    public void PlayStoryBubbleSound(int index) {
        // Out-of-range indexes are clamped, so 7 with three entries plays the last one.
        index = Mathf.Clamp(index, 0, soundParameters.storyBubbles.Length - 1);
        PlaySoundByClipPath(soundParameters.storyBubbles[index]);
    }

    public void PlayStoryBubbleSound() {
        // Plays the entries in order and wraps after the last: with three entries it plays 0, 1,
        // 2, 0.
        PlaySoundByClipPath(soundParameters.storyBubbles[currentStoryBubbleIndex]);
        currentStoryBubbleIndex++;
        if (currentStoryBubbleIndex == soundParameters.storyBubbles.Length) {
            currentStoryBubbleIndex = 0;
        }
    }
}
