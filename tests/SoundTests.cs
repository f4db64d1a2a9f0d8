/*
 * Exercises the SoundManager and the components that drive it by running them in the engine host
 * and reading back the AudioSources they leave: which clips play, how loud, and through which
 * mixer group. Each test resets the host, takes a fresh manager from Sound.Anew, then advances
 * time with Play.Seconds or Play.Frames so fades and crossfades can be sampled midway and after
 * they end. The Sound helpers find sources by clip name, so each clip is expected to sit on
 * exactly one source. Components are added to inactive GameObjects, their fields filled, and only
 * then activated, so their start-up code sees the finished setup. All classes share the xUnit
 * "Engine" collection, so their tests never run in parallel against the one engine state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static Play;

static class Sound
{
    /// <summary>The SoundManager of the next start, built anew from the shipped data assets (or what
    /// the test put under their paths): its static is cleared.</summary>
    public static SoundManager Anew()
    {
        Play.ResetGameStatics();
        return SoundManager.instance;
    }

    /// <summary>
    /// Resources.FindObjectsOfTypeAll also returns inactive objects; the Where keeps only those
    /// whose Unity bool test is true, dropping sources already destroyed.
    /// </summary>
    public static AudioSource[] Sources() => Resources.FindObjectsOfTypeAll<AudioSource>().Where(s => s).ToArray();

    /// <summary>
    /// Names are sorted so a test can compare against a fixed array whatever order the sources were
    /// created in.
    /// </summary>
    public static string[] Playing() => Sources().Where(s => s.isPlaying).Select(s => s.clip.name).OrderBy(n => n).ToArray();

    /// <summary>
    /// Single throws when no source, or more than one, holds the clip, so every lookup also asserts
    /// one source per clip.
    /// </summary>
    public static AudioSource Source(string clipName) => Sources().Single(s => s.clip != null && s.clip.name == clipName);
}

[Collection("Engine")]
public class MusicTests
{
    [Fact]
    public void NewMusicCrossfadesWithTheCurrentOneThroughTheMixer()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        sm.SetNewBackgroundMusic("Music/tree");
        // Clip names carry the full resources path, so the "Music/tree" request is found as
        // "Sounds/Music/tree".
        AudioSource tree = Sound.Source("Sounds/Music/tree");
        Assert.Equal(SoundManager.MUSIC_SOUND_LVL, tree.volume);

        sm.MixNewBackgroundMusic("Music/fish");       // shipped mix time 2 s, linear curve
        AudioSource fish = Sound.Source("Sounds/Music/fish");
        // One second into a linear two-second mix, each track is near half the music level; the
        // 0.2–0.3 range brackets that halfway point.
        Play.Seconds(1f);
        Assert.InRange(tree.volume, 0.2f, 0.3f);
        Assert.InRange(fish.volume, 0.2f, 0.3f);

        // 1 s plus 1.1 s passes the end of the two-second mix, after which the old track has
        // stopped and fish alone plays at the full level.
        Play.Seconds(1.1f);
        Assert.Equal(new[] { "Sounds/Music/fish" }, Sound.Playing());
        Assert.True(sm.IsCurrentlyPlayingBackgroundMusic("Sounds/Music/fish"));
        Assert.Equal(SoundManager.MUSIC_SOUND_LVL, fish.volume);
    }

    [Fact]
    public void MixFromTheCurrentLevelFadesTheOldTrackFromWhereItIs()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        sm.SetNewBackgroundMusic("Music/tree");
        AudioSource tree = Sound.Source("Sounds/Music/tree");
        sm.SetBackgroundMusicVolume(0.2f);

        sm.MixNewBackgroundMusicFromCurVolLvl("Music/fish");
        // After one frame the old track is still just under the 0.2 it was set to, so the mix
        // starts from the present level, not from the music level.
        Play.Frames(1);
        Assert.InRange(tree.volume, 0.19f, 0.2f);
        // Halfway through the two-second mix the 0.2 has fallen to about 0.1.
        Play.Seconds(1f);
        Assert.InRange(tree.volume, 0.09f, 0.11f);

        Play.Seconds(1.1f);
        Assert.Equal(new[] { "Sounds/Music/fish" }, Sound.Playing());
        Assert.Equal(SoundManager.MUSIC_SOUND_LVL, Sound.Source("Sounds/Music/fish").volume);
    }

    [Fact]
    public void MixingTheClipAlreadyPlayingStartsNoSecondSource()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        sm.SetNewBackgroundMusic("Music/tree");
        // Mixing in the clip that already plays leaves it on its one source.
        sm.MixNewBackgroundMusicFromCurVolLvl("Music/tree");
        Assert.Single(Sound.Playing());

        // Faded down, the same clip is faded back up to the music level on the same source.
        sm.FadeBackgroundMusicVolume(AnimationCurve.Linear(0f, 1f, 1f, 0f), 0.5f);
        Play.Seconds(0.6f);
        Assert.Equal(0f, Sound.Source("Sounds/Music/tree").volume);
        sm.MixNewBackgroundMusicFromCurVolLvl("Music/tree");
        Play.Seconds(2.1f);
        Assert.Single(Sound.Playing());
        Assert.Equal(SoundManager.MUSIC_SOUND_LVL, Sound.Source("Sounds/Music/tree").volume);
    }

    [Fact]
    public void FadesScaleByTheMusicLevel()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        // The curve rises from 0 to 1 over one second, so the source starts silent and reaches the
        // music level when it ends.
        sm.SetNewBackgroundMusic("Music/tree", AnimationCurve.Linear(0f, 0f, 1f, 1f), 1f);
        AudioSource tree = Sound.Source("Sounds/Music/tree");
        Assert.Equal(0f, tree.volume);
        Play.Seconds(1.05f);
        Assert.Equal(SoundManager.MUSIC_SOUND_LVL, tree.volume);

        // A fade toward half volume from the present loudness.
        sm.FadeBackgroundMusicVolume(AnimationCurve.Linear(0f, 0f, 1f, 1f), 1f, 0.5f);
        Play.Seconds(1.05f);
        // A half-volume target ending at 0.25 agrees with a music level of 0.5; the same level
        // turns the 0.6 below into 0.3.
        Assert.Equal(0.25f, tree.volume, 3);

        // The volume is taken as a fraction of the music level, and the track keeps playing.
        sm.SetBackgroundMusicVolumeWithSoundLvl(0.6f);
        Assert.Equal(0.3f, tree.volume, 3);
        Assert.True(tree.isPlaying);
    }

    [Fact]
    public void NewMusicStopsTheOldSoOnlyOnePlays()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        sm.SetNewBackgroundMusic("Music/tree");
        // Starting fish with a fade stops tree at once instead of crossfading.
        sm.SetNewBackgroundMusic("Music/fish", AnimationCurve.Linear(0f, 0f, 1f, 1f), 1f);
        Assert.Equal(new[] { "Sounds/Music/fish" }, Sound.Playing());
        // With fish already playing, the IfNone call starts nothing.
        sm.SetNewBackgroundMusicIfNone("Music/tree");
        Assert.Equal(new[] { "Sounds/Music/fish" }, Sound.Playing());
    }

    [Fact]
    public void MusicGoesThroughTheMixerGroupUntilCleared()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        sm.ClearAudioMixerGroupForBackgroundMusic();   // no music yet: nothing happens
        sm.SetNewBackgroundMusic("Music/fish");
        // A new group on a new mixer, compared by reference below.
        var group = new AudioMixerGroup { audioMixer = new AudioMixer() };
        sm.SetAudioMixerGroupForBackgroundMusic(group);
        Assert.Same(group, Sound.Source("Sounds/Music/fish").outputAudioMixerGroup);
        // Clearing sets the source's output group back to null, so it no longer goes through the
        // mixer.
        sm.ClearAudioMixerGroupForBackgroundMusic();
        Assert.Null(Sound.Source("Sounds/Music/fish").outputAudioMixerGroup);
    }
}

[Collection("Engine")]
public class SoundEffectTests
{
    [Fact]
    public void EffectsPlayByNameAndByPath()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        // A name is looked up in the path table and gives "rocket", while a path is used as given;
        // both end up under Sounds/.
        sm.PlaySoundByClipName("rocket");
        sm.PlaySoundByClipPath("Effects/click");
        Assert.Equal(new[] { "Sounds/Effects/click", "Sounds/rocket" }, Sound.Playing());
        // The length is read from the clip loaded by path, one second for these clips.
        Assert.Equal(1f, sm.GetClipLengthInSecondsByClipPath("Effects/click"));
    }

    [Fact]
    public void ANameTakesItsOverriddenVolumeAndAnUnknownNameThrows()
    {
        EngineHost.Reset();
        // The test's own path table is placed under the resources path before the manager is made,
        // so Anew reads it instead of the shipped data.
        var data = ScriptableObject.CreateInstance<SoundFilesPathsData>();
        data.filesPaths = new[] { new SoundFilesPathsData.FilePath("crash", "Effects/crash"), new SoundFilesPathsData.FilePath("rik", "Effects/rik") };
        // "crash" is listed twice with different volumes; the test expects the first entry, 0.3,
        // to be the one used.
        data.soundsWithOverriddenVolume = new[] {
            new SoundFilesPathsData.OverriddenVolume { soundFileName = "crash", volume = 0.3f },
            new SoundFilesPathsData.OverriddenVolume { soundFileName = "crash", volume = 0.8f } };
        EngineHost.SetResource("Sounds/SoundFilesPathsData", data);
        var sm = Sound.Anew();

        sm.PlaySoundByClipName("crash");
        sm.PlaySoundByClipName("rik");
        Assert.Equal(0.3f, Sound.Source("Sounds/Effects/crash").volume);
        // A name without an override plays at full volume.
        Assert.Equal(1f, Sound.Source("Sounds/Effects/rik").volume);
        // A name missing from the table throws KeyNotFoundException instead of playing nothing.
        Assert.Throws<KeyNotFoundException>(() => sm.PlaySoundByClipName("nobody"));
    }

    [Fact]
    public void FinishedSourcesAreReusedAndPlayingOnesAreNot()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        for (int i = 0; i < 4; i++)
            sm.PlaySoundByClipPath("Effects/click" + i);
        Assert.Equal(4, Sound.Playing().Length);
        // Source count after the first round; the second round must not raise it.
        int sources = Sound.Sources().Length;

        Play.Seconds(1.1f);                            // the blank clips last one second
        Assert.Empty(Sound.Playing());
        for (int i = 0; i < 4; i++)
            sm.PlaySoundByClipPath("Effects/click" + i);
        // Sources whose clips have finished are taken again, so four new sounds need no new
        // sources.
        Assert.Equal(sources, Sound.Sources().Length);
    }

    [Fact]
    public void LoopedSoundsKeepPlayingAndKeepTheirSource()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        AudioSource rocket = sm.PlaySoundLoopedByClipName("rocket");
        AudioSource wind = sm.PlaySoundLoopedByClipPath("Effects/wind", 0.4f);
        // Three seconds outlast the one-second clips, so the sources still playing shows they
        // loop.
        Play.Seconds(3f);
        Assert.True(rocket.isPlaying && wind.isPlaying);
        // The volume passed to a looped path play stays on its source.
        Assert.Equal(0.4f, wind.volume);
        sm.PlaySoundByClipPath("Effects/click");
        // The click takes some other source and leaves both loops playing: three in all.
        Assert.Equal(3, Sound.Playing().Length);
    }

    [Fact]
    public void LoopedSoundsFadeOutEvenlyAndStopButTheMusicPlaysOn()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        sm.SetNewBackgroundMusic("Music/tree");
        AudioSource wind = sm.PlaySoundLoopedByClipPath("Effects/wind");
        AudioSource rain = sm.PlaySoundLoopedByClipPath("Effects/rain", 0.5f);
        sm.PlaySoundByClipPath("Effects/click");

        // Over one second each looped source fades from its own starting volume.
        sm.FadeOutAndStopAllLoopedSoundsExceptBackground(1f);
        Play.Seconds(0.5f);
        // Halfway: wind goes from 1 to about 0.5 and rain from 0.5 to about 0.25, each keeping its
        // share of its starting volume.
        Assert.InRange(wind.volume, 0.45f, 0.55f);
        Assert.InRange(rain.volume, 0.22f, 0.28f);
        Play.Seconds(0.6f);
        // After the fade the loops are stopped, the one-shot click has ended, and the music is
        // untouched at its level.
        Assert.Equal(new[] { "Sounds/Music/tree" }, Sound.Playing());
        Assert.Equal(SoundManager.MUSIC_SOUND_LVL, Sound.Source("Sounds/Music/tree").volume);

        sm.PlaySoundLoopedByClipPath("Effects/wind");
        // A fade time of zero stops the loop with no time passed.
        sm.FadeOutAndStopAllLoopedSoundsExceptBackground(0f);
        Assert.Equal(new[] { "Sounds/Music/tree" }, Sound.Playing());
    }
}

[Collection("Engine")]
public class MuteAndPauseTests
{
    [Fact]
    public void MuteIsSavedAndReadBackByTheNextSoundManager()
    {
        EngineHost.Reset();
        Sound.Anew();
        // PlayerPrefs are read from and written to a temporary file that starts as an empty JSON
        // object.
        string file = System.IO.Path.GetTempFileName();
        System.IO.File.WriteAllText(file, "{}");
        EngineHost.SetPlayerPrefsFile(file);
        // Muting sets the listener volume to 0 and saves SOUND as 0.
        SoundManager.ToggleMusicAndSounds(false);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("SOUND"));

        EngineHost.Reset();                            // the next start reads the saved flag
        EngineHost.SetPlayerPrefsFile(file);
        // The new manager reads the saved flag from the same file and starts muted.
        Assert.True(Sound.Anew().isSoundMuted);

        SoundManager.ToggleMusicAndSounds(true);
        Assert.Equal(1f, AudioListener.volume);
        System.IO.File.Delete(file);
    }

    static PauseResumeGame PauseObject()
    {
        new GameObject("Chapters").AddComponent<ChaptersManager>().Init();
        return new GameObject("Pause").AddComponent<PauseResumeGame>();
    }

    [Fact]
    public void PausingTheGamePausesEffectsButNotTheMusic()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        PauseResumeGame game = PauseObject();
        sm.SetNewBackgroundMusic("Music/tree");
        sm.PlaySoundLoopedByClipName("rocket");

        // Pausing stops the looped effect but leaves the background music playing.
        game.OnPauseGame();
        Assert.Equal(new[] { "Sounds/Music/tree" }, Sound.Playing());
        game.OnResumeGame();
        // Resume restarts what was paused, so both clips play again.
        Assert.Equal(new[] { "Sounds/Music/tree", "Sounds/rocket" }, Sound.Playing());
    }

    [Fact]
    public void PausingTwiceStillResumesWhatTheFirstPausePaused()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        PauseResumeGame game = PauseObject();
        sm.PlaySoundLoopedByClipName("rocket");
        game.OnPauseGame();
        sm.PlaySoundLoopedByClipPath("Menu/loop");      // a sound started while the menu is up
        game.OnPauseGame();                            // the pause menu opened again: already paused
        // The second pause leaves the menu loop running, so it does not pause sounds started while
        // already paused.
        Assert.Equal(new[] { "Sounds/Menu/loop" }, Sound.Playing());

        game.OnResumeGame();
        // Rocket, paused by the first call, still comes back: the second pause did not replace the
        // set of paused sources.
        Assert.Equal(new[] { "Sounds/Menu/loop", "Sounds/rocket" }, Sound.Playing());
    }

    [Fact]
    public void PausedSourcesAreKeptFromNewSoundsUntilFreed()
    {
        EngineHost.Reset();
        var sm = Sound.Anew();
        // Three looped sources, all paused below, so any reuse shows up as one of them.
        AudioSource[] looped = Enumerable.Range(0, 3).Select(i => sm.PlaySoundLoopedByClipPath("Effects/loop" + i)).ToArray();
        sm.PauseAllExceptBackground();
        sm.PlaySoundByClipPath("Effects/click");
        // Paused sources count as busy, so the click gets a source outside them.
        Assert.DoesNotContain(Sound.Source("Sounds/Effects/click"), looped);

        // A chapter load frees them without unpausing; the next sounds may take them.
        sm.FreePausedSounds();
        // Freed sources are no longer resumed, so only the click plays.
        sm.ResumeAllPaused();
        Assert.Equal(new[] { "Sounds/Effects/click" }, Sound.Playing());
        sm.PlaySoundByClipPath("Effects/bell");
        // The bell takes one of the freed sources.
        Assert.Contains(Sound.Source("Sounds/Effects/bell"), looped);
    }
}

[Collection("Engine")]
public class SoundComponentTests
{
    static SkeletonAnimation Skeleton(string name, Spine.SkeletonData data = null)
    {
        return Play.Skeleton(new GameObject(name), data);
    }

    static BubblesSoundController Bubbles(out SkeletonAnimation[] small, out SkeletonAnimation story)
    {
        var go = new GameObject("Bubbles");
        // Kept inactive while the arrays are filled, so the controller's Awake and OnEnable run
        // only on activation, with its bubbles in place.
        go.SetActive(false);
        var controller = go.AddComponent<BubblesSoundController>();
        controller.smallInteractiveBubbles = small = new[] { Skeleton("b1"), Skeleton("b2") };
        story = Skeleton("story");
        controller.storyBubbles = new[] { story };
        go.SetActive(true);
        return controller;
    }

    [Fact]
    public void BubblesShownInOneFrameMakeOneGroupSound()
    {
        EngineHost.Reset();
        Sound.Anew();
        Bubbles(out SkeletonAnimation[] small, out SkeletonAnimation story);
        // Both small bubbles get an animation in the same frame; the test expects one group sound,
        // not two singles.
        small[0].state.SetAnimation(0, "fade_in", false);
        small[1].state.SetAnimation(0, "fide_in", false);
        Play.Frames(1);
        Assert.Equal(new[] { "Sounds/Bubbles/group_of_bubbles" }, Sound.Playing());
    }

    [Fact]
    public void OneBubbleGivesTheSingleSoundAndStoryBubblesCycle()
    {
        EngineHost.Reset();
        Sound.Anew();
        Bubbles(out SkeletonAnimation[] small, out SkeletonAnimation story);
        small[0].state.SetAnimation(0, "fade_in", false);
        small[1].state.SetAnimation(0, "fade_out", false);   // not a fade-in: not counted
        // One counted bubble in a frame plays the single bubble sound.
        Play.Frames(1);
        Assert.Equal(new[] { "Sounds/Bubbles/single_bubble" }, Sound.Playing());
        Play.Frames(1);
        Assert.Single(Sound.Playing());                  // counted once, not again next frame

        var played = new List<string>();
        // Each pass starts a story fade-in and records the clip of the newest story source, the
        // one with the smallest play time, since earlier ones may still be playing.
        for (int i = 0; i < 3; i++)
        {
            story.state.SetAnimation(0, "fade_in", false);
            Play.Frames(1);
            played.Add(Sound.Sources().Where(s => s.isPlaying && s.clip.name.Contains("story")).OrderBy(s => s.time).First().clip.name);
        }
        // The story clips alternate 1, 2, 1.
        Assert.Equal(new[] { "Sounds/Bubbles/story_bubble_1", "Sounds/Bubbles/story_bubble_2", "Sounds/Bubbles/story_bubble_1" }, played);
    }

    [Fact]
    public void SkeletonEventsNamedSoundPlayTheirClip()
    {
        EngineHost.Reset();
        Sound.Anew();
        // The event names cover "_sound" in the middle, at the start, absent, and followed by more
        // text; by 0.6 s all four have fired.
        var data = Play.Data(1f, "walk rik_sound@0.2 _sound@0.3 step@0.4 upalo_sound_x@0.5");
        SkeletonAnimation skeleton = Skeleton("hero", data);
        var go = new GameObject("Register");
        // Inactive while the skeletons array is set, so the registering component finds it when it
        // starts.
        go.SetActive(false);
        go.AddComponent<RegisterSoundEventsForSkeletons>().skeletons = new[] { skeleton };
        go.SetActive(true);

        skeleton.state.SetAnimation(0, "walk", false);
        Play.Seconds(0.6f);
        // "_sound" at the start and a name without it play nothing; the pattern is cut out.
        Assert.Throws<KeyNotFoundException>(() => SoundManager.instance.PlaySoundByClipName("upalo_x"));
        Assert.Equal(new[] { "Sounds/rik" }, Sound.Playing());
    }

    static PlaySoundAccordingToDistance DistanceSound(SkeletonAnimation source, SkeletonAnimation target, float min, float max)
    {
        var go = new GameObject("Distance");
        var sound = go.AddComponent<PlaySoundAccordingToDistance>();
        // minVolumeDistance is set above maxVolumeDistance; the sound is off at a distance of 6,
        // partly heard at 2.5, and loudest at 0.5.
        sound.minVolumeDistance = min;
        sound.maxVolumeDistance = max;
        sound.clipPath = "Effects/star";
        sound.soundSourceBone = new SpineBonePositionHolder();
        sound.targetBone = new SpineBonePositionHolder();
        // FromJsonOverwrite fills boneName on both holders.
        JsonUtility.FromJsonOverwrite("{\"boneName\":\"root\"}", sound.soundSourceBone);
        JsonUtility.FromJsonOverwrite("{\"boneName\":\"root\"}", sound.targetBone);
        // The source holder's skeleton field is private, so it is set by reflection; the target
        // skeleton goes in through Init.
        typeof(SpineBonePositionHolder).GetField("skeleton", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sound.soundSourceBone, source);
        sound.Init(target);
        return sound;
    }

    [Fact]
    public void AStarSoundStartsInRangeAndFollowsTheDistance()
    {
        EngineHost.Reset();
        Sound.Anew();
        SkeletonAnimation star = Skeleton("star"), rocket = Skeleton("rocket");
        PlaySoundAccordingToDistance sound = DistanceSound(star, rocket, 4f, 1f);
        Spine.Bone bone = rocket.skeleton.FindBone("root");
        // Moving the rocket's root along x changes its distance from the star; at 6 the sound does
        // not start.
        bone.x = 6f;
        Play.Frames(2);
        Assert.Empty(Sound.Playing());

        bone.x = 2.5f;
        Play.Frames(2);
        // 2.5 lies halfway from 4 to 1 and gives 0.25, half of the 0.5 heard at 0.5.
        Assert.Equal(0.25f, Sound.Source("Sounds/Effects/star").volume, 3);
        bone.x = 0.5f;
        Play.Frames(2);
        Assert.Equal(0.5f, Sound.Source("Sounds/Effects/star").volume, 3);

        // Deactivating stops the sound and gives up its source: no source keeps the star clip.
        sound.gameObject.SetActive(false);
        Assert.Empty(Sound.Playing());
        Assert.DoesNotContain(Sound.Sources(), s => s.clip != null && s.clip.name == "Sounds/Effects/star");
    }

    static MoonAndSunAudio MoonAndSun()
    {
        var audio = new GameObject("MoonAndSun").AddComponent<MoonAndSunAudio>();
        // The center and edge volumes are the two ends of every fade below.
        audio.volumeAtCenter = 0.6f;
        audio.volumeAtEdge = 1f;
        audio.fadeOutTime = 0.5f;
        audio.sceneStartFadeInTime = 0.5f;
        audio.fadeInCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        audio.moonAudioClip = "Ambient/moon";
        audio.sunAudioClip = "Ambient/sun";
        audio.Init();
        return audio;
    }

    [Fact]
    public void MoonAndSunFadeAsTheHeroMovesAlongTheTree()
    {
        EngineHost.Reset();
        Sound.Anew();
        MoonAndSunAudio audio = MoonAndSun();
        AudioSource moon = Sound.Source("Sounds/Ambient/moon"), sun = Sound.Source("Sounds/Ambient/sun");
        // At start the moon plays at the center volume.
        Assert.Equal(0.6f, moon.volume);

        audio.MovingToSun(1f);
        Play.Seconds(0.5f);
        // Halfway through a one-second move, sun goes from 0.6 to about 0.8 and moon from 0.6 to
        // about 0.3, each in a straight line toward 1 and toward 0.
        Assert.InRange(sun.volume, 0.75f, 0.85f);
        Assert.InRange(moon.volume, 0.25f, 0.35f);
        Play.Seconds(0.6f);
        Assert.Equal(1f, sun.volume);
        Assert.Equal(0f, moon.volume);

        // Moving back from the edge to the center returns both to 0.6.
        audio.MoveFromTreeEdgeToCenter(1f);
        Play.Seconds(1.1f);
        Assert.Equal(0.6f, sun.volume, 3);
        Assert.Equal(0.6f, moon.volume, 3);
    }

    [Fact]
    public void MoonAndSunToggleAndStopForGood()
    {
        EngineHost.Reset();
        Sound.Anew();
        MoonAndSunAudio audio = MoonAndSun();
        AudioSource moon = Sound.Source("Sounds/Ambient/moon"), sun = Sound.Source("Sounds/Ambient/sun");
        // Toggling off fades to 0 within the 0.5 s fadeOutTime; toggling on brings back the center
        // volume.
        audio.ToogleMoonAndSunAudio(false);
        Play.Seconds(0.6f);
        Assert.Equal(0f, moon.volume);
        audio.ToogleMoonAndSunAudio(true);
        Play.Seconds(0.6f);
        Assert.Equal(0.6f, sun.volume, 3);

        audio.FadeOutAndStopSun();
        Play.Seconds(0.6f);
        Assert.False(sun.isPlaying);
        // A stopped sun also loses its clip.
        Assert.Null(sun.clip);
        audio.MovingToMoon(0.5f);                        // the stopped sun is left alone
        Play.Seconds(0.6f);
        Assert.Equal(new[] { "Sounds/Ambient/moon" }, Sound.Playing());
        // The moon rises to the edge volume while the stopped sun stays silent.
        Assert.Equal(1f, moon.volume);
    }
}

[Collection("Engine")]
public class FishMusicFilterTests
{

    static BackgroundController Background(string name, Camera camera)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var background = go.AddComponent<BackgroundController>();
        background.myCamera = camera;
        // Set fills each private tree layer field with the background's own transform.
        foreach (string layer in new[] { "treesLayerOne", "treesLayerTwo", "treesLayerThree" }) Set(background, layer, go.transform);
        return background;
    }

    // What chapter 5 stands on: camera rig, backgrounds, blackout; then the game controller with
    // its scene objects and the fish's mixer group.
    static GameController5_9 Chapter5()
    {
        Sound.Anew();
        Camera camera = Play.MainCamera();
        // The camera stays inactive while the private fields of its components are set, so they
        // start with them.
        camera.gameObject.SetActive(false);
        var scaler = camera.gameObject.AddComponent<CameraScaler>();
        Set(scaler, "cameraComponent", camera);
        var rig = camera.gameObject.AddComponent<CameraAnimation>();
        Set(rig, "cameraComponent", camera);
        Set(rig, "cameraScaler", scaler);
        camera.gameObject.SetActive(true);
        var backgrounds = new GameObject("Backgrounds").AddComponent<BackgroundInstances>();
        Set(backgrounds, "mainBackgroud", Background("Main", camera));
        Set(backgrounds, "rotatableBackground", Background("Rotatable", camera));
        backgrounds.Init();
        var blackOut = new GameObject("BlackOut");
        blackOut.AddComponent<MeshRenderer>();
        var fade = blackOut.AddComponent<ColorAnimation>();
        // The 0.5 s blackout sets when the screen turns black in the test below.
        fade.animationTime = 0.5f;
        SceneBlackOutInstanceHolder.SetBlackOutEffect(fade);

        var go = new GameObject("GameController5_9");
        // Inactive until its fields are set, so the controller starts with all of them.
        go.SetActive(false);
        var game = go.AddComponent<GameController5_9>();
        game.backgroundClipOnTree = "Music/tree";
        game.fadeInMusicClipCurve = AnimationCurve.Linear(0, 0, 1, 1);
        game.mixAudioClipsTime = 1f;
        game.audioMixerGroupForMusicInFish = new AudioMixerGroup { audioMixer = new AudioMixer() };
        game.audioMixerParameter = "cutoff";
        game.mixerGroupFadeTime = 1f;
        // The cutoff runs from 22000 outside the fish to 1000 inside it.
        game.cutoffFrequencyRange = new FloatRange(22000, 1000);
        game.scene5GameObject = new GameObject("Scene5").AddComponent<SceneObjectBase>();
        game.scene6GameObject = new GameObject("Scene6").AddComponent<SceneObjectBase>();
        go.SetActive(true);
        return game;
    }

    static float Cutoff(GameController5_9 game)
    {
        // Reads the exposed mixer parameter that the controller sweeps.
        game.audioMixerGroupForMusicInFish.audioMixer.GetFloat("cutoff", out float value);
        return value;
    }

    [Fact]
    public void InsideTheFishTheMusicSweepsThroughTheFilterAndBackOut()
    {
        EngineHost.Reset();
        GameController5_9 game = Chapter5();
        // By 1.1 s the start's music fade-in has ended.
        Play.Seconds(1.1f);
        AudioSource music = Sound.Source("Sounds/Music/tree");
        Assert.Equal(SoundManager.MUSIC_SOUND_LVL, music.volume);

        game.Scene5Complete();
        Play.Seconds(0.55f);                             // black: into the fish
        // Once the screen is black the music goes through the fish group.
        Assert.Same(game.audioMixerGroupForMusicInFish, music.outputAudioMixerGroup);
        Play.Seconds(0.5f);
        // Half a second into the one-second sweep from 22000 to 1000 the cutoff is near the
        // straight-line midpoint of 11500.
        Assert.InRange(Cutoff(game), 8000f, 14000f);
        Play.Seconds(0.6f);
        Assert.Equal(1000f, Cutoff(game));

        game.GotoScene5From6();
        Play.Seconds(1.05f);
        // The way back runs the same sweep upward, again sampled near its middle.
        Assert.InRange(Cutoff(game), 8000f, 15000f);
        Assert.NotNull(music.outputAudioMixerGroup);     // cleared only once the sweep is back
        Play.Seconds(0.6f);
        Assert.Equal(22000f, Cutoff(game));
        // With the cutoff back at 22000 the group is cleared, and tree keeps playing.
        Assert.Null(music.outputAudioMixerGroup);
        Assert.Equal(new[] { "Sounds/Music/tree" }, Sound.Playing());
    }
}
