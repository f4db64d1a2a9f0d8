/*
 * Drives the game's chapter 3 to 5 scene controllers through whole play-throughs inside a stepped
 * engine host and checks where each one ends up. World resets the shared statics and sets up what
 * every scene expects: sound data, camera, backgrounds, blackout, store and chapters manager.
 * BuildTree, BuildStation and BuildFall then put together a scene graph of blank objects, and Fill
 * wires the rest by reflection. Each test activates its graph, feeds taps and drags through Play
 * and EngineHost, and advances time with Play.Seconds. It then asserts on the private _sceneState,
 * current animation names, active flags and the loaded chapter prefab. The xUnit collection keeps
 * these tests from running in parallel, since they all share engine statics.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// Chapters 3 to 5: the tree between sun and moon (scenes 5, 7, 8), the fish station (6), the quarrel
// (7.5), the fall (8.5, 8.5.1) and the villagers (9). The scenes' prefabs are built from blank objects
// named as the code looks them up.
[Collection("Engine")]
public class Chapter3To5Tests
{
    // ---------------- the host's part: what the menu and the prefabs would hold ----------------

    static FieldInfo Field(Type t, string name)
    {
        // Searches static and instance, public and non-public fields, so one helper reaches
        // serialized privates, public fields and static state alike.
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        // Walks up the base types, because a non-public lookup on a derived type does not return
        // private fields declared on its base classes.
        for (; t != null; t = t.BaseType)
        {
            // An auto-property stores its value in a hidden field whose name is the property name
            // in angle brackets followed by k__BackingField, so properties can be set by their
            // plain names too.
            FieldInfo f = t.GetField(name, all) ?? t.GetField("<" + name + ">k__BackingField", all);
            if (f != null) return f;
        }
        // A misspelled or removed name fails the test at once instead of silently leaving a field
        // unset.
        throw new ArgumentException(name);
    }

    /// <summary>
    /// Uses the runtime type of the target, so fields declared on a subclass are found even when
    /// the variable is typed as a base class.
    /// </summary>
    static void Set(object target, string name, object value) { Field(target.GetType(), name).SetValue(target, value); }

    /// <summary>
    /// The cast to T throws if the field holds an unrelated type; Get&lt;object&gt; avoids that
    /// when only ToString is needed.
    /// </summary>
    static T Get<T>(object target, string name) { return (T)Field(target.GetType(), name).GetValue(target); }

    /// <summary>
    /// A null target is how reflection reads and writes static fields.
    /// </summary>
    static void SetStatic(Type t, string name, object value) { Field(t, name).SetValue(null, value); }

    /// <summary>
    /// Tests compare the ToString text of the scene's private _sceneState, such as
    /// "SCENE_JALBENOR_IDLE_POSITION_1".
    /// </summary>
    static string State(object scene) { return Get<object>(scene, "_sceneState").ToString(); }

    /// <summary>
    /// Returns null when nothing plays on the track; the stuck-scene test relies on this to show a
    /// villager has not started yet.
    /// </summary>
    static string Anim(SkeletonAnimation skeleton, int track = 0) { return skeleton.state.GetCurrent(track)?.Animation.Name; }

    /// <summary>
    /// Components added to an inactive object get no Awake or OnEnable until it is activated, so
    /// callers can finish wiring fields before the controller starts.
    /// </summary>
    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// The data argument may be null and is passed on to Play.Skeleton unchanged.
    /// </summary>
    static SkeletonAnimation Skel(string name, Spine.SkeletonData data = null)
    {
        var go = new GameObject(name);
        go.AddComponent<MeshRenderer>();
        return Play.Skeleton(go, data);
    }

    /// <summary>
    /// Swaps the skeleton data held by the skeleton's data asset, then reinitializes with overwrite
    /// so the new animations and events replace the blank ones.
    /// </summary>
    static void Give(SkeletonAnimation skeleton, Spine.SkeletonData data)
    {
        skeleton.skeletonDataAsset.skeletonData = data;
        skeleton.Initialize(true);
    }

    /// <summary>
    /// The BoxCollider2D lets a tap at this position hit the object; callers give each tappable a
    /// distinct position so a tap hits only one of them.
    /// </summary>
    static SkeletonAnimation Tappable(string name, Vector3 position)
    {
        SkeletonAnimation skeleton = Skel(name);
        skeleton.transform.localPosition = position;
        skeleton.gameObject.AddComponent<BoxCollider2D>();
        return skeleton;
    }

    static SpeechBubbleController Bubble(string name, Vector3 position)
    {
        return Tappable(name, position).gameObject.AddComponent<SpeechBubbleController>();
    }

    // Gives each unset serialized engine-object field a blank object of its type, named by the field
    // (a GameObject gets a blank skeleton: most of these scenes' objects are skeletons).
    static T Fill<T>(T component) where T : Component
    {
        // Stops at MonoBehaviour, so only fields declared by the game's own class chain are
        // considered, not engine base fields.
        for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                // && binds tighter than ||, so a field is skipped when it is private without
                // SerializeField, when it is not an engine object type, or when it already holds a
                // live object. Because of the last rule, Fill runs after the explicit assignments
                // and keeps them.
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || !typeof(UnityEngine.Object).IsAssignableFrom(ft) || f.GetValue(component) as UnityEngine.Object) continue;
                object value = null;
                // GameObject fields get a whole skeleton object, so code that looks up a
                // SkeletonAnimation on them finds one.
                if (ft == typeof(GameObject)) value = Skel(f.Name).gameObject;
                else if (typeof(SkeletonRenderer).IsAssignableFrom(ft)) value = Skel(f.Name);
                else if (ft == typeof(SpeechBubbleController)) value = Bubble(f.Name, Vector3.zero);
                else if (ft == typeof(AudioMixerGroup)) value = new AudioMixerGroup { audioMixer = new AudioMixer() };
                else if (ft == typeof(Collider2D)) value = new GameObject(f.Name).AddComponent<BoxCollider2D>();
                else if (typeof(Component).IsAssignableFrom(ft))
                {
                    var go = new GameObject(f.Name);
                    // Any other component type gets a MeshRenderer beside it first, unless the
                    // field itself asks for one, in which case adding it twice is avoided.
                    if (ft != typeof(MeshRenderer)) go.AddComponent<MeshRenderer>();
                    value = go.AddComponent(ft);
                }
                // Engine-object fields of types not handled above, such as assets, stay null.
                if (value != null) f.SetValue(component, value);
            }
        return component;
    }

    static BackgroundController Background(string name, Camera camera)
    {
        // Inactive so the background controller starts only after its camera and layer fields are
        // set.
        var go = Inactive(name);
        var background = go.AddComponent<BackgroundController>();
        background.myCamera = camera;
        // All three tree layers point at the background's own transform, which is enough for code
        // that moves layers to find a target.
        foreach (string layer in new[] { "treesLayerOne", "treesLayerTwo", "treesLayerThree" }) Set(background, layer, go.transform);
        return background;
    }

    static CameraAnimation.AnimationData CameraMove(string name)
    {
        // A half-second local move; the name is what CameraAnimation matches against when a scene
        // asks for a camera move.
        return new CameraAnimation.AnimationData { animationName = name, time = 0.5f, localMovement = true };
    }

    // The game's statics outlive a test: a fresh sound manager and blackout, then what the menu sets up
    // (sound data, camera, backgrounds, blackout, store, chapters).
    static ChaptersManager World(params CameraAnimation.AnimationData[] cameraAnimations)
    {
        // The host is reset before the game statics, so everything built afterwards lands in a
        // fresh engine state.
        EngineHost.Reset();
        Play.ResetGameStatics();
        var paths = ScriptableObject.CreateInstance<SoundFilesPathsData>();
        // Two sounds are registered under their short names with resource paths relative to
        // "Sounds/".
        paths.filesPaths = new[] { new SoundFilesPathsData.FilePath("upalo", "Scene6/upalo"), new SoundFilesPathsData.FilePath("rocket", "Shared/rocket") };
        // An empty array rather than null, so code that iterates the overrides has nothing to
        // skip.
        paths.soundsWithOverriddenVolume = new SoundFilesPathsData.OverriddenVolume[0];
        EngineHost.SetResource("Sounds/SoundFilesPathsData", paths);
        var soundParams = ScriptableObject.CreateInstance<SoundParamsScriptableObj>();
        soundParams.fadeInCurve = AnimationCurve.Linear(0, 0, 1, 1);
        soundParams.storyBubbles = new[] { "story" };
        EngineHost.SetResource("Sounds/SoundParams", soundParams);

        Camera camera = Play.MainCamera();
        camera.gameObject.SetActive(false);
        var scaler = camera.gameObject.AddComponent<CameraScaler>();
        Set(scaler, "cameraComponent", camera);
        var cameraAnimation = camera.gameObject.AddComponent<CameraAnimation>();
        Set(cameraAnimation, "cameraComponent", camera);
        Set(cameraAnimation, "cameraScaler", scaler);
        cameraAnimation.cameraAnimationsData = new List<CameraAnimation.AnimationData>(cameraAnimations);
        camera.gameObject.SetActive(true);

        var backgrounds = new GameObject("Backgrounds");
        // The Backgrounds object carries its own Camera beside the BackgroundInstances component.
        backgrounds.AddComponent<Camera>();
        var instances = backgrounds.AddComponent<BackgroundInstances>();
        Set(instances, "mainBackgroud", Background("Main", camera));
        Set(instances, "rotatableBackground", Background("Rotatable", camera));
        // Init runs only after both background slots are set.
        instances.Init();

        // The blackout is registered before the store and chapters manager start, since scene
        // changes fade through it.
        var blackOut = Fill(new GameObject("BlackOut").AddComponent<ColorAnimation>());
        blackOut.animationTime = 0.5f;
        SceneBlackOutInstanceHolder.SetBlackOutEffect(blackOut);
        IAPController.Init();
        var chapters = new GameObject("Chapters").AddComponent<ChaptersManager>();
        // ChaptersManager.Init comes last, after everything it may load into; the manager is
        // returned so tests can check which prefab it loaded.
        chapters.Init();
        return chapters;
    }

    // The chapter being played, and the prefab the next load asks for.
    static void AtChapter(int chapter, string nextPrefab)
    {
        // Writes the static chapter number directly, so a test can start mid-game without playing
        // earlier chapters.
        SetStatic(typeof(ChaptersManager), "currentChapter", chapter);
        // Registers a blank object under the prefab path; the test later checks that the chapters
        // manager instantiated it.
        EngineHost.SetResource(nextPrefab, new GameObject(nextPrefab));
    }

    static bool Loaded(ChaptersManager chapters, string path)
    {
        GameObject current = Get<GameObject>(chapters, "currentScene");
        // StartsWith rather than equality, because Unity names an instantiated copy after its
        // prefab with "(Clone)" appended.
        return current != null && current.name.StartsWith(path);
    }

    static void TapOn(Component c) { Play.Tap(c.transform.position); }

    // Presses over one point, moves over the other a frame later, then releases.
    static void Drag(Vector3 from, Vector3 to)
    {
        // Positions are converted to screen points through Camera.main, because input is fed in
        // screen coordinates.
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(from));
        EngineHost.SetMouseButton(0, true);
        // Each step gets its own frame of Play.DT, so the press, the move and the release are seen
        // as separate input events.
        EngineHost.Frame(Play.DT);
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(to));
        EngineHost.Frame(Play.DT);
        EngineHost.SetMouseButton(0, false);
        EngineHost.Frame(Play.DT);
    }

    // ---------------- chapters 3 and 4: the tree (scenes 5, 7, 8) and the fish station (6) ----------------

    class Tree
    {
        /// <summary>
        /// The game controller that switches between scenes 5, 6 and 7.5.
        /// </summary>
        public GameController5_9 game;
        public Scene5Controller scene5;
        public Scene6Controller station;
        /// <summary>
        /// Kept as a plain GameObject so the quarrel test can add its controller later.
        /// </summary>
        public GameObject scene7_5;
    }

    // The chapter object: the raven's interactive controller, the game controller, scene 5's tree with
    // its bubbles at distinct places, and scene 6 (a plain scene object unless the station is asked for).
    static Tree BuildTree(bool is7Scene, bool withStation = false)
    {
        var tree = new Tree();
        // The raven's interactive controller is created and filled but not kept; the test holds no
        // reference to it.
        Fill(new GameObject("JalbenorInteractive").AddComponent<JalbenorInteractiveController>());
        // Inactive until a test activates it, so its start-up happens only after all scene
        // references below are set.
        tree.game = Inactive("GameController5_9").AddComponent<GameController5_9>();
        Set(tree.game, "is7Scene", is7Scene);
        // The fish music's cutoff is swept between these bounds; the station test expects 22000
        // inside the fish and 10 after leaving.
        tree.game.cutoffFrequencyRange = new FloatRange(10, 22000);
        tree.game.fadeInMusicClipCurve = AnimationCurve.Linear(0, 0, 1, 1);
        tree.game.mixerGroupFadeTime = 1f;
        // The name of the exposed mixer parameter that Cutoff reads back.
        tree.game.audioMixerParameter = "cutoff";

        Scene5Controller scene5 = tree.scene5 = Inactive("Scene5").AddComponent<Scene5Controller>();
        scene5.gameController = tree.game;
        // Each bubble sits at its own point so a tap at its position hits only that collider; for
        // example the up arrow is at (0, 300) and the eye bubble at (300, -300).
        scene5.leftArrowWithTailBubble = Bubble("LeftArrowTail", new Vector3(-300, 300, 0));
        scene5.arrowRightBubble = Bubble("RightArrow", new Vector3(300, 300, 0));
        scene5.arrowLeftBubble = Bubble("LeftArrow", new Vector3(-300, -300, 0));
        scene5.upArrowBubble = Bubble("UpArrow", new Vector3(0, 300, 0));
        scene5.eyeBubble = Bubble("EyeBubble", new Vector3(300, -300, 0));
        scene5.actionFish = Bubble("ActionFish", new Vector3(0, -150, 0));
        Set(scene5, "shipBubble", Bubble("ShipBubble", new Vector3(-150, 150, 0)));
        Set(scene5, "treasureBubble", Bubble("BubbleTreasure", new Vector3(150, 150, 0)));
        // The scene 7 arrows reuse the names "LeftArrow" and "RightArrow" at different positions
        // from the scene 5 arrows.
        Set(scene5, "leftArrowScene7Bubble", Bubble("LeftArrow", new Vector3(-150, -150, 0)));
        Set(scene5, "rightArrowScene7Bubble", Bubble("RightArrow", new Vector3(150, -150, 0)));
        scene5.rightArrowWithTail7Scene = Bubble("RightArrowTail", new Vector3(0, -200, 0));
        // The sun's windows get a SpriteRenderer as well as the SpriteColorAnimation.
        scene5.windowsSun = new GameObject("WindowsSun");
        scene5.windowsSun.AddComponent<SpriteRenderer>();
        scene5.windowsSun.AddComponent<SpriteColorAnimation>();
        // Runs after the explicit bubbles are set, so Fill only supplies the rest.
        Fill(scene5);

        tree.game.scene5GameObject = scene5;
        // Without the station, scene 6 is a bare SceneObjectBase, which is enough for the game
        // controller to show and hide it.
        tree.game.scene6GameObject = withStation ? tree.station = BuildStation(tree.game) : Inactive("Scene6").AddComponent<SceneObjectBase>();
        tree.scene7_5 = tree.game.scene7_5GameObject = Inactive("Scene7_5");
        // The game controller is filled last, once its scene references are in place.
        Fill(tree.game);
        return tree;
    }

    // The fish station: the raven with its hand layer, the arrows and bubbles named as the code matches
    // them, four parts, the puzzle and the final bubble's pieces.
    static Scene6Controller BuildStation(GameController5_9 game)
    {
        var station = Inactive("Scene6").AddComponent<Scene6Controller>();
        station.gameController = game;
        station._rightArrowSkeleton = Tappable("RightArrow", new Vector3(300, -200, 0));
        station._leftArrowSkeleton = Tappable("LeftArrow", new Vector3(-300, -200, 0));
        // The field name is built from the object name: "DetailBubble" becomes
        // "detailBubbleGameObject", and "DownArrow" becomes "downArrowGameObject".
        foreach (string name in new[] { "DetailBubble", "HandBubble", "DownArrow", "ShipBubble" })
            Set(station, char.ToLower(name[0]) + name.Substring(1) + "GameObject", Tappable(name, Vector3.zero).gameObject);
        // The small fish is a bubble at (0, -300), clear of the arrows at y -200.
        station.fishSmallGameObject = Bubble("FishSmall", new Vector3(0, -300, 0)).gameObject;
        // Four parts, each pairing a part skeleton with a compare skeleton.
        station.partsData = new Scene6Controller.PartData[4];
        for (int i = 0; i < 4; i++)
            station.partsData[i] = new Scene6Controller.PartData { partSkeleton = Skel("Part" + i), compareSkeleton = Skel("Compare" + i) };
        // Fill supplies everything not set here, including the details, outlines and final-bubble
        // colliders that the assembly test repositions.
        return Fill(station);
    }

    /// <summary>
    /// Starting in the hollow, the left-tailed arrow moves the raven to position 2, and the up
    /// arrow leads into the fish.
    /// </summary>
    [Fact]
    public void Scene5_FromTheHollowAlongTheBranchIntoTheFish()
    {
        World();
        Tree tree = BuildTree(false);
        tree.game.gameObject.SetActive(true);
        // 1.2 s gives the scene time to settle into its first idle.
        Play.Seconds(1.2f);
        Assert.Equal("SCENE_JALBENOR_IDLE_POSITION_1", State(tree.scene5));

        TapOn(tree.scene5.leftArrowWithTailBubble);
        Play.Seconds(2.2f);
        Assert.Equal("SCENE_JALBENOR_IDLE_POSITION_2", State(tree.scene5));
        TapOn(tree.scene5.upArrowBubble);
        Play.Seconds(2.2f);
        // The two checks bracket the switch: 2.2 s after the tap scene 6 is still hidden, and 0.6
        // s later it is shown and scene 5 is off.
        Assert.False(tree.game.scene6GameObject.gameObject.activeSelf);
        Play.Seconds(0.6f);
        Assert.True(tree.game.scene6GameObject.gameObject.activeSelf);
        Assert.False(tree.scene5.gameObject.activeSelf);
    }

    // Back from the station, the raven looks at the moon (right) and the sun (left); only after both does
    // the fish hint replace the eye bubble, and the fish then opens the treasure assembly.
    [Fact]
    public void Scene5_BothSidesSeenFromTheStationShowTheFishHintAndOpenTheAssembly()
    {
        World();
        Tree tree = BuildTree(false, true);
        Scene5Controller scene5 = tree.scene5;
        tree.game.gameObject.SetActive(true);
        // Entering from the station starts the raven at position 2, not in the hollow.
        tree.game.GotoScene5From6();
        Play.Seconds(1.7f);
        Assert.Equal("SCENE_JALBENOR_IDLE_POSITION_2", State(scene5));
        // Right twice and then the eye bubble looks at the moon.
        foreach (SpeechBubbleController step in new[] { scene5.arrowRightBubble, scene5.arrowRightBubble, scene5.eyeBubble })
        {
            TapOn(step);
            Play.Seconds(2.2f);
        }
        Assert.Equal("SCENE_JALBENOR_IDLE_POSITION_RIGHT", State(scene5));
        // One side alone does not complete level 5.
        Assert.False(tree.game.Level5FullComplete());

        // Left, the tailed left arrow and left again take the raven back across to the left side.
        foreach (SpeechBubbleController step in new[] { scene5.arrowLeftBubble, scene5.leftArrowWithTailBubble, scene5.arrowLeftBubble })
        {
            TapOn(step);
            Play.Seconds(2.2f);
        }
        Assert.Equal("SCENE_JALBENOR_IDLE_POSITION_LEFT", State(scene5));
        // At the left side the eye bubble is fading in again, so the sun can now be looked at.
        Assert.Equal("fade_in", Anim(Get<SkeletonAnimation>(scene5.eyeBubble, "skeletonAnim")));
        TapOn(scene5.eyeBubble);
        Play.Seconds(2.2f);
        Assert.True(tree.game.Level5FullComplete());
        Assert.Equal("SCENE_JALBENOR_IDLE_POSITION_LEFT", State(scene5));
        // Once both sides are seen, the fish bubble fades in.
        Assert.Equal("fade_in", Anim(Get<SkeletonAnimation>(scene5.actionFish, "skeletonAnim")));

        // Right and then up take the raven back into the station, which now starts in the assembly
        // state.
        TapOn(scene5.arrowRightBubble);
        Play.Seconds(2.2f);
        TapOn(scene5.upArrowBubble);
        Play.Seconds(3f);
        Assert.Equal("JALBENOR_MOVE_RIGHT_FOR_START_PLAY_WITH_DETAILS", State(tree.station));
    }

    /// <summary>
    /// Only active AudioSources are searched; the clip name is compared with the path that includes
    /// the "Sounds/" prefix.
    /// </summary>
    static bool Playing(string clipPath)
    {
        foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
            if (source.isPlaying && source.clip != null && source.clip.name == "Sounds/" + clipPath) return true;
        return false;
    }

    static float Cutoff(GameController5_9 game)
    {
        // The float is read from the mixer behind the fish's group; the return value of GetFloat
        // is ignored, so a missing parameter reads as 0.
        game.audioMixerGroupForMusicInFish.audioMixer.GetFloat("cutoff", out float value);
        return value;
    }

    // First visit: nothing found by looking, six parts taken by hand (each detach plays its own sound
    // event), back to the left, and down to the tree, which the raven leaves from the station. Inside
    // the fish the music goes through the fish's mixer group, its cutoff swept up on the way in and
    // back down on the way out, where the group is then cleared.
    [Fact]
    public void Scene6_FindTheSixPartsThenBackToTheTree()
    {
        World();
        Tree tree = BuildTree(false, true);
        Scene6Controller station = tree.station;
        // The station raven's skeleton is given data for the two part animations before the scene
        // starts.
        Give(station._jalbenorSkeleton, Play.Data(1f, "scene6_part1 skrip3@0.5", "scene6_part2 skrip2@0.5"));
        tree.game.gameObject.SetActive(true);
        // Scene5Complete hands over from the tree to the station.
        tree.game.Scene5Complete();
        Play.Seconds(1.1f);
        Assert.Equal("JALBENOR_EYE_IDLE_LEFT", State(station));

        // A tap on the detail bubble finds nothing, and the raven moves to its hand idle on the
        // left.
        TapOn(station.detailBubbleGameObject.transform);
        Play.Seconds(4.5f);
        Assert.Equal("JALBENOR_HAND_IDLE_LEFT", State(station));
        AudioSource music = Get<AudioSource>(SoundManager.instance, "backgroundMusic");
        // Inside the fish, the background music is routed through the fish's group, with the
        // cutoff at the top of the range.
        Assert.Same(tree.game.audioMixerGroupForMusicInFish, music.outputAudioMixerGroup);
        Assert.Equal(22000f, Cutoff(tree.game));
        TapOn(station.handBubbleGameObject.transform);
        Play.Seconds(1.7f);
        // 1.7 s after the first hand tap only the first part's sound is playing, which shows each
        // detach plays its own sound.
        Assert.True(Playing("Scene6/skrip3"));
        Assert.False(Playing("Scene6/skrip2"));
        // Completes the 2.5 s the other parts are given.
        Play.Seconds(0.8f);
        // Two more taps, making three parts on the left side.
        for (int part = 1; part < 3; part++)
        {
            TapOn(station.handBubbleGameObject.transform);
            Play.Seconds(2.5f);
            Assert.Equal("JALBENOR_HAND_IDLE_LEFT", State(station));
        }

        TapOn(station._rightArrowSkeleton);
        Play.Seconds(2.5f);
        Assert.Equal("JALBENOR_HAND_IDLE_RIGHT", State(station));
        // Three taps on the right side bring the count to six.
        for (int part = 0; part < 3; part++)
        {
            TapOn(station.handBubbleGameObject.transform);
            Play.Seconds(2.5f);
        }
        // After the sixth part the raven waits on the right to go to the sun.
        Assert.Equal("JALBENOR_GOTO_SUN_IDLE_RIGHT", State(station));
        TapOn(station._leftArrowSkeleton);
        Play.Seconds(2.5f);
        Assert.Equal("JALBENOR_GOTO_SUN_IDLE_LEFT", State(station));
        TapOn(station.downArrowGameObject.transform);
        Play.Seconds(2.2f);
        Assert.False(station.gameObject.activeSelf);
        Assert.True(tree.game.isFromStation());
        Assert.Equal("SCENE_JALBENOR_MOVE_OUT_FROM_STATION", State(tree.scene5));
        // Right after leaving, the music is still on the fish group; one second later the group is
        // cleared and the cutoff is back at the range minimum of 10.
        Assert.NotNull(music.outputAudioMixerGroup);
        Play.Seconds(1f);
        Assert.Null(music.outputAudioMixerGroup);
        Assert.Equal(10f, Cutoff(tree.game));
    }

    // Back after seeing sun and moon: the raven builds the treasure from the three details that have an
    // outline (the fourth springs back), then gives it to the sun, the moon, and only then the fish,
    // which ends the chapter by the down arrow on the left.
    [Fact]
    public void Scene6_AssembleTheTreasureAndGiveItToTheFishEndsTheChapter()
    {
        ChaptersManager chapters = World();
        // Chapter 3 is being played, and Chapter_4 is the prefab the chapter's end should load.
        AtChapter(3, "Chapters/Chapter_4");
        Tree tree = BuildTree(false, true);
        Scene6Controller station = tree.station;
        GameObject[] details = { station.detail1GameObject, station.detail2GameObject, station.detail3GameObject, station.detail4GameObject };
        GameObject[] outlines = { station.outlineTreasure1GameObject, station.outlineTreasure2GameObject, station.outlineTreasure3GameObject };
        for (int i = 0; i < 4; i++)
        {
            // The details sit on a row at y -250 with x = -200, -100, 0 and 100.
            details[i].transform.position = new Vector3(-200 + 100 * i, -250, 0);
            details[i].AddComponent<BoxCollider2D>().size = new Vector2(20, 20);
            // Each detail gets a child handle tagged "Bubble" one unit nearer on z, with a
            // collider of the same size.
            var handle = new GameObject("Detail" + (i + 1)) { tag = "Bubble" };
            handle.transform.SetParent(details[i].transform);
            handle.transform.localPosition = new Vector3(0, 0, -1);
            handle.AddComponent<BoxCollider2D>().size = new Vector2(20, 20);
            // The fourth detail gets no outline; only three outlines exist.
            if (i == 3) break;
            // The outlines sit on a row at y 250 with x = -200, -100 and 0, each straight above
            // its detail.
            outlines[i].transform.position = new Vector3(-200 + 100 * i, 250, 0);
            outlines[i].AddComponent<BoxCollider2D>().size = new Vector2(20, 20);
        }
        BoxCollider2D treasure = station.finalBubbleTreasureBC;
        treasure.gameObject.name = "Treasure";
        // The treasure collider rides on the small treasure at (0, 65, 10), so dragging it starts
        // from there.
        treasure.transform.SetParent(station.smallTreasureGameObject.transform);
        treasure.transform.localPosition = Vector3.zero;
        station.smallTreasureGameObject.transform.position = new Vector3(0, 65, 10);
        treasure.size = new Vector2(20, 20);
        // The drop targets are the sun at x -250, the moon at x 250 and the fish at y -200, all at
        // z 10.
        station.finalBubbleSunBC.transform.position = new Vector3(-250, 0, 10);
        station.finalBubbleMoonBC.transform.position = new Vector3(250, 0, 10);
        station.finalBubbleFishBC.transform.position = new Vector3(0, -200, 10);
        tree.game.gameObject.SetActive(true);
        // Marks both sun and moon as seen, returns to scene 5 and completes it, so the station
        // opens in the make-treasure state.
        tree.game.SeeTheSun();
        tree.game.SeeTheMoon();
        tree.game.GotoScene5From6();
        Play.Seconds(1.1f);
        tree.game.Scene5Complete();
        Play.Seconds(6.1f);
        Assert.Equal("JALBENOR_MAKE_TREASURE", State(station));

        // The fourth detail is dropped on the third outline at (0, 250) and springs back to its
        // start at (100, -250).
        Drag(details[3].transform.position, new Vector3(0, 250, 0));
        Assert.Equal(new Vector3(100, -250, 0), details[3].transform.position);
        for (int i = 0; i < 3; i++)
            Drag(details[i].transform.position, outlines[i].transform.position);
        // Each detail dropped on its own outline is hidden.
        Assert.False(details[0].activeSelf || details[1].activeSelf || details[2].activeSelf);
        Play.Seconds(4.6f);
        Assert.Equal("JALBENOR_SHOW_FINAL_BUBBLE", State(station));

        // A first drop on the fish, before sun and moon; the small fish stays hidden afterwards.
        Drag(treasure.transform.position, station.finalBubbleFishBC.transform.position);
        Assert.False(station.fishSmallGameObject.activeSelf);
        // Sun, moon and fish in that order, with 4.5 s after each drop for its animation.
        foreach (BoxCollider2D target in new[] { station.finalBubbleSunBC, station.finalBubbleMoonBC, station.finalBubbleFishBC })
        {
            Drag(treasure.transform.position, target.transform.position);
            Play.Seconds(4.5f);
        }
        Assert.Equal("JALBENOR_IDLE_RIGHT_FOR_FINAL_LEAVE_SCENE", State(station));

        TapOn(station._leftArrowSkeleton);
        Play.Seconds(3.5f);
        // The left arrow alone does not end the chapter; the down arrow loads Chapter_4 and moves
        // the current chapter to 4.
        Assert.False(Loaded(chapters, "Chapters/Chapter_4"));
        TapOn(station.downArrowGameObject.transform);
        Play.Seconds(2.5f);
        Assert.Equal(4, ChaptersManager.getCurrentChapter);
        Assert.True(Loaded(chapters, "Chapters/Chapter_4"));
    }

    // Scene 7: out of the fish with the treasure; the sun side first (the sun flies into the station, the
    // camera comes back), across the tree to the moon, whose entry as the second body leads to 7.5.
    [Fact]
    public void Scene7_TakeTheTreasureToTheSunThenTheMoonLeadsToTheQuarrel()
    {
        // The camera move the sun sequence asks for is registered by name in World.
        World(CameraMove("SCENE_7_SUN_TREASURE_MAIN_PHASE_MOVE_CAMERA_BACK"));
        Tree tree = BuildTree(true);
        Scene5Controller scene5 = tree.scene5;
        // The raven and the sun get data carrying the events the scene 7 sequence uses.
        Give(Get<SkeletonAnimation>(scene5, "_jalbenorSkeleton"), Play.Data(1f, "scene7_idi_v_ribu_levo k_ribe@0.5", "scene7_idi_v_ribu_pravo k_ribe@0.5"));
        Give(scene5.sunGameObject.GetComponent<SkeletonAnimation>(), Play.Data(1f, "in_fish okna1@0.5"));
        tree.game.gameObject.SetActive(true);
        Play.Seconds(1.1f);
        // Scene 7 starts in its second idle.
        Assert.Equal("SCENE_7_IDLE_2", State(scene5));

        TapOn(Get<SpeechBubbleController>(scene5, "leftArrowScene7Bubble"));
        Play.Seconds(2.2f);
        Assert.Equal("SCENE_7_IDLE_LEFT", State(scene5));
        TapOn(Get<SpeechBubbleController>(scene5, "treasureBubble"));
        Play.Seconds(5f);
        Assert.Equal("SCENE_7_SUN_TREASURE_COMPLETE_IDLE_LEFT", State(scene5));
        // The sun's treasure turns the tree's current animation to its violet pattern.
        Assert.Equal("uzor_derevo_violet", Anim(scene5.treeSkeleton));

        TapOn(scene5.rightArrowWithTail7Scene);
        // The tailed right arrow carries the raven across the tree, which takes 4.2 s.
        Play.Seconds(4.2f);
        Assert.Equal("SCENE_7_IDLE_RIGHT", State(scene5));
        TapOn(Get<SpeechBubbleController>(scene5, "treasureBubble"));
        Play.Seconds(5f);
        // The moon's treasure turns the tree grey; scene 7.5 is then shown and scene 5 hidden.
        Assert.Equal("uzor_derevo_grey", Anim(scene5.treeSkeleton));
        Assert.True(tree.scene7_5.activeSelf);
        Assert.False(scene5.gameObject.activeSelf);
    }

    // Scene 7.5: only the sun's quarrel loop counts; its second end (not the moon's faster loops) fades
    // to scene 8, the tree again.
    [Fact]
    public void Scene7_5_TheSunsSecondQuarrelLoopLeadsToScene8()
    {
        World();
        Tree tree = BuildTree(true);
        var quarrel = tree.scene7_5.AddComponent<Scene7_5Contoller>();
        quarrel.gameController = tree.game;
        Fill(quarrel);
        // Sun and moon get the same quarrel animation with different first arguments to Play.Data,
        // so their loops end at different times.
        Give(Get<SkeletonAnimation>(quarrel, "_sunSkeleton"), Play.Data(1f, "ssora"));
        Give(Get<SkeletonAnimation>(quarrel, "_moonSkeleton"), Play.Data(0.3f, "ssora"));
        tree.game.gameObject.SetActive(true);
        tree.game.Goto7_5Scene();
        // At 2.1 s the quarrel is still showing and the game is not yet in scene 8; by 3.2 s scene
        // 7.5 is off and scene 5 holds SCENE_8_START.
        Play.Seconds(2.1f);
        Assert.True(tree.scene7_5.activeSelf);
        Assert.False(tree.game.IsThis8Scene());
        Play.Seconds(1.1f);
        Assert.False(tree.scene7_5.activeSelf);
        Assert.Equal("SCENE_8_START", State(tree.scene5));
    }

    // Scene 8: the raven steals the ships; the camera follows it from "kamera", and the end of the theft
    // loads the fall, sub-chapter 4.1.
    [Fact]
    public void Scene8_TheStolenShipsLoadTheFall()
    {
        ChaptersManager chapters = World();
        // Chapter 4 is being played, and sub-chapter 4.1 is the prefab the theft's end should
        // load.
        AtChapter(4, "Chapters/Chapter_4.1");
        Tree tree = BuildTree(true);
        SkeletonAnimation jalbenor = Get<SkeletonAnimation>(tree.scene5, "_jalbenorSkeleton");
        Give(jalbenor, Play.Data(2f, "scene8_ukral kamera@0.2 seredina@1 kamera2@1.5"));
        tree.game.gameObject.SetActive(true);
        tree.game.Goto7_5Scene();
        Play.Seconds(0.6f);
        // The quarrel is skipped by completing it directly.
        tree.game.Scene7_5Complete();
        Play.Seconds(0.6f);
        // The camera's x is sampled 1.2 s into scene 8 and must have grown half a second later,
        // showing the camera follows the raven.
        float startX = Camera.main.transform.localPosition.x;
        Play.Seconds(0.5f);
        Assert.True(Camera.main.transform.localPosition.x > startX);

        Play.Seconds(1.5f);
        // Still not loaded at 2.6 s after the sample, loaded by 3.6 s.
        Assert.False(Loaded(chapters, "Chapters/Chapter_4.1"));
        Play.Seconds(1f);
        Assert.True(Loaded(chapters, "Chapters/Chapter_4.1"));
    }

    // ---------------- sub-chapter 4.1: the fall (8.5), stuck (8.5.1), the villagers (9) ----------------

    class Fall
    {
        public Scene8_5Controller fall;
        /// <summary>
        /// The scene after the fall; the stuck raven and the village are both children of it.
        /// </summary>
        public GameObject next;
        public Scene8_5_1Controller stuck;
        public Scene9ScenarioController village;
    }

    // The fall, then the next scene holding the stuck raven and the four villagers, each with a
    // select-me bubble tagged "Man"; villager 0's event "2" brings out the others.
    static Fall BuildFall()
    {
        var fall = new Fall { next = Inactive("Scene8_5_1") };
        fall.village = Inactive("Scene9").AddComponent<Scene9ScenarioController>();
        fall.village.transform.SetParent(fall.next.transform);
        fall.village.mans = new Scene9ScenarioController.ManAnimationData[4];
        for (int i = 0; i < 4; i++)
        {
            // The select-me bubbles sit on a row at y 200 with x = -300, -100, 100 and 300.
            SpeechBubbleController selectMe = Bubble("SelectMe" + i, new Vector3(-300 + 200 * i, 200, 0));
            selectMe.gameObject.tag = "Man";
            fall.village.mans[i] = new Scene9ScenarioController.ManAnimationData
            {
                manAnimator = Skel("Man" + i, Play.Data(1f, i == 0 ? "iz_doma 2@0.5" : "iz_doma")).gameObject.AddComponent<SpineAnimatorWrapper>(),
                selectionSpeechBubble = selectMe, fromHouseAnim = "iz_doma", startAnimQueue = new[] { "smotrit" }, animationIAM = "ya",
                animationSelectMe = "vyberi", manSelectedAnim = "vybran", manNotSelectedAnim = "ne_vybran", animatioAfterSelected = "posle",
                animationAfterStory = "posle_rasskaza", runAnimation = "beg", goodbyeAnimation = "poka",
            };
        }
        // Set active under an inactive parent: activeSelf is true, but the village starts only
        // when the next scene is shown.
        Fill(fall.village).gameObject.SetActive(true);

        fall.stuck = Inactive("Stuck").AddComponent<Scene8_5_1Controller>();
        fall.stuck.transform.SetParent(fall.next.transform);
        fall.stuck.scene_9_Controller = fall.village;
        // Also started only once the next scene is shown.
        Fill(fall.stuck).gameObject.SetActive(true);

        fall.fall = Inactive("Scene8_5").AddComponent<Scene8_5Controller>();
        fall.fall.nextScene = fall.next;
        // The falling background uses the main camera set up by World.
        fall.fall.backgroundWhileFalling = Background("Falling", Camera.main);
        Fill(fall.fall);
        Give(fall.fall.jalbenorGameObject.GetComponent<SkeletonAnimation>(), Play.Data(1f, "scene8_dop"));
        return fall;
    }

    /// <summary>
    /// Current animation on track 0 of the given villager.
    /// </summary>
    static string Anim(Scene9ScenarioController village, int man) { return Anim(village.mans[man].manAnimator.skeletonAnimation); }

    [Fact]
    public void Scene8_5_TheFallEndsInTheNextSceneWithTheMainBackgroundBack()
    {
        World();
        Fall fall = BuildFall();
        // The main background is reached through the static instance that World's
        // BackgroundInstances.Init set.
        GameObject mainBackground = ((BackgroundController)BackgroundInstances.mainInstance).gameObject;
        fall.fall.gameObject.SetActive(true);
        Play.Seconds(0.5f);
        Assert.False(mainBackground.activeSelf);
        Play.Seconds(1.2f);
        Assert.True(fall.next.activeSelf);
        Assert.True(mainBackground.activeSelf);
        // The controller's object reads false through the engine's null check, meaning the fall
        // controller has been destroyed.
        Assert.False(fall.fall);
    }

    [Fact]
    public void Scene8_5_1_StuckThenTheCameraMovesHandOverToTheVillagers()
    {
        // The three camera moves the stuck scene asks for, registered by name.
        World(CameraMove("1-2"), CameraMove("scene8_zastryal"), CameraMove("2-1"));
        Fall fall = BuildFall();
        fall.next.SetActive(true);
        // At 2.2 s the stuck raven is still shown and villager 0 has no animation; 0.5 s later the
        // raven is hidden and villager 0 comes out of its house.
        Play.Seconds(2.2f);
        Assert.True(fall.stuck._jalbenorSkeleton.gameObject.activeSelf);
        Assert.Null(Anim(fall.village, 0));
        Play.Seconds(0.5f);
        Assert.False(fall.stuck._jalbenorSkeleton.gameObject.activeSelf);
        Assert.Equal("iz_doma", Anim(fall.village, 0));
    }

    // Scene 9: the villagers come out one after another; tapping one's select-me bubble picks it (saved
    // as SelectedMan), the storyteller tells, the chosen one runs to the rocket, whose flight ends the
    // chapter.
    [Fact]
    public void Scene9_ThePickedVillagerFliesHomeAndTheChapterEnds()
    {
        ChaptersManager chapters = World();
        AtChapter(4, "Chapters/Chapter_5");
        Fall fall = BuildFall();
        // Background music is started beforehand.
        SoundManager.instance.MixNewBackgroundMusic("music");
        fall.next.SetActive(true);
        fall.village.ActivateScenario();
        Play.Seconds(5f);
        // After 5 s all four villagers are out, and the last is on its select-me animation.
        Assert.Equal("vyberi", Anim(fall.village, 3));

        TapOn(fall.village.mans[1].selectionSpeechBubble);
        // The pick is saved on the same tap, before any time passes.
        Assert.Equal(1, PlayerPrefs.GetInt("SelectedMan"));
        Assert.Equal("vybran", Anim(fall.village, 1));
        Assert.Equal("ne_vybran", Anim(fall.village, 2));
        Play.Seconds(2.1f);
        // 2.1 s later villager 3 tells the story; its "rasskaz" animation is not among the names
        // given in BuildFall.
        Assert.Equal("rasskaz", Anim(fall.village, 3));
        Play.Seconds(3.1f);
        // At 5.2 s the chosen villager is hidden and the rocket is flying; the chapter is not
        // loaded yet.
        Assert.False(fall.village.mans[1].manAnimator.gameObject.activeSelf);
        Assert.Equal("polet", Anim(fall.village.rocket));
        Assert.False(Loaded(chapters, "Chapters/Chapter_5"));
        Play.Seconds(1.7f);
        // The rocket's flight ends with chapter 5 current and its prefab loaded.
        Assert.Equal(5, ChaptersManager.getCurrentChapter);
        Assert.True(Loaded(chapters, "Chapters/Chapter_5"));
    }

    // Taps reach any interactive object through its interface, and a second pick is ignored.
    [Fact]
    public void Scene9_TapsOnInteractivesAndASecondPick()
    {
        World();
        Fall fall = BuildFall();
        // Tagged "Interactive" and given a collider so a tap at its position reaches it.
        var lantern = new GameObject("Lantern") { tag = "Interactive" };
        lantern.transform.position = new Vector3(0, -200, 0);
        lantern.AddComponent<BoxCollider2D>();
        int lit = 0;
        lantern.AddComponent<InteractiveObjWithUnityEvent>().actionOnInteraction.AddListener(() => lit++);
        fall.next.SetActive(true);
        fall.village.ActivateScenario();
        Play.Seconds(5f);

        Play.Tap(lantern.transform.position);
        // One tap invokes the listener exactly once.
        Assert.Equal(1, lit);
        TapOn(fall.village.mans[3].selectionSpeechBubble);
        TapOn(fall.village.mans[0].selectionSpeechBubble);
        // Villager 3 was picked first, so the later tap on villager 0 leaves the saved pick at 3.
        Assert.Equal(3, PlayerPrefs.GetInt("SelectedMan"));
        Assert.Equal("vybran", Anim(fall.village, 3));
        Assert.Equal("ne_vybran", Anim(fall.village, 0));
    }

    // The station's lit windows: the new set fades in in front of the old, which goes when the fade ends.
    [Fact]
    public void FishStationWindows_TheOldSetGoesWhenTheNewHasFadedIn()
    {
        World();
        var windows = Fill(Inactive("Windows").AddComponent<FishStationWindowsController>());
        // Both fades last half a second.
        windows.moonWindows.animationTime = windows.blackWindows.animationTime = 0.5f;
        windows.gameObject.SetActive(true);
        windows.ShowMoonWindows();
        // The new set is placed at z 1, in front of the old set at z 2.
        Assert.Equal(1f, windows.moonWindows.transform.localPosition.z);
        Assert.Equal(2f, windows.sunWindows.transform.localPosition.z);
        // The checks bracket the 0.5 s fade: the old set is still shown at 0.4 s and gone at 0.6
        // s.
        Play.Seconds(0.4f);
        Assert.True(windows.sunWindows.gameObject.activeSelf);
        Play.Seconds(0.2f);
        Assert.False(windows.sunWindows.gameObject.activeSelf);

        // The same handover from moon to black: after 0.6 s the moon set is gone and the black set
        // is showing.
        windows.ShowBlackWindows();
        Play.Seconds(0.6f);
        Assert.False(windows.moonWindows.gameObject.activeSelf);
        Assert.True(windows.blackWindows.gameObject.activeSelf);
    }
}
