/*
 * Exercises game services and developer tools through xUnit facts that drive a simulated engine.
 * Each engine-bound test first calls EngineHost.Reset, builds its objects, advances time with
 * Play.Frames or Play.Seconds, then asserts on components, captured log text or global state such
 * as Time.timeScale. Prefabs are registered with EngineHost.SetResource before the code under test
 * looks them up, and Play.Logged returns whatever was logged while its action ran.
 * ValueHelpersTests needs no engine and stays outside the shared collection.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit runs the classes in the Engine collection one after another, which matters because Social,
/// SteamManager, Time and the reset host are process-wide state.
/// </summary>
[Collection("Engine")]
public class AchievementsAndSteamTests
{
    [Fact]
    public void SignedInUnlockReportsFullProgress()
    {
        // Init signs the local user in, so the unlock that follows is reported instead of dropped;
        // 100.0 is the full-progress value the assertion expects.
        EngineHost.Reset();
        Native.PlayServices.Init();

        Native.PlayServices.UnlockAchievement(Native.PlayServices.CURIOUS_ACH_ID);

        Assert.True(Social.localUser.authenticated);
        Assert.Equal(100.0, Social.reportedProgress[Native.PlayServices.CURIOUS_ACH_ID]);
    }

    [Fact]
    public void UnlockBeforeSignInIsDropped()
    {
        // Without PlayServices.Init the user is never authenticated, so the unlock must leave
        // reportedProgress empty.
        EngineHost.Reset();

        Native.PlayServices.UnlockAchievement(Native.PlayServices.SURVIVOR_ACH_ID);

        Assert.Empty(Social.reportedProgress);
    }

    [Fact]
    public void SteamWithoutClientStaysUninitialisedAndSaysWhy()
    {
        EngineHost.Reset();
        // No client is running under the host, so Init is expected to fail; two frames give any
        // deferred start-up work time to run and log before the text is checked.
        string log = Play.Logged(() =>
        {
            SteamManager.Init();
            Play.Frames(2);
        });

        Assert.False(SteamManager.Initialized);
        Assert.Contains("SteamAPI_Init() failed", log);

        // A failed start may be tried again: the second Init is not refused as a double start.
        log = Play.Logged(SteamManager.Init);
        Assert.DoesNotContain("twice", log);
        Assert.False(SteamManager.Initialized);
        // Single confirms the retry reused the existing manager object rather than creating a
        // second one.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<SteamManager>());
    }

    [Fact]
    public void DestroyedSteamManagerIsNotInitialised()
    {
        EngineHost.Reset();
        SteamManager.Init();
        // Destroy takes effect at the end of the frame, which is why one frame is played before
        // Initialized is expected to read false.
        UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectOfType<SteamManager>().gameObject);
        Play.Frames(1);

        Assert.False(SteamManager.Initialized);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<SteamManager>());
    }
}

[Collection("Engine")]
public class DebugToolsTests
{
    /// <summary>
    /// Builds the DebugCanvas hierarchy in code, keeping the root inactive while components are
    /// added and wired, then registers it under DebugCanvas; Init is called twice so the caller can
    /// check that a repeat call adds no second controller.
    /// </summary>
    static DebugController MakeDebugCanvas()
    {
        var canvas = new GameObject("DebugCanvas");
        canvas.SetActive(false);
        var panel = new GameObject("Panel");
        panel.transform.SetParent(canvas.transform);
        var tween = panel.AddComponent<TweenPosition>();
        // The tween moves the panel between its rest position and (0, 100, 0) over 0.5 s; the test
        // waits 0.6 s so each toggle has finished.
        tween.toPos = new Vector3(0, 100, 0);
        tween.animationTime = 0.5f;
        var debug = panel.AddComponent<DebugController>();
        debug.soundToggle = Child<Toggle>(panel, "Sound");
        debug.timeScaleSlider = Child<Slider>(panel, "TimeScale");
        debug.timeScaleText = Child<Text>(panel, "TimeScaleText");
        debug.showHideBtn = Child<Button>(panel, "ShowHide");
        debug.loadScene = Child<Button>(panel, "LoadScene");
        debug.selectSceneDropDown = Child<Dropdown>(panel, "Scenes");
        debug.gameSceneDropDown = Child<Dropdown>(panel, "GameScenes");
        debug.changeGameSceneBtn = Child<Button>(panel, "ChangeGameScene");
        EngineHost.SetResource("DebugCanvas", canvas);
        canvas.SetActive(true);
        DebugController.Init();
        DebugController.Init();
        return UnityEngine.Object.FindObjectOfType<DebugController>();
    }

    /// <summary>
    /// Creates a named child holding one component of type T and returns that component for wiring
    /// into a DebugController field.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    [Fact]
    public void DebugPanelDrivesTimeScaleScenesAndSound()
    {
        EngineHost.Reset();
        bool sceneTwoLoaded = false;
        // Build indices 0 to 2 give the scene dropdown its three entries; only index 2 records
        // that it was loaded.
        EngineHost.RegisterScene(0, () => { });
        EngineHost.RegisterScene(1, () => { });
        EngineHost.RegisterScene(2, () => sceneTwoLoaded = true);
        // Objects tagged Scene fill the game-scene dropdown, and switching to SceneB is expected
        // to deactivate SceneA.
        var sceneA = new GameObject("SceneA") { tag = "Scene" };
        var sceneB = new GameObject("SceneB") { tag = "Scene" };
        sceneB.SetActive(false);

        DebugController debug = MakeDebugCanvas();
        Play.Frames(1);

        Assert.Single(UnityEngine.Object.FindObjectsOfType<DebugController>());
        Assert.Equal(3, debug.selectSceneDropDown.options.Count);
        Assert.True(debug.soundToggle.isOn);

        debug.showHideBtn.onClick.Invoke();
        Play.Seconds(0.6f);
        Assert.Equal(new Vector3(0, 100, 0), debug.transform.localPosition);
        debug.showHideBtn.onClick.Invoke();
        Play.Seconds(0.6f);
        Assert.Equal(Vector3.zero, debug.transform.localPosition);

        // Setting the slider value raises its change event, so Time.timeScale and the label update
        // at once without playing a frame.
        debug.timeScaleSlider.value = 0.5f;
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal("TimeScale: 0.5", debug.timeScaleText.text);

        debug.gameSceneDropDown.value = debug.gameSceneDropDown.options.FindIndex(o => o.text == "SceneB");
        debug.changeGameSceneBtn.onClick.Invoke();
        Assert.False(sceneA.activeSelf);
        Assert.True(sceneB.activeSelf);

        debug.soundToggle.isOn = false;
        Assert.True(SoundManager.instance.isSoundMuted);

        // The load is given two frames to complete, and the final check shows the debug panel is
        // still present afterwards.
        debug.selectSceneDropDown.value = 2;
        debug.loadScene.onClick.Invoke();
        Play.Frames(2);
        Assert.True(sceneTwoLoaded);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<DebugController>());
    }

    [Fact]
    public void CountersShowFramesPerSecondAndWholeMegabytes()
    {
        EngineHost.Reset();
        var go = new GameObject("Labels");
        var text = go.AddComponent<Text>();
        // At 1/30 s per frame and a 0.5 s update interval, 15 frames make exactly one interval, so
        // 15 frames / 0.5 s gives the expected 30.
        go.AddComponent<FPSCounter>().frequency = 0.5f;
        Play.Frames(15, 1f / 30f);
        Assert.Equal("30", text.text);

        var memory = new GameObject("Memory");
        var memoryText = memory.AddComponent<Text>();
        memory.AddComponent<DebugMemoryUsageLbl>();
        Play.Frames(1);
        // The pattern allows only digits after each label, so both figures must be shown as whole
        // numbers.
        Assert.Matches(@"^Alloc:\d+ Reserved:\d+$", memoryText.text);
    }

    [Fact]
    public void TimeScalerSetsTheTimeScaleOrReadsItBack()
    {
        EngineHost.Reset();
        var scaler = new GameObject("TimeScaler").AddComponent<TimeScaler>();
        // Without readTimeScale the component writes timeScaleVal into Time.timeScale each frame;
        // setting it reverses the direction, so the engine value is copied back into the field.
        scaler.timeScaleVal = 3f;
        Play.Frames(1);
        Assert.Equal(3f, Time.timeScale);

        scaler.readTimeScale = true;
        Time.timeScale = 0.5f;
        Play.Frames(1);
        Assert.Equal(0.5f, scaler.timeScaleVal);
        Assert.Equal(0.5f, Time.timeScale);
    }
}

[Collection("Engine")]
public class EffectsTests
{
    /// <summary>
    /// Builds a pooled effect whose particle lifetime ranges from 1 to 2 s; the private particles
    /// field is set by reflection, and precreatedCount 2 means two instances exist before any play
    /// request.
    /// </summary>
    static EffectsManager MakeManager(bool disableByLongestLifetime)
    {
        var prefab = new GameObject("Sparks");
        prefab.SetActive(false);
        var particles = prefab.AddComponent<ParticleSystem>();
        var main = particles.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(1f, 2f);
        var controller = prefab.AddComponent<ParticleController>();
        typeof(ParticleController).GetField("particles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(controller, particles);
        controller.disableByLongestLifetime = disableByLongestLifetime;
        EngineHost.SetResource("Effects/Sparks", prefab);
        prefab.SetActive(true);

        var managerObject = new GameObject("Effects");
        // Kept inactive until effectsInfo is assigned, so the manager's start-up code sees the
        // effect list.
        managerObject.SetActive(false);
        var manager = managerObject.AddComponent<EffectsManager>();
        manager.effectsInfo = new[] { new EffectInfo { effectPrefab = prefab, precreatedCount = 2 } };
        managerObject.SetActive(true);
        return manager;
    }

    [Fact]
    public void EffectPlaysAtPositionFromThePoolAndFreesAfterItsLongestLifetime()
    {
        EngineHost.Reset();
        EffectsManager manager = MakeManager(true);
        // Activating the manager made it the singleton instance, so the lookup finds it instead of
        // creating another.
        Assert.Same(manager, SafeInstanceMono_FindBeforeCreate<EffectsManager>.instance);
        Assert.Equal(new[] { "Sparks" }, manager.getAllEffectsNames);

        manager.PlayEffectAtPos("Sparks", new Vector3(1, 2, 0));
        manager.PlayEffectAtPos("Sparks", new Vector3(3, 4, 0));
        var playing = manager.GetComponentsInChildren<ParticleController>(true).Where(e => e.isActive).ToList();

        Assert.Equal(2, playing.Count);
        Assert.Equal(new Vector3(1, 2, 0), playing[0].transform.position);
        Assert.Equal(new Vector3(3, 4, 0), playing[1].transform.position);

        // With disableByLongestLifetime the effect lasts until the curve's 2 s maximum: still
        // active at 1.5 s, inactive by 2.1 s, with its particles cleared.
        Play.Seconds(1.5f);
        Assert.True(playing[0].isActive);
        Play.Seconds(0.6f);
        Assert.False(playing[0].isActive);
        Assert.Equal(0, playing[0].GetComponent<ParticleSystem>().particleCount);
    }

    [Fact]
    public void PauseResumeAndClearTouchOnlyRunningEffects()
    {
        EngineHost.Reset();
        EffectsManager manager = MakeManager(false);
        manager.PlayEffectAtPos("Sparks", Vector3.zero);
        var all = manager.GetComponentsInChildren<ParticleController>(true);
        ParticleController running = all.Single(e => e.isActive);
        ParticleController idle = all.Single(e => !e.isActive);

        // Only the active instance is paused and resumed; the idle pooled one must not start
        // playing as a side effect.
        manager.PauseEffects();
        Assert.False(running.GetComponent<ParticleSystem>().isPlaying);
        manager.ResumeEffects();
        Assert.True(running.GetComponent<ParticleSystem>().isPlaying);
        Assert.False(idle.GetComponent<ParticleSystem>().isPlaying);

        manager.ClearAllEffects();
        Assert.All(all, e => Assert.False(e.isActive));
    }

    [Fact]
    public void UnknownEffectOnlyWarns()
    {
        EngineHost.Reset();
        EffectsManager manager = MakeManager(false);

        // An unknown name only logs a warning and plays nothing, and GetEffect returns null for
        // it.
        string log = Play.Logged(() => manager.PlayEffectAtPos("Smoke", Vector3.zero));

        Assert.Contains("There is no effects with ID = Smoke", log);
        Assert.Null(manager.GetEffect("Smoke"));
        Assert.All(manager.GetComponentsInChildren<ParticleController>(true), e => Assert.False(e.isActive));
    }
}

public class ValueHelpersTests
{
    [Fact]
    public void IntRangeReachesItsMaximum()
    {
        var range = new IntRange { min = 2, max = 4 };
        // Both ends are inclusive: 300 draws from {2, 3, 4} should hit every value, so the sorted
        // distinct set must equal all three.
        var drawn = Enumerable.Range(0, 300).Select(_ => range.GetRandom).Distinct().OrderBy(v => v);
        Assert.Equal(new[] { 2, 3, 4 }, drawn);
    }

    [Fact]
    public void RangesLerpClampAndCentre()
    {
        var range = new FloatRange(2f, 4f);
        Assert.Equal(3f, range.Lerp(0.5f));
        // 9 lies above the max of 4, so the inverse lerp clamps to 1; a zero-width range from 1 to
        // 1 yields 0.
        Assert.Equal(1f, range.GetInverseLerpValue(9f));
        Assert.Equal(0f, new FloatRange(1f, 1f).GetInverseLerpValue(1f));
        // The centre is the per-axis midpoint, (0+2)/2, (0+4)/2 and (0+6)/2.
        Assert.Equal(new Vector3(1, 2, 3), new Vector3Range(Vector3.zero, new Vector3(2, 4, 6)).GetCenterPoint);
        Assert.Equal(5f, new RandomFloat(5f, 5f).getRandom);
    }

    [Fact]
    public void OrientedPointWorldToLocalUndoesLocalToWorld()
    {
        // Rotating local (1, 0, 0) by 90 degrees about z gives (0, 1, 0), and adding the origin
        // (1, 2, 0) gives world (1, 3, 0); four decimal places absorb float error in the rotation.
        var point = new OrientedPoint(new Vector3(1, 2, 0), Quaternion.Euler(0, 0, 90));
        Vector3 world = point.LocalToWorld(new Vector3(1, 0, 0));

        Assert.Equal(1f, world.x, 4);
        Assert.Equal(3f, world.y, 4);
        Vector3 back = point.WorldToLocal(world);
        Assert.Equal(1f, back.x, 4);
        Assert.Equal(0f, back.y, 4);
    }

    [Fact]
    public void CopyAllFieldsCopiesPublicInstanceFieldsBothWays()
    {
        // The copy carries name as well as Int, Float and String, and the round trip into an
        // EventData created as blank must come back named step.
        var source = new Spine.EventData("step") { Int = 3, Float = 0.5f, String = "s" };
        var copy = new SpineSerialized.EventData();
        Utility.CopyAllFields(source, copy);
        Assert.Equal(new object[] { "step", 3, 0.5f, "s" }, new object[] { copy.name, copy.Int, copy.Float, copy.String });

        var back = new Spine.EventData("blank");
        Utility.CopyAllFieldsBack(copy, back);
        Assert.Equal(new object[] { "step", 3, 0.5f, "s" }, new object[] { back.name, back.Int, back.Float, back.String });
    }
}
