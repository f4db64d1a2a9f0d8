/*
 * Tests for chapters 1 to 3 and the game controller, each scene driven through taps and drags on a
 * fully built world. World reproduces what the start and the menu leave behind, namely sound data,
 * backgrounds, the blackout, saved data, services and the chapters manager, and redirects the
 * console into a log that each test scans for exceptions. Scene builds a scene controller on an
 * inactive root, lets the test set what matters and then uses Fill and Blank to give every other
 * null or empty serialized field a blank object, string or curve, the way a prefab would. The
 * tests then advance time and check chapter numbers, active objects, animation names and reported
 * achievements.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>Chapters 1 and 2: the ship's flight, the planet, the maze and the trunk.</summary>
[Collection("Engine")]
public class Chapter1And2Tests
{
    /// <summary>
    /// Includes non-public fields, so Fill and Get reach private serialized fields.
    /// </summary>
    const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Static so Count and the tests read what the current World captured; replaced on every World
    /// call.
    /// </summary>
    static System.IO.StringWriter log;

    // What the game's start and menu leave behind before a chapter runs: camera, sounds, backgrounds,
    // the blackout, the store and the chapters manager with the chapter loaded; the log is kept.
    static void World(int chapter)
    {
        EngineHost.Reset();
        // Console output goes to a fresh writer, so each test's exception check only sees its own
        // run.
        Console.SetOut(log = new System.IO.StringWriter());
        Play.ResetGameStatics();
        Play.MainCamera();

        var paths = ScriptableObject.CreateInstance<SoundFilesPathsData>();
        // One sound path and an empty, not null, override list.
        paths.filesPaths = new[] { new SoundFilesPathsData.FilePath("big_tryaska", "Shared/big_tryaska") };
        paths.soundsWithOverriddenVolume = new SoundFilesPathsData.OverriddenVolume[0];
        EngineHost.SetResource("Sounds/SoundFilesPathsData", paths);
        var soundParams = ScriptableObject.CreateInstance<SoundParamsScriptableObj>();
        // Fill gives each unset string its field name and each curve a linear ramp; the values
        // that matter are set after it.
        Fill(soundParams, null);
        soundParams.musicMixTime = 1f;
        soundParams.storyBubbles = new[] { "story1", "story2" };
        EngineHost.SetResource("Sounds/SoundParams", soundParams);

        var bg = new GameObject("BackgroundCamera");
        // Kept inactive until both background references are set, then Init builds them.
        bg.SetActive(false);
        var backgrounds = bg.AddComponent<BackgroundInstances>();
        Set(backgrounds, "mainBackgroud", Background("Main", bg.transform));
        Set(backgrounds, "rotatableBackground", Background("Rotatable", bg.transform));
        bg.SetActive(true);
        backgrounds.Init();

        var black = new GameObject("BlackOut");
        black.AddComponent<MeshRenderer>();
        var blackOut = black.AddComponent<ColorAnimation>();
        // Blackout transitions last 0.5 s; scene changes waited on below allow more than that.
        blackOut.animationTime = 0.5f;
        blackOut.Init();
        SceneBlackOutInstanceHolder.SetBlackOutEffect(blackOut);

        SavedData.Init();
        Native.PlayServices.Init();
        IAPController.Init();
        new GameObject("Chapters").AddComponent<ChaptersManager>().Init();
        // Registers prefabs for this chapter and the next, plain and ".1", so a scene can load its
        // own sub-chapter or move on to the next chapter.
        for (int i = chapter; i <= chapter + 1; i++)
        {
            EngineHost.SetResource("Chapters/Chapter_" + i, new GameObject("Chapter_" + i));
            EngineHost.SetResource("Chapters/Chapter_" + i + ".1", new GameObject("Chapter_" + i + ".1"));
        }
        ChaptersManager.LoadChapter(chapter);
        // A few frames let the loaded chapter and managers settle before the scene is built.
        Play.Frames(5);
    }

    static BackgroundController Background(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        var c = go.AddComponent<BackgroundController>();
        // Controllers with no layers spawn nothing; Fill then supplies the remaining references.
        foreach (string f in new[] { "trees", "stars", "spaceLines" })
            Set(c, f, new BackgroundController.BackgroundObjectsController { parent = go.transform, layers = new BackgroundController.LayerInfo[0] });
        Fill(c, go.transform);
        c.myCamera = Camera.main;
        c.direction = Vector3.right;
        return c;
    }

    /// <summary>What a prefab gives a component beyond what the serializer gives a new one: each unset
    /// object field a blank object of its type (on the component's own object where the editor fills
    /// it in), each empty string the field's name, each curve linear.</summary>
    static void Fill(object target, Transform root)
    {
        // Walks from the concrete type up to, but not into, MonoBehaviour or ScriptableObject,
        // taking each level's declared fields so inherited private fields are included.
        for (Type t = target.GetType(); t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != null; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(ALL | BindingFlags.DeclaredOnly))
            {
                // Skips readonly and non-serialized fields and any field already holding
                // something: null and "" pass, while a non-string value, a boxed value type or a
                // non-empty string is skipped. Setup values therefore survive.
                if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || (f.GetValue(target) ?? "") as string != "")
                    continue;
                object value = Blank(f, target, root);
                // A null from Blank (arrays, plain classes, abstract types) leaves the field as it
                // was.
                if (value != null)
                    f.SetValue(target, value);
            }
    }

    static object Blank(FieldInfo f, object owner, Transform root)
    {
        Type type = f.FieldType;
        if (type == typeof(string)) return f.Name;
        if (type == typeof(AnimationCurve)) return AnimationCurve.Linear(0, 0, 1, 1);
        // && binds tighter than ||: anything neither a GameObject nor a Component, and any
        // abstract type except Collider2D, gets no blank.
        if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) || type.IsAbstract && type != typeof(Collider2D))
            return null;
        GameObject go;
        // A field marked GetComponentInEditor takes the component already on the owner's own
        // object; without one, the component is added to that same object below.
        if (f.IsDefined(typeof(GetComponentInEditor)))
        {
            go = ((Component)owner).gameObject;
            Component own = go.GetComponent(type);
            if (own != null) return own;
        }
        else
        {
            // Other references get a new object named after the field, placed under root (the
            // scene root when root is null).
            go = new GameObject(f.Name);
            go.transform.SetParent(root);
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(GameObject))
            {
                // A blank GameObject carries a renderer and a skeleton, so code that animates or
                // shows it finds both.
                go.AddComponent<MeshRenderer>();
                Play.Skeleton(go);
                return go;
            }
        }
        // Skeleton types are made by Play.Skeleton rather than by AddComponent.
        if (typeof(SkeletonRenderer).IsAssignableFrom(type)) return Play.Skeleton(go);
        // Collider2D is abstract, so a box collider stands in for it; added MonoBehaviours are
        // filled in turn, under the same root.
        Component added = go.AddComponent(type == typeof(Collider2D) ? typeof(BoxCollider2D) : type);
        if (added is MonoBehaviour)
            Fill(added, root);
        return added;
    }


    static T Get<T>(object target, string field)
    {
        // Reads a field by exact name, private or public, and casts it.
        return (T)target.GetType().GetField(field, ALL).GetValue(target);
    }

    /// <summary>The scene's controller on an inactive root, set up, filled and then woken.</summary>
    static T Scene<T>(string name, Action<T, Transform> setup = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        T scene = go.AddComponent<T>();
        // Setup runs before Fill, and Fill never overwrites a set field, so the test's values win;
        // activation comes last, so the controller wakes fully wired.
        setup?.Invoke(scene, go.transform);
        Fill(scene, go.transform);
        go.SetActive(true);
        return scene;
    }

    static GameObject Collider(string name, Vector3 position, Transform parent = null)
    {
        var go = new GameObject(name);
        // Parented first and then placed by world position, so the given position is world space
        // whatever the parent.
        go.transform.SetParent(parent);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>();
        return go;
    }

    // ---------- Scene 1: the ship's flight ----------

    static Scene1KuthShipController Ship(out Scene1BubblesController bubbles)
    {
        var bubblesGo = new GameObject("ActiveSpeechBubbles");
        bubblesGo.SetActive(false);
        // Six bubbles at x −2 to 3, y −3, each with a collider and a skeleton for taps.
        for (int i = 1; i <= 6; i++)
        {
            GameObject bubble = Collider("ActionBubble" + i, new Vector3(-3 + i, -3, 0), bubblesGo.transform);
            Play.Skeleton(bubble);
        }
        // Added while its object is inactive; its ship reference is set during the ship's setup
        // and the rest is filled afterwards.
        Scene1BubblesController b = bubblesGo.AddComponent<Scene1BubblesController>();
        var ship = Scene<Scene1KuthShipController>("KuthShip", (s, root) =>
        {
            s.spaceshipAlphaFadeTime = 0.5f;
            s.startAnimTime = 0.5f;
            s.informationBubbleConfuse = Play.Skeleton(new GameObject("Confuse"), Play.Data(1f, "spi4_skull luk@0.5 oval@0.6"));
            s.activeSpeechBubblesObj = bubblesGo;
            // The ship's own skeleton is also the bubbles' kuthShip; the parts test reads it back
            // with GetComponent.
            b.kuthShip = Play.Skeleton(s.gameObject);
            s.interactiveCollidersParent = new GameObject("Interactive");
            Collider("Nose", new Vector3(0, 3, 0), s.interactiveCollidersParent.transform);
        });
        Fill(b, null);
        bubblesGo.SetActive(true);
        bubbles = b;
        return ship;
    }

    [Fact]
    public void Scene1_FlightRunsThroughFourBubbleTapsToTheCrashAndTheNextChapter()
    {
        World(1);
        Scene1KuthShipController ship = Ship(out Scene1BubblesController bubbles);
        GameObject nextChapter = Get<GameObject>(ship, "nextChapterObject");
        nextChapter.SetActive(false);

        // 8 s covers the entry, after which the ship reports start.
        Play.Seconds(8f);
        Assert.True(ship.start);
        Vector3 bubble = GameObject.Find("ActionBubble2").transform.position;
        // Taps bubble 2 four times; each tap raises touchCounter by one; 6 s between taps, 1 s
        // after the last.
        for (int round = 1; round <= 4; round++)
        {
            Assert.True(GameObject.Find("ActionBubble2").activeInHierarchy);
            Play.Tap(bubble);
            Assert.Equal(round, bubbles.touchCounter);
            Play.Seconds(round < 4 ? 6f : 1f);
        }
        // Right after the fourth tap the chapter has not changed yet; 5 s later it is 2.
        Assert.Equal(1, ChaptersManager.getCurrentChapter);
        Play.Seconds(5f);

        Assert.Equal(2, ChaptersManager.getCurrentChapter);
        Assert.True(nextChapter.activeSelf);
        // Unity's bool conversion of a destroyed object is false, so this checks the ship was
        // destroyed.
        Assert.False(ship);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void Scene1_ShipPartsAnswerTapsOnlyAfterTheEntryAndNotWhileTheirTrackPlays()
    {
        World(1);
        Scene1KuthShipController ship = Ship(out _);
        SkeletonAnimation skeleton = ship.GetComponent<SkeletonAnimation>();
        Vector3 nose = ship.interactiveCollidersParent.transform.Find("Nose").position;
        Play.Tap(nose);
        // Before the entry finishes, a tap on the nose starts nothing on track 10.
        Assert.Null(skeleton.state.GetCurrent(10));

        Play.Seconds(1.5f);
        Play.Tap(nose);
        Assert.Equal("nos", skeleton.state.GetCurrent(10).Animation.Name);
        // A second tap while "nos" plays must not restart it: the track time only grows, and a
        // restart would reset it below this value.
        float played = skeleton.state.GetCurrent(10).time;
        Play.Tap(nose);
        Assert.True(skeleton.state.GetCurrent(10).time > played);
    }

    [Fact]
    public void Scene1_TheCrashAchievementNeedsTheSameBubbleForAllFourTaps()
    {
        // Each case builds a fresh world, so the achievement state does not carry over between
        // cases.
        foreach (bool sameBubble in new[] { true, false })
        {
            World(1);
            Ship(out Scene1BubblesController bubbles);
            Play.Seconds(8f);
            for (int round = 1; round <= 4; round++)
            {
                // In the false case round 2 taps bubble 5, which breaks the same-bubble run while
                // the counter still reaches 4.
                Play.Tap(GameObject.Find(round == 2 && !sameBubble ? "ActionBubble5" : "ActionBubble2").transform.position);
                Play.Seconds(6f);
            }
            Assert.Equal(4, bubbles.touchCounter);
            Assert.Equal(sameBubble, Social.reportedProgress.ContainsKey("ACHIEVEMENT_ID_PLACEHOLDER"));
        }
    }

    // ---------- Scene 2: the planet ----------

    static void TapOn(GameObject go)
    {
        Play.Tap(go.transform.position);
    }

    // Holds the pointer down and draws it over in small steps, as a finger would.
    static void Drag(Vector3 from, Vector3 to, int steps = 10)
    {
        // Starts pressed at the start point in screen space, then moves in steps + 1 frames, the
        // first at the start itself.
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(from));
        EngineHost.SetMouseButton(0, true);
        for (int i = 0; i <= steps; i++)
        {
            EngineHost.Frame(Play.DT);
            EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(Vector3.Lerp(from, to, i / (float)steps)));
        }
        // Holds still for three frames before releasing, so the drop happens at the end point and
        // the release gets its own frame.
        Play.Frames(3);
        EngineHost.SetMouseButton(0, false);
        EngineHost.Frame(Play.DT);
    }

    static GameObject Camera2D()
    {
        var go = new GameObject("CameraAnimation");
        go.SetActive(false);
        var scaler = go.AddComponent<CameraScaler>();
        // activateManually is set and the size fixed at 5.
        scaler.activateManually = true;
        scaler.CAMERA_ORTHO_SIZE = 5f;
        Set(scaler, "cameraComponent", Camera.main);
        var anim = go.AddComponent<CameraAnimation>();
        Set(anim, "cameraComponent", Camera.main);
        Set(anim, "cameraScaler", scaler);
        // The single camera move runs 0.5 s from wherever the camera is back to the origin.
        anim.cameraAnimationsData = new List<CameraAnimation.AnimationData> {
            new CameraAnimation.AnimationData { animationName = "cameraMoveAnimation", time = 0.5f, getStartDataFromCamera = true, moveTo = new Vector3(0, 0, -10) } };
        go.SetActive(true);
        return go;
    }

    static Scene2Controller Planet()
    {
        Camera2D();
        var ground = new GameObject("Ground");
        ground.SetActive(false);
        // The ground skeleton is given animation data and a starting animation name before its
        // controller wakes.
        SkeletonAnimation groundSkeleton = Play.Skeleton(ground, Play.Data(1f, "rotation podmena@0.5"));
        groundSkeleton.animationName = "rotation";
        var groundController = ground.AddComponent<Scene2AnimationController>();
        Scene2Controller planet = Scene<Scene2Controller>("Scene2", (s, root) =>
        {
            Set(s, "_groundSkeleton", groundSkeleton);
            Set(s, "_bubbleRepairSkeleton", Play.Skeleton(new GameObject("BubbleRepair"), Play.Data(1f, "det4_iskat fade_out_spi4@0.5")));
            s._jalbenorRotateSpeed = 100f;
            s.centerOfEarth = new GameObject("CenterOfEarth");
            s.centerOfEarth.transform.eulerAngles = new Vector3(0, 0, 197f);
        });
        // The ground controller wakes only after the planet controller exists and is wired into
        // it.
        groundController.scene2Env = planet;
        Fill(groundController, null);
        ground.SetActive(true);

        // Where the prefab puts what a tap reaches, each under its own name.
        Place(planet.bubbleEye.gameObject, "BubbleGlaz", new Vector3(-4, 2, 0));
        Place(Get<SpeechBubbleController>(planet, "arrrowLeftSkeleton").gameObject, "ArrowLeft", new Vector3(-4, 0, 0));
        Place(Get<SpeechBubbleController>(planet, "arrowRightSkeleton").gameObject, "ArrowRight", new Vector3(4, 0, 0));
        Place(Get<SpeechBubbleController>(planet, "arrowLeftWithTail").gameObject, "ArrowLeftTail", new Vector3(-4, -2, 0));
        Place(Get<SpeechBubbleController>(planet, "arrowRightWithTail").gameObject, "ArrowRigthTail", new Vector3(4, -2, 0));
        Place(planet.handGameObject, "Hand", new Vector3(0, 3, 0)).AddComponent<BoxCollider2D>();
        Place(planet.bubbleJumpGameObject, "BubbleJump", new Vector3(0, -3, 0)).AddComponent<BoxCollider2D>();
        foreach (GameObject piece in new[] { planet.staticPiece0GameObject, planet.staticPiece1GameObject, planet.staticPiece2GameObject })
            Place(piece, piece.name, new Vector3(3, 3, 0)).AddComponent<BoxCollider2D>();
        foreach (GameObject piece in new[] { planet.dynamicPiece0GameObject, planet.dynamicPiece1GameObject, planet.dynamicPiece2GameObject })
        {
            // Each dynamic piece gets a collider of its own and a child "Grip" collider one unit
            // closer along z.
            piece.AddComponent<BoxCollider2D>();
            Collider("Grip", Vector3.zero, piece.transform).transform.localPosition = new Vector3(0, 0, -1);
        }
        return planet;
    }

    static GameObject Place(GameObject go, string name, Vector3 position)
    {
        go.name = name;
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// Where the dynamic piece sits: drags start here, and a failed drop returns the piece's local
    /// position to this value.
    /// </summary>
    static readonly Vector3 DYNAMIC_PIECE = new Vector3(-0.23f, 0.9f, 0f);

    // Picks up the part where he stands and carries it to the ship: hand, tailed arrow, drag into its slot.
    static void CarryPiece(Scene2Controller planet, string arrowToShip)
    {
        TapOn(planet.handGameObject);
        Play.Seconds(3f);
        TapOn(GameObject.Find(arrowToShip));
        Play.Seconds(2f);
        // Ends on (3, 3), where all three static pieces were placed by Planet.
        Drag(DYNAMIC_PIECE, new Vector3(3, 3, 0));
        Play.Seconds(5f);
    }

    [Fact]
    public void Scene2_PlanetRunsFromTheCrashThroughThreeRepairsToTheJumpIntoTheHole()
    {
        World(2);
        Scene2Controller planet = Planet();
        // 4 s lets the crash intro finish and the character appear.
        Play.Seconds(4f);
        Assert.True(planet.jalbenorGameObject.activeSelf);

        TapOn(GameObject.Find("ArrowRight"));
        Play.Seconds(2f);
        // The right arrow turns the planet's centre from its initial 197° to 176°.
        Assert.Equal(176f, planet.centerOfEarth.transform.eulerAngles.z, 2);
        CarryPiece(planet, "ArrowLeftTail");
        Assert.True(Get<bool>(planet, "_piece0Complete"));
        Assert.True(planet.shipPiece0GameObject.activeSelf);

        TapOn(GameObject.Find("ArrowLeft"));
        Play.Seconds(2f);
        CarryPiece(planet, "ArrowRigthTail");
        Assert.True(Get<bool>(planet, "_piece1Complete"));

        TapOn(GameObject.Find("ArrowLeft"));
        Play.Seconds(2f);
        TapOn(GameObject.Find("ArrowLeft"));
        Play.Seconds(2f);
        // After these turns the planet's centre is expected at 216.6°.
        Assert.Equal(216.6f, planet.centerOfEarth.transform.eulerAngles.z, 2);
        TapOn(planet.handGameObject);
        Play.Seconds(3f);
        CarryPiece(planet, "ArrowRigthTail");
        Assert.True(Get<bool>(planet, "_piece2Complete"));

        Play.Seconds(6f);
        TapOn(planet.bubbleEye.gameObject);
        Play.Seconds(2f);
        Assert.True(planet.bubbleJumpGameObject.activeSelf);
        TapOn(planet.bubbleJumpGameObject);
        // The jump tap does not switch the chapter at once; 4 s later it is 3, from the Chapter_3
        // prefab registered by World(2).
        Assert.Equal(2, ChaptersManager.getCurrentChapter);
        Play.Seconds(4f);

        Assert.Equal(3, ChaptersManager.getCurrentChapter);
        Assert.NotNull(GameObject.Find("Chapter_3(Clone)"));
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void Scene2_APieceDroppedOutsideItsSlotGoesBackIntoTheRepairBubble()
    {
        World(2);
        Scene2Controller planet = Planet();
        Play.Seconds(4f);
        TapOn(GameObject.Find("ArrowRight"));
        Play.Seconds(2f);
        TapOn(planet.handGameObject);
        Play.Seconds(3f);
        TapOn(GameObject.Find("ArrowLeftTail"));
        Play.Seconds(2f);

        // Dropped at (−3, 3), away from the slot: the piece goes back and the piece stays
        // incomplete.
        Drag(DYNAMIC_PIECE, new Vector3(-3, 3, 0));
        Assert.Equal(DYNAMIC_PIECE, planet.dynamicPiece0GameObject.transform.localPosition);
        Assert.False(Get<bool>(planet, "_piece0Complete"));
        Drag(DYNAMIC_PIECE, new Vector3(3, 3, 0));
        Assert.True(Get<bool>(planet, "_piece0Complete"));
        // A correct drop completes the piece and hides the dragged copy.
        Assert.False(planet.dynamicPiece0GameObject.activeSelf);
    }

    // ---------- Scene 3: the maze ----------

    static Scene3Controller Maze()
    {
        Camera2D();
        return Scene<Scene3Controller>("Scene3", (s, root) =>
        {
            // A zero-gravity rigidbody with a circle collider, so it can be dragged into the place
            // colliders without falling.
            s.jalbenor = new GameObject("JalbenorCollider");
            s.jalbenor.transform.SetParent(root);
            Play.Skeleton(s.jalbenor);
            s.jalbenor.AddComponent<Rigidbody2D>().gravityScale = 0f;
            s.jalbenor.AddComponent<CircleCollider2D>();
            s.forestCollider = Collider("Forest", new Vector3(-4, 0, 0)).GetComponent<BoxCollider2D>();
            s.tentCollider = Collider("Tent", new Vector3(4, 0, 0)).GetComponent<BoxCollider2D>();
            s.lakeCollider = Collider("Lake", new Vector3(0, 4, 0)).GetComponent<BoxCollider2D>();
            // Forest (−4, 0), tent (4, 0), lake (0, 4) and exit (−2, −8.5) are the targets the
            // drags below aim at.
            s.exitSceneCollider = Collider("Exit", new Vector3(-2, -8.5f, 0)).GetComponent<BoxCollider2D>();
            s.forest = new GameObject("ForestPlace");
            s.forest.SetActive(false);
            s.jalbenorInForestCollider = Collider("JalbenorInForest", new Vector3(0, 2, 0), s.forest.transform);
            s.jalbenorInForestSkeleton = Play.Skeleton(new GameObject("JalbenorInForestSkeleton"), Play.Data(20f, "forest"));
            s.jalbenorPosAfter4Scene = new GameObject("PosAfter4Scene").transform;
            s.jalbenorPosAfter4Scene.localPosition = new Vector3(-2, -7, 0);
            s.ravensSkeletons = new SkeletonAnimation[3];
            for (int i = 0; i < 3; i++)
                s.ravensSkeletons[i] = Play.Skeleton(new GameObject("Raven" + i), Play.Data(1f, "interactiv ispug@0.5"));
        });
    }

    static void DragRaven(Scene3Controller maze, Vector3 to)
    {
        // Thirty steps give the body small moves, so it stays under the pointer along the way.
        Drag(maze.jalbenor.transform.position, to, 30);
    }

    static int Count(string line)
    {
        // Counts occurrences by splitting on the line: n occurrences give n + 1 parts.
        return log.ToString().Split(line).Length - 1;
    }

    [Fact]
    public void Scene3_MazeRunsFromTheForestVisitToTheExitIntoTheTrunk()
    {
        World(3);
        // IN_EXIT_SCENE is static and outlives earlier tests, so it is cleared before each maze.
        Scene3Controller.IN_EXIT_SCENE = false;
        Scene3Controller maze = Maze();
        Play.Frames(2);

        DragRaven(maze, new Vector3(-4, 0, 0));
        Play.Seconds(1f);
        Assert.True(maze.forest.activeSelf);
        Assert.False(maze.jalbenor.activeSelf);
        TapOn(maze.jalbenorInForestCollider);
        Play.Seconds(2f);
        Assert.False(maze.forest.activeSelf);
        Assert.True(maze.jalbenor.activeSelf);
        // Leaving the forest puts the character at a fixed spot, (−4.99, −8.52).
        Assert.Equal(new Vector3(-4.99f, -8.52f, 0f), maze.jalbenor.transform.localPosition);

        DragRaven(maze, new Vector3(-2, -8.5f, 0));
        Play.Seconds(2f);

        Assert.NotNull(GameObject.Find("Chapter_3.1(Clone)"));
        // Reaching the exit loads Chapter_3.1 and logs "3. Exit scene" exactly once; with only the
        // forest visited the all-places achievement stays unreported.
        Assert.Equal(1, Count("3. Exit scene"));
        Assert.False(Social.reportedProgress.ContainsKey("ACHIEVEMENT_ID_ALL_PLACES"));
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void Scene3_RavensScareTheRavenOutOfTheForestWhenNobodyTaps()
    {
        World(3);
        Scene3Controller.IN_EXIT_SCENE = false;
        Scene3Controller maze = Maze();
        Play.Frames(2);
        DragRaven(maze, new Vector3(-4, 0, 0));
        Play.Seconds(8.5f);
        Assert.True(maze.forest.activeSelf);
        // At 8.5 s in the forest the ravens have not started on track 2; by 9.3 s all three play
        // "interactiv".
        Assert.Null(maze.ravensSkeletons[0].state.GetCurrent(2));

        Play.Seconds(0.8f);
        Assert.All(maze.ravensSkeletons, raven => Assert.Equal("interactiv", raven.state.GetCurrent(2).Animation.Name));
        Play.Seconds(3f);
        Assert.False(maze.forest.activeSelf);
        // Without a tap the forest closes on its own and the character goes back to the same spot
        // as after a tap.
        Assert.Equal(new Vector3(-4.99f, -8.52f, 0f), maze.jalbenor.transform.localPosition);
    }

    [Fact]
    public void Scene3_TentDreamsFollowThePlacesSeenAndAllThreePlacesUnlockTheAchievement()
    {
        World(3);
        Scene3Controller.IN_EXIT_SCENE = false;
        Scene3Controller maze = Maze();
        Play.Frames(2);
        DragRaven(maze, new Vector3(0, 4, 0));
        Play.Seconds(4f);
        Assert.False(maze.lake.activeSelf);
        // The lake closes by itself within 4 s and leaves the character at (−0.59, −5.99).
        Assert.Equal(new Vector3(-0.59f, -5.99f, 0f), maze.jalbenor.transform.localPosition);

        // In the tent the lake's fish dream comes first, the forest's ravens dream is skipped.
        DragRaven(maze, new Vector3(4, 0, 0));
        Play.Seconds(2f);
        Assert.True(maze.tent.activeSelf);
        Assert.Equal("son_fish", maze.bubbleDreamFish.state.GetCurrent(0).Animation.Name);
        Play.Seconds(1f);
        Assert.Equal("son_korabl", maze.bubbleRavenDream.state.GetCurrent(0).Animation.Name);
        Play.Seconds(6f);
        Assert.False(maze.tent.activeSelf);
        // The tent closes after its dreams and puts the character at (1.23, −4.54).
        Assert.Equal(new Vector3(1.23f, -4.54f, 0f), maze.jalbenor.transform.localPosition);

        DragRaven(maze, new Vector3(-4, 0, 0));
        Play.Seconds(1f);
        TapOn(maze.jalbenorInForestCollider);
        Play.Seconds(2f);
        DragRaven(maze, new Vector3(-2, -8.5f, 0));
        Play.Seconds(1f);

        // Forest, lake and tent together report the all-places achievement; the skipped dream
        // keeps all-dreams unreported.
        Assert.True(Social.reportedProgress.ContainsKey("ACHIEVEMENT_ID_ALL_PLACES"));
        Assert.False(Social.reportedProgress.ContainsKey("ACHIEVEMENT_ID_ALL_DREAMS"));
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void Scene3_TheRavenStartsBesideTheExitOnlyWhenItComesBackDownTheTrunk()
    {
        World(3);
        Scene3Controller.IN_EXIT_SCENE = false;
        Scene3Controller maze = Maze();
        Play.Frames(2);
        DragRaven(maze, new Vector3(-2, -8.5f, 0));
        Play.Seconds(2f);
        // Entering the exit sets the flag that the trunk's way down relies on.
        Assert.True(Scene3Controller.IN_EXIT_SCENE);

        // The trunk is loaded; the player leaves it through the menu and starts the maze's chapter anew.
        UnityEngine.Object.Destroy(maze.gameObject);
        Play.Frames(1);
        Scene4Controller trunk = Trunk();
        Play.Seconds(1f);
        UnityEngine.Object.Destroy(trunk.gameObject);
        Play.Frames(1);
        maze = Maze();
        // Back in the maze after leaving the trunk through the menu, the character starts at the
        // origin.
        Assert.Equal(Vector3.zero, maze.jalbenor.transform.localPosition);

        // Down the trunk from its bottom: the chapter reloads with the raven beside the exit.
        UnityEngine.Object.Destroy(maze.gameObject);
        Play.Frames(1);
        trunk = Trunk();
        Play.Seconds(5f);
        // The trunk has not reloaded the maze chapter by itself after 5 s.
        Assert.Null(GameObject.Find("Chapter_3(Clone)"));
        TapOn(trunk.downArrowGameObject);
        Play.Seconds(2f);
        Assert.True(Scene3Controller.IN_EXIT_SCENE);
        Assert.NotNull(GameObject.Find("Chapter_3(Clone)"));
        UnityEngine.Object.Destroy(trunk.gameObject);
        Play.Frames(1);
        maze = Maze();
        // Coming down the trunk, the new maze starts at jalbenorPosAfter4Scene and clears the
        // flag.
        Assert.Equal(maze.jalbenorPosAfter4Scene.localPosition, maze.jalbenor.transform.localPosition);
        Assert.False(Scene3Controller.IN_EXIT_SCENE);
    }

    // ---------- Scene 4: the trunk ----------

    static GameObject Bubble(string name, Vector3 position)
    {
        GameObject go = Collider(name, position);
        // Inactive until the skeleton, renderer and speech bubble controller are all on it, so the
        // controller wakes with them present.
        go.SetActive(false);
        Play.Skeleton(go);
        go.AddComponent<MeshRenderer>();
        go.AddComponent<SpeechBubbleController>();
        go.SetActive(true);
        return go;
    }

    static Scene4Controller Trunk()
    {
        Camera2D();
        return Scene<Scene4Controller>("Scene4", (s, root) =>
        {
            // The trunk's arrows wait staticAnimationDelay, 5 s, which is why the tests wait 5 s
            // before the first tap.
            s.staticAnimationDelay = 5f;
            s.upArrowGameObject = Play.Skeleton(Collider("Up", new Vector3(0, 3, 0))).gameObject;
            s.downArrowGameObject = Bubble("Down", new Vector3(0, -3, 0));
            s.upArrowWithTail = Bubble("UpWithTail", new Vector3(2, 3, 0)).GetComponent<SpeechBubbleController>();
            s.pieceBubbleGameObject = Play.Skeleton(Collider("PieceBubble", new Vector3(3, 0, 0))).gameObject;
        });
    }

    [Fact]
    public void Scene4_ClimbingDownTurnsTheThoughtsSad()
    {
        World(3);
        Scene4Controller trunk = Trunk();
        Play.Seconds(5f);
        TapOn(trunk.upArrowWithTail.gameObject);
        Play.Seconds(6f);
        TapOn(trunk.downArrowGameObject);
        Play.Seconds(5f);
        // Up by the tailed arrow and then down again leaves the trunk at position 1.
        Assert.Equal(1, Get<int>(trunk, "_crntPosition"));

        TapOn(trunk.pieceBubbleGameObject);
        Play.Seconds(1.5f);
        // The thought bubble at this lower position plays the "grust" animation.
        Assert.Equal("grust", trunk.dreamRavenShipGameObject.GetComponent<SkeletonAnimation>().state.GetCurrent(0).Animation.Name);
    }

    [Fact]
    public void Scene4_TrunkClimbsWithAThoughtOnTheWayToTheTopAndTheNextChapter()
    {
        World(3);
        Scene4Controller trunk = Trunk();
        Play.Seconds(5f);

        TapOn(trunk.upArrowWithTail.gameObject);
        Play.Seconds(6f);
        // The tailed arrow climbs to position 2 and shows the piece bubble; the dream it opens
        // hides again within 4.5 s.
        Assert.Equal(2, Get<int>(trunk, "_crntPosition"));
        Assert.True(trunk.pieceBubbleGameObject.activeSelf);
        TapOn(trunk.pieceBubbleGameObject);
        Play.Seconds(1.5f);
        Assert.True(trunk.dreamRavenShipGameObject.activeSelf);
        Play.Seconds(3f);
        Assert.False(trunk.dreamRavenShipGameObject.activeSelf);

        // Each tap on the plain up arrow climbs one position, up to 5; one more tap leaves the
        // trunk for chapter 4.
        for (int position = 3; position <= 5; position++)
        {
            TapOn(trunk.upArrowGameObject);
            Play.Seconds(4f);
            Assert.Equal(position, Get<int>(trunk, "_crntPosition"));
        }
        TapOn(trunk.upArrowGameObject);
        Play.Seconds(1f);

        Assert.Equal(4, ChaptersManager.getCurrentChapter);
        Assert.NotNull(GameObject.Find("Chapter_4(Clone)"));
        Assert.DoesNotContain("Exception", log.ToString());
    }

    // ---------- GameController ----------

    [Fact]
    public void GameController_PassesTapsToInteractiveObjectsAndSwitchesTheScenesUpToTheChapterEnd()
    {
        World(1);
        // The private static flag is turned off so that loading starts no scene and each scene
        // switch is made by the test.
        typeof(GameController).GetField("startFirstSceneAfterLoadAutomatically", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        GameController game = Scene<GameController>("Game");
        GameObject tree = Collider("Tree", new Vector3(1, 1, 0));
        // The tap reaches the object through its "Interactive" tag and plays
        // animationOnInteraction on track 0.
        tree.tag = "Interactive";
        var interactive = tree.AddComponent<InteractiveObject>();
        interactive.skeletonAnim = Play.Skeleton(tree);
        interactive.animationOnInteraction = "shake";
        TapOn(tree);
        Assert.Equal("shake", interactive.skeletonAnim.state.GetCurrent(0).Animation.Name);

        // The first Init leaves every scene inactive; a second one activates scene 1.
        game.Init();
        Assert.False(game.scene1.activeSelf || game.scene2.activeSelf || game.scene3.gameObject.activeSelf || game.scene4.gameObject.activeSelf);
        game.Init();
        Assert.True(game.scene1.activeSelf);
        game.Scene1Complete();
        Assert.True(game.scene2.activeSelf && !game.scene1.activeSelf);
        game.Scene2Complete();
        // Scene 2 to 3 and 4 back to 3 show their target only after 0.6 s, longer than the 0.5 s
        // blackout time set in World.
        Play.Seconds(0.6f);
        Assert.True(game.scene3.gameObject.activeSelf && !game.scene2.activeSelf);
        game.Scene3Complete();
        Assert.True(game.scene4.gameObject.activeSelf && !game.scene3.gameObject.activeSelf);
        game.BackTo3Scene();
        Play.Seconds(0.6f);
        Assert.True(game.scene3.gameObject.activeSelf && !game.scene4.gameObject.activeSelf);
        game.Scene4Complete();
        Play.Seconds(1f);

        // Finishing scene 4 moves on to chapter 2 and instantiates its registered prefab.
        Assert.Equal(2, ChaptersManager.getCurrentChapter);
        Assert.NotNull(GameObject.Find("Chapter_2(Clone)"));
        Assert.DoesNotContain("Exception", log.ToString());
    }
}
