/*
 * Builds scenes in code as the inspector and scene files would hold them, then drives them with
 * simulated time, taps and drags to check the scenario units and the last chapters. ScenarioStage
 * supplies the pieces: World resets the engine and sets up camera, backgrounds, blackout, chapters
 * manager and a paid store before loading the chapter under test. Fill gives a component's unset
 * serialized fields blank values by reflection, and Builder with the unit factories turns named
 * units into a ScenarioBuilder's sequence. ScenarioBuilderTests check unit kinds and flow rules on
 * small scenarios, while LastChaptersTests play scenes 18 to 20 through to the next chapter and
 * clear game statics afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ScenarioBuilder_Namespace;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Play;
using static ScenarioStage;
using Kind = ScenarioBuilder_Namespace.ScenarioBuilder.EScenarioUnitType;

/// <summary>The objects a chapter of the last scenes stands on, built as the menu and the scenes hold them.</summary>
static class ScenarioStage
{
    /// <summary>
    /// Used both to configure the blackout fade in World and in the tests' waits, so the waits
    /// follow the fade length.
    /// </summary>
    public const float BLACKOUT = 0.3f;

    /// <summary>Camera, camera animation, backgrounds, the registered blackout, chapters manager, a paid store.</summary>
    public static void World(int chapter)
    {
        EngineHost.Reset();
        ClearStatics();

        Camera camera = Play.MainCamera();
        // CameraScaler and CameraAnimation go on inactive objects so their camera references are
        // in place before Awake runs; each object is activated only after its fields are set.
        CameraScaler scaler = Inactive("Scaler", out GameObject scalerGo).AddComponent<CameraScaler>();
        Set(scaler, "cameraComponent", camera);
        scaler.CAMERA_ORTHO_SIZE = 5f;
        scalerGo.SetActive(true);
        var cameraAnimation = Inactive("CameraAnimation", out GameObject camGo).AddComponent<CameraAnimation>();
        Set(cameraAnimation, "cameraComponent", camera);
        Set(cameraAnimation, "cameraScaler", scaler);
        // Supplies blank objects for every other unset serialized field, so the animation meets no
        // null reference.
        Fill(cameraAnimation);
        camGo.SetActive(true);

        var backgrounds = new GameObject("Backgrounds").AddComponent<BackgroundInstances>();
        // The field names exactly as BackgroundInstances declares them; each controller is written
        // into its field before Init reads them.
        foreach (string field in new[] { "mainBackgroud", "rotatableBackground" })
        {
            var background = new GameObject(field).AddComponent<BackgroundController>();
            background.myCamera = camera;
            Set(backgrounds, field, Fill(background));
        }
        backgrounds.Init();

        var blackOut = new GameObject("BlackOut");
        blackOut.AddComponent<MeshRenderer>();
        var colorAnimation = blackOut.AddComponent<ColorAnimation>();
        colorAnimation.animationTime = BLACKOUT;
        colorAnimation.toColor = new Color(0, 0, 0, 1);
        SceneBlackOutInstanceHolder.SetBlackOutEffect(colorAnimation);

        new GameObject("Chapters").AddComponent<ChaptersManager>().Init();
        // The store starts, then its product is marked paid, so chapters past the trial lock can
        // load.
        IAPController.Init();
        UnityEngine.Purchasing.StoreStandIn.MarkPaidForTest("full_version_product");
        Native.PlayServices.Init();
        Play.Frames(2);  // the store answers a frame later

        // The chapter being played, loaded as the game loads it (its content is built by the test).
        EngineHost.SetResource("Chapters/Chapter_" + chapter, new GameObject("Chapter_" + chapter));
        // The following chapter is registered too, so a scene that completes its chapter has
        // something to load.
        EngineHost.SetResource("Chapters/Chapter_" + (chapter + 1), new GameObject("Chapter_" + (chapter + 1)));
        ChaptersManager.LoadChapter(chapter);
        // Frames for the chapter load to finish before the test builds the scene content.
        Play.Frames(5);
    }

    /// <summary>Game statics that outlive the engine's reset: the sound manager, blackout and (paid) store of a test.</summary>
    public static void ClearStatics()
    {
        Play.ResetGameStatics();
    }

    /// <summary>
    /// Returned inactive so components added to it do not start until the caller activates it after
    /// setting their fields.
    /// </summary>
    public static GameObject Inactive(string name, out GameObject go, Transform parent = null)
    {
        go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// Sets the world position, so x and y are absolute whatever the parent's position is.
    /// </summary>
    public static GameObject Child(string name, Transform parent, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    public static SkeletonAnimation Skeleton(string name, Transform parent, params string[] animations)
    {
        // With no animation names the skeleton gets no data; with names it gets Play.Data(1f, …),
        // which the tests treat as 1 s per animation.
        return Play.Skeleton(Child(name, parent), animations.Length > 0 ? Play.Data(1f, animations) : null);
    }

    /// <summary>A tappable bubble: skeleton, renderer, collider, tag.</summary>
    public static T Bubble<T>(string name, Transform parent, float x, float y = 0) where T : Component
    {
        // The Bubble tag, renderer and collider make the object tappable; Fill then gives the
        // component's unset references blanks.
        var go = Child(name, parent, x, y);
        go.tag = "Bubble";
        Play.Skeleton(go);
        go.AddComponent<MeshRenderer>();
        go.AddComponent<BoxCollider2D>();
        return Fill(go.AddComponent<T>());
    }

    /// <summary>Fills the component's unset engine-object fields with blank objects of their type and
    /// its unset serialized values with empty ones, as the inspector leaves them.</summary>
    public static T Fill<T>(T component) where T : Component
    {
        FillObject(component, component.transform, 0);
        return component;
    }

    static void FillObject(object target, Transform owner, int depth)
    {
        // Walks from the concrete type up through its base types, stopping at MonoBehaviour or
        // object so engine fields are left alone; DeclaredOnly lists each level's own fields, so
        // none is visited twice.
        for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only fields the inspector would serialize: public ones or those marked
                // SerializeField.
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                // Fields already set keep their values, so calling Fill after manual setup only
                // adds what is missing; value-type fields already hold a usable default.
                if (field.GetValue(target) != null || field.FieldType.IsValueType) continue;
                // Blank returns null for types it does not build, and then the field is simply
                // left unset.
                object value = Blank(field.FieldType, field.Name, owner, depth);
                if (value != null) field.SetValue(target, value);
            }
    }

    /// <summary>
    /// Picks a blank by type: an empty string or array, a new child of the owner named after the
    /// field for GameObject, Transform, skeleton or component fields, a new list, or a serializable
    /// class filled in turn.
    /// </summary>
    static object Blank(Type type, string name, Transform owner, int depth)
    {
        if (type == typeof(string)) return string.Empty;
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type == typeof(GameObject)) return Child(name, owner);
        if (type == typeof(Transform)) return Child(name, owner).transform;
        if (type == typeof(SkeletonAnimation)) return Play.Skeleton(Child(name, owner));
        if (typeof(Component).IsAssignableFrom(type))
        {
            // Abstract components and bare MonoBehaviour cannot be added, so such fields stay
            // null.
            if (type.IsAbstract || type == typeof(MonoBehaviour)) return null;
            Component component = Child(name, owner).AddComponent(type);
            // The new component's own fields are filled too, one level deeper.
            FillObject(component, component.transform, depth + 1);
            return component;
        }
        // Other engine assets, interfaces and abstract types stay null; depth above 2 ends the
        // chain, so a serializable class that holds its own type cannot recurse without end.
        if (typeof(UnityEngine.Object).IsAssignableFrom(type) || depth > 2 || type.IsInterface || type.IsAbstract) return null;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        // Only classes marked Serializable are built, the ones the inspector shows.
        if (type.GetCustomAttribute<SerializableAttribute>() == null) return null;
        // The parameterless constructor is used when there is one; otherwise an uninitialised
        // object with all fields zero or null is made and then filled.
        object value = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        FillObject(value, owner, depth + 1);
        return value;
    }


    // ---- units as the inspector sets them ----

    public static ScenarioBuilder Builder(GameObject go, params BaseScenarioUnit[] units)
    {
        var builder = go.AddComponent<ScenarioBuilder>();
        // One holder per unit in the given order; a unit that names no next unit goes on to the
        // one after it in this list.
        builder.unitsSequence = units.Select(Holder).ToList();
        return builder;
    }

    static ScenarioBuilder.ScenarioUnitHolder Holder(BaseScenarioUnit unit)
    {
        // The unit goes in the holder's field of its type, under the kind for which the holder gives it.
        var holder = new ScenarioBuilder.ScenarioUnitHolder { name = unit.name };
        // Takes the holder's first public field whose declared type equals the unit's exact type;
        // a unit type the holder has no field for makes First throw.
        typeof(ScenarioBuilder.ScenarioUnitHolder).GetFields().First(f => f.FieldType == unit.GetType()).SetValue(holder, unit);
        // Tries each kind in turn, setting scenarioUnitType inside the predicate and keeping the
        // first for which getCurrent returns this unit; no matching kind makes First throw.
        holder.scenarioUnitType = Enum.GetValues<Kind>().First(kind => { holder.scenarioUnitType = kind; return holder.getCurrent == unit; });
        return holder;
    }

    /// <summary>
    /// waitComplete means the next unit starts when the animation ends; next names the unit to run
    /// afterwards, empty meaning the following unit and NONE ending the branch.
    /// </summary>
    public static AnimationUnit Anim(string name, SkeletonAnimation skeleton, string animation, bool waitComplete = true, string next = "")
    {
        return new AnimationUnit
        {
            name = name, nextUnitRunType = next, nextAfterAnimationComplete = waitComplete,
            animationHolder = new RunAnimationHolder { skeleton = skeleton, animation = animation }
        };
    }

    public static ClickableObjectUnit Click(string name, MonoBehaviour clickable, string next = "")
    {
        return new ClickableObjectUnit { name = name, clickableObject = clickable, nextUnitRunType = next };
    }

    public static UnityActionScnearionUnit Do(string name, UnityAction action, string next = "")
    {
        // The action is wrapped in a fresh UnityEvent, the form in which the unit holds it.
        var unit = new UnityActionScnearionUnit { name = name, unityAction = new UnityEvent(), nextUnitRunType = next };
        unit.unityAction.AddListener(action);
        return unit;
    }

    public static ExternalLogicUnit Logic(string name, MonoBehaviour logic, params string[] resultToUnit)
    {
        // Each "result>unit" string splits at '>' into the logic result and the unit to run for
        // it, so "moon>moon" runs unit moon when the logic reports moon; a string without '>'
        // makes p[1] throw.
        return new ExternalLogicUnit
        {
            name = name, logicUnitSelector = logic,
            nextUnitsByLogic = resultToUnit.Select(r => r.Split('>'))
                .Select(p => new ExternalLogicUnit.RunNextUnitWithLogicResult { logicResult = p[0], unitToRun = p[1] }).ToArray()
        };
    }
}

/// <summary>A logic unit whose result the test gives.</summary>
public class GivenChoice : MonoBehaviour, ILogicUnit
{
    public Action<string> report;

    /// <summary>
    /// Only keeps the listener; nothing is reported until the test calls report with the result it
    /// chooses.
    /// </summary>
    public void RunLogic(Action<string> listener)
    {
        report = listener;
    }
}

[Collection("Engine")]
public class ScenarioBuilderTests
{
    /// <summary>
    /// Entries added by the scenario actions in run order; the asserts compare the whole sequence.
    /// </summary>
    readonly List<string> log = new List<string>();

    UnityAction Log(string entry) { return () => log.Add(entry); }

    [Fact]
    public void ScenarioRunsThroughEveryUnitKind()
    {
        EngineHost.Reset();
        Play.MainCamera();
        var go = new GameObject("Scenario");
        // Each animation lasts 1 s, and land carries a hit event at 0.5 s, which the
        // AnimationEventUnit waits for.
        var hero = Play.Skeleton(Child("Hero", go.transform), Play.Data(1f, "walk", "jump", "land hit@0.5"));
        var flag = Play.Skeleton(Child("Flag", go.transform), Play.Data(1f, "rise", "wave", "rest"));
        var button = Fill(Child("Button", go.transform).AddComponent<ClickableObject>());
        var door = Fill(Child("Door", go.transform).AddComponent<ClickableObject>());
        // No camera animations and a 0.5 s delay, so this logic only waits before reporting.
        var logic = Child("Logic", go.transform).AddComponent<CameraAnimationLogicUnit>();
        logic.cameraAnimations = new string[0];
        logic.logicDelay = 0.5f;
        // Once this unit runs, a door click logs door; the unit itself does not wait for the
        // click.
        var listen = new ListenerToEventUnit { name = "listen", addListener = true, targetObject = door, eventListener = new UnityEvent() };
        listen.eventListener.AddListener(Log("door"));
        var builder = Builder(go,
            new AnimationsQueueUnit { name = "flag", skeleton = flag, animations = new[] { "rise", "wave", "rest" }, lastLooped = true },
            Anim("walk", hero, "walk"),
            new AnimationsQueueUnit { name = "queue", skeleton = hero, animations = new[] { "jump", "land" } },
            new AnimationEventUnit { name = "hit", skeleton = hero, eventName = "hit" },
            new AnimationCompleteUnit { name = "landed", animationData = new AnimationDataHolder { skeleton = hero, animation = "land" } },
            Do("a1", Log("landed")),
            Click("click", button),
            listen,
            new RunMultipleUnitsUnit { name = "both", nextUnitRunType = "wait", unitsToRun = new[] { new RunNextUnitParams { unitToRun = "side" } } },
            Do("side", Log("side"), "NONE"),
            Logic("wait", logic),
            new TransformUnit { name = "move", transform = hero.transform, x = new TransformUnit.TransformProperties { position = 3, set = true },
                y = new TransformUnit.TransformProperties(), z = new TransformUnit.TransformProperties() },
            Do("end", Log("end")));
        bool complete = false;
        // Init before RunScenario; the callback records that the whole sequence reached its end.
        builder.Init();
        builder.SetupAnimations();
        builder.RunScenario(() => complete = true);

        // The flag queue holds nothing up: walk is already playing in the same call.
        Assert.Equal("walk", hero.state.GetCurrent(0).animation.name);
        var rise = flag.state.GetCurrent(0);  // only the last queued animation loops
        Assert.Equal(new[] { false, false, true }, new[] { rise.loop, rise.next.loop, rise.next.next.loop });
        Play.Seconds(1.1f);  // walk ends: jump and land are queued
        Assert.Empty(log);
        Play.Seconds(2f);  // jump, then land with its event and its end
        Assert.Equal(new[] { "landed" }, log);
        button.Clicked();  // the door listener is added, "both" runs side at once
        Assert.Equal(new[] { "landed", "side" }, log);
        door.Clicked();
        // The door click alone moves nothing: move waits for the logic unit's 0.5 s delay.
        Assert.Equal(0f, hero.transform.position.x);
        Play.Seconds(0.6f);  // the logic's delay, then move and end
        Assert.Equal(3f, hero.transform.position.x);
        Assert.Equal(new[] { "landed", "side", "door", "end" }, log);
        Assert.True(complete);
    }

    [Fact]
    public void NextUnitNamesJumpAndNoneEndsTheBranch()
    {
        EngineHost.Reset();
        // a names c, so b is skipped; c ends the branch with NONE, so d never runs and the
        // completion callback is never called.
        var builder = Builder(new GameObject("Scenario"),
            Do("a", Log("a"), "c"), Do("b", Log("b")), Do("c", Log("c"), "NONE"), Do("d", Log("d")));
        bool complete = false;
        builder.Init();
        builder.RunScenario(() => complete = true);

        Assert.Equal(new[] { "a", "c" }, log);
        Assert.False(complete);
    }

    [Fact]
    public void LaunchOneTimeUnitCompletesAtOnceWhenRunAgain()
    {
        EngineHost.Reset();
        var go = new GameObject("Scenario");
        var button = Fill(go.AddComponent<ClickableObject>());
        ClickableObjectUnit click = Click("click", button);
        // With launchOneTime, the click unit waits for a real click only on its first run.
        click.launchOneTime = true;
        // count ends its branch with NONE, so each pass logs exactly once.
        var builder = Builder(go, click, Do("count", Log("count"), "NONE"));
        builder.Init();
        builder.RunScenario();
        Assert.Empty(log);
        button.Clicked();
        Assert.Single(log);

        builder.RunScenarioUnit("click", false);  // no click needed the second time
        Assert.Equal(2, log.Count);
        button.Clicked();  // and the old click listener is gone
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void CompleteNextImmediatelyMovesPastAWaitingUnitOnce()
    {
        EngineHost.Reset();
        var go = new GameObject("Scenario");
        var button = Fill(go.AddComponent<ClickableObject>());
        UnityActionScnearionUnit start = Do("start", Log("start"));
        // The unit after start, the click unit, counts as done at once, so after runs without any
        // click.
        start.completeNextImmediately = true;
        var builder = Builder(go, start, Click("click", button), Do("after", Log("after")));
        int completed = 0;
        builder.Init();
        builder.RunScenario(() => completed++);

        Assert.Equal(new[] { "start", "after" }, log);
        button.Clicked();  // the waiting unit ends later without running the chain again
        Assert.Equal(new[] { "start", "after" }, log);
        // The later click ends the waiting unit without reaching the end of the sequence a second
        // time, so completion is counted once.
        Assert.Equal(1, completed);
    }

    [Fact]
    public void ExternalLogicRunsOnlyTheUnitOfItsResult()
    {
        EngineHost.Reset();
        var go = new GameObject("Scenario");
        var choice = go.AddComponent<GivenChoice>();
        // Each result maps to its own unit, and both branches end with NONE so that sun never runs
        // on into moon.
        var builder = Builder(go, Logic("choose", choice, "moon>moon", "sun>sun"),
            Do("sun", Log("sun"), "NONE"), Do("moon", Log("moon"), "NONE"));
        builder.Init();
        builder.RunScenario();
        // The kept listener is called by hand with moon, which runs only the moon unit.
        choice.report("moon");
        Assert.Equal(new[] { "moon" }, log);

        builder.RunScenario();  // a result that matches no branch runs nothing
        choice.report("stars");
        Assert.Equal(new[] { "moon" }, log);
    }

    [Fact]
    public void DelayedAnimationUnitWaitsForItsStartAndHidesItsObjectAtTheEnd()
    {
        EngineHost.Reset();
        var go = new GameObject("Scenario");
        var flag = Play.Skeleton(Child("Flag", go.transform), Play.Data(1f, "wave"));
        flag.gameObject.SetActive(false);
        // waitComplete is false and nextAtAnimationStart is set, so the next unit starts when the
        // animation starts.
        AnimationUnit wave = Anim("wave", flag, "wave", false);
        wave.nextAtAnimationStart = true;
        wave.animationHolder.delay = 0.5f;
        // Shows the object when the delayed animation starts and hides it again when it ends.
        wave.animationHolder.toogleObjectOnAnimationPlay = true;
        var builder = Builder(go, wave, Do("after", Log("after")));
        builder.Init();
        builder.RunScenario();

        // At 0.4 s the 0.5 s delay has not passed: the object is still hidden and after has not
        // run.
        Play.Seconds(0.4f);
        Assert.Empty(log);
        Assert.False(flag.gameObject.activeSelf);
        // At 0.6 s the animation has started: the object is shown and after has run.
        Play.Seconds(0.2f);
        Assert.Equal(new[] { "after" }, log);
        Assert.True(flag.gameObject.activeSelf);
        // 1.7 s in total passes the end of the 1 s animation that started at 0.5 s, so the object
        // is hidden again.
        Play.Seconds(1.1f);
        Assert.False(flag.gameObject.activeSelf);
    }
}

[Collection("Engine")]
public class LastChaptersTests : IDisposable
{
    /// <summary>
    /// World and the scenes leave game statics set; clearing them keeps the next test class
    /// independent.
    /// </summary>
    public void Dispose() { ClearStatics(); }

    [Fact]
    public void Scene19GivesTheBoatsFindsThreeThingsAndCompletesTheChapter()
    {
        // Chapter 10 is loaded and 11 registered, so completing this scene has a chapter to load.
        World(10);
        // Inactive so the controller starts only after its fields are set below.
        Inactive("Scene19", out GameObject go);
        var scene = go.AddComponent<Scene19ScenarioController>();
        // The second animation carries an event at 0.5 s, after which the talk track is expected
        // to change.
        var man = scene.mainCharacter = Play.Skeleton(Child("Man", go.transform),
            Play.Data(1f, "19_otdai_lodki", "19_nachodka ura_man_sound@0.5", "govorit", "govorit2"));
        scene.choiceBubble = Skeleton("ChoiceBubble", go.transform);
        // Three tappable finds at x -3, 0 and 3, each with its own click unit followed by an
        // achievement count.
        var finds = new[] { -3f, 0f, 3f }.Select(x => Bubble<ClickableObject>("Find" + x, go.transform, x)).ToArray();
        var builder = Builder(go,
            Anim("give", man, "19_otdai_lodki"),
            Anim("ask", scene.choiceBubble, "fade_in", false),
            Click("find1", finds[0]), Do("count1", scene.EvaluateAchievement),
            Click("find2", finds[1]), Do("count2", scene.EvaluateAchievement),
            Click("find3", finds[2]), Do("count3", scene.EvaluateAchievement),
            Anim("found", man, "19_nachodka"));
        // Set into the private field before Fill, so Fill leaves it alone; activating the object
        // starts the scene and its scenario.
        Set(scene, "scenarioBuilder", builder);
        Fill(scene);
        go.SetActive(true);

        Assert.Equal("govorit", man.state.GetCurrent(2).animation.name);  // he talks while giving the boats
        // After the 1 s give animation, the ask unit starts the bubble's fade_in.
        Play.Seconds(1.1f);
        Assert.Equal("fade_in", scene.choiceBubble.state.GetCurrent(0).animation.name);
        // Each tap goes through engine input at the find's position and reaches the click units in
        // order.
        foreach (ClickableObject find in finds)
            Play.Tap(find.transform.position);
        // After the third count the achievement is reported at 100.
        Assert.Equal(100.0, Social.reportedProgress["SCIENTIST_SCHOLARSHIP_ACHIEVEMENT_ID"]);
        Assert.Equal("19_nachodka", man.state.GetCurrent(0).animation.name);
        // 0.6 s passes the 0.5 s event in 19_nachodka, which switches track 2 to govorit2.
        Play.Seconds(0.6f);
        Assert.Equal("govorit2", man.state.GetCurrent(2).animation.name);

        Play.Seconds(0.5f + BLACKOUT + 0.3f);  // the end of the find: the next chapter loads
        Assert.Equal(11, ChaptersManager.getCurrentChapter);
        Assert.Equal(11, SavedData.lastPlayedChapter);
    }

    [Fact]
    public void ComplexBubbleAnswersOnceEverySelectorLandsJoinedWithAnd()
    {
        EngineHost.Reset();
        Play.MainCamera();
        var complex = new GameObject("Choice").AddComponent<ComplexSpeechBubbleScene20>();
        // Two selectors with two options each; an option's trigger event marks its selector as
        // landed on that option.
        var options = new[] { "First", "Second" }.Select(n => new ComplexSpeechBubbleScene20.SelectionOptionsData
        {
            selector = Fill(Bubble<SpeechBubbleController>(n, complex.transform, 0).gameObject.AddComponent<DraggableObject>()),
            optionsData = new[] { n + "Moon", n + "Sun" }.Select(t => new ComplexSpeechBubbleScene20.SelectionOptionsData.OptionData
                { onTriggerEnterEventLaucher = Fill(Child(t, complex.transform).AddComponent<OnTriggerEnterEvent>()) }).ToArray()
        }).ToArray();
        Set(complex, "selectionOptions", options);
        Set(complex, "ovalBubble", Bubble<SpeechBubbleController>("Oval", complex.transform, 6));
        // A frame passes so the objects have started before RunLogic is called.
        Play.Frames(1);
        string result = null;
        complex.RunLogic(r => result = r);

        // Second lands on Sun before First lands anywhere, so no answer is given yet.
        options[1].optionsData[1].onTriggerEnterEventLaucher.onTriggerEnter.Invoke();
        Assert.Null(result);  // the first selector has not landed yet
        options[0].optionsData[0].onTriggerEnterEventLaucher.onTriggerEnter.Invoke();
        // The answer joins the option names in selector order, not landing order, with AND between
        // them.
        Assert.Equal("FirstMoon AND SecondSun", result);
    }

    [Fact]
    public void Scene20EndsWithTheChosenMoonAndFadesToTheThankYouBubble()
    {
        World(11);
        // Russian is set first, so the thank-you text starts with the Russian data.
        SavedData.SetLanguage(SystemLanguage.Russian);
        Inactive("Scene20", out GameObject go);
        var scene = go.AddComponent<Scene20ScenarioController>();
        var fight = Skeleton("MoonSunBubble", go.transform);
        var text = Play.Skeleton(Child("ThankYouText", go.transform), Play.Data(1f, "show"));
        var assets = new Dictionary<SystemLanguage, SkeletonDataAsset>();
        // The localization entry is a private nested type, so entries are made by reflection:
        // English at index 0 and Russian at 1, each with its own data asset holding a show
        // animation.
        Type localized = typeof(Scene20ScenarioController).GetNestedType("LocalizedSkeletonData", BindingFlags.NonPublic);
        Array localization = Array.CreateInstance(localized, 2);
        foreach (var language in new[] { SystemLanguage.English, SystemLanguage.Russian })
        {
            assets[language] = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            assets[language].skeletonData = Play.Data(1f, "show");
            object entry = Activator.CreateInstance(localized);
            Set(entry, "language", language);
            Set(entry, "skeletonData", assets[language]);
            localization.SetValue(entry, language == SystemLanguage.English ? 0 : 1);
        }
        Set(scene, "thankYouTextLocalization", localization);
        Set(scene, "thankYouText", text);
        Set(scene, "moonSunBubble", fight);

        // The ending: petroglyph, ships that fade out, the thank-you bubble.
        var end = go.AddComponent<Scene20EndGameAnimation>();
        end.petroglifSkeleton = Skeleton("Petroglif", go.transform);
        end.petroglifSkeleton.gameObject.AddComponent<SpineColorHolderMono>();
        end.petroglifAlphaAnimation = end.petroglifSkeleton.gameObject.AddComponent<Valrerex.AlphaColorAnimation>();
        end.petroglifAlphaAnimation.animationTime = 0.5f;
        end.petroglifTransform = end.petroglifSkeleton.transform;
        end.moonSelectedAnim = "petroglif_moon";
        end.sunSelectedAnim = "petroglif_sun";
        // Each ship skeleton gets a SpineColorHolderMono so the fade can change its alpha; the
        // scene refers to the skeletons, the ending to the holders.
        var ships = new[] { "SunShip", "MoonShip" }.Select(n => Skeleton(n, go.transform).gameObject.AddComponent<SpineColorHolderMono>()).ToArray();
        Set(scene, "sunShip", ships[0].skeleton);
        Set(scene, "moonShip", ships[1].skeleton);
        end.sceneSkeletonsToFadeOut = ships;
        end.sceneObjectsColorAnimation = Child("ShipsFade", go.transform).AddComponent<Valrerex.AlphaColorAnimation>();
        end.sceneObjectsColorAnimation.fromAlpha = 1;
        end.sceneObjectsColorAnimation.toAlpha = 0;
        end.sceneObjectsColorAnimation.animationTime = 0.5f;
        // The petroglyph is moved from y -2 to y 1 along a linear curve.
        end.moveRange = new Vector3Range(new Vector3(0, -2, 0), new Vector3(0, 1, 0));
        end.moveParams = new FadeParamsBase(AnimationCurve.Linear(0, 0, 1, 1));
        end.delay = 0.2f;
        end.cameraAnimationTime = 3f;
        end.thankYouBubble = Bubble<SpeechBubbleController>("ThankYouBubble", go.transform, 0, 4);

        // The choice: one drag selector in the oval, dropped on the moon or the sun.
        var complex = Child("Choice", go.transform).AddComponent<ComplexSpeechBubbleScene20>();
        var selector = Bubble<SpeechBubbleController>("Selector", go.transform, 0, -3).gameObject;
        // World coordinates and a kinematic body: 2D trigger events need a Rigidbody2D, so
        // dropping the selector on a trigger collider raises that trigger's event.
        var drag = Fill(selector.AddComponent<DraggableObject>());
        Set(drag, "useWorldPosition", true);
        selector.AddComponent<Rigidbody2D>().isKinematic = true;
        // Moon at x -3 and Sun at x 3; the object names become the results Moon and Sun that the
        // logic unit's branches match.
        var targets = new[] { "Moon", "Sun" }.Select((n, i) =>
        {
            var target = Child(n, go.transform, i == 0 ? -3 : 3, 0);
            target.AddComponent<BoxCollider2D>().isTrigger = true;
            return new ComplexSpeechBubbleScene20.SelectionOptionsData.OptionData
                { onTriggerEnterEventLaucher = Fill(target.AddComponent<OnTriggerEnterEvent>()), position = target.transform.position };
        }).ToArray();
        Set(complex, "selectionOptions", new[] { new ComplexSpeechBubbleScene20.SelectionOptionsData { selector = drag, optionsData = targets } });
        Set(complex, "ovalBubble", Bubble<SpeechBubbleController>("Oval", go.transform, 6, 6));
        Set(complex, "bubblesInOval", new[] { selector.GetComponent<SpeechBubbleController>() });

        // The run goes fight, camera, ask and choose; the result picks moon or sun, both then go
        // to peace, which ends the branch.
        var builder = Builder(go,
            Anim("fight", fight, "boryatsya"),
            Do("camera", end.StartCameraAnimations),
            Do("ask", complex.PlayShowThenIdleAnimations),
            Logic("choose", complex, "Moon>moon", "Sun>sun"),
            Do("sun", end.SunSelected, "peace"),
            Do("moon", end.MoonSelected, "peace"),
            Do("peace", scene.UnlockPeacemakerAchievement, "NONE"));
        Set(scene, "scenarioBuilder", builder);
        Fill(scene);
        go.SetActive(true);

        // The text's data is chosen from the saved language when the scene starts.
        Assert.Same(assets[SystemLanguage.Russian], text.skeletonDataAsset);
        text.state.SetAnimation(0, "show", true);
        SavedData.SetLanguage(SystemLanguage.English);  // changed while the text shows
        // After the 1 s show animation the text switches to the English data and keeps show
        // looping.
        Play.Seconds(1.1f);
        Assert.Same(assets[SystemLanguage.English], text.skeletonDataAsset);
        Assert.True(text.state.GetCurrent(0).loop);

        Vector3 moon = targets[0].position;
        // Press over the selector, move to the moon and hold for three frames, then release, so
        // press, move and release fall in separate frames.
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(selector.transform.position));
        EngineHost.SetMouseButton(0, true);
        Play.Frames(1);
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(moon));
        Play.Frames(3);
        EngineHost.SetMouseButton(0, false);
        Play.Frames(1);
        // Dropped on the moon, the selector snaps to that option's position.
        Assert.Equal(moon, selector.transform.position);
        Assert.Equal(100.0, Social.reportedProgress["PEACEMAKER_OF_TWO_WORLDS_ACHIEVEMENT_ID"]);

        // 0.3 s after the choice, the petroglyph plays the moon animation.
        Play.Seconds(0.3f);
        Assert.True(end.petroglifSkeleton.state.IsThisAnimationPlayingOnAnyTrack("petroglif_moon"));
        Play.Seconds(2f);
        // The ships have faded out and been hidden, while the thank-you bubble has not started
        // yet.
        Assert.All(ships, ship => Assert.False(ship.gameObject.activeSelf));
        Assert.Null(end.thankYouBubble.animationState.GetCurrent(0));
        Play.Seconds(0.5f);  // the move ends with the camera's 3 s
        // The move has reached the end of its range.
        Assert.Equal(new Vector3(0, 1, 0), end.petroglifTransform.localPosition);
        Assert.Equal("fade_in", end.thankYouBubble.animationState.GetCurrent(0).animation.name);
    }

    /// <summary>An object tagged Interactive that only has the interface: a tap renames it.</summary>
    static InteractiveObjWithUnityEvent Shell(Transform parent)
    {
        GameObject go = Child("Shell", parent, 4, 4);
        go.tag = "Interactive";
        go.AddComponent<BoxCollider2D>();
        var shell = Fill(go.AddComponent<InteractiveObjWithUnityEvent>());
        shell.actionOnInteraction.AddListener(() => go.name = "tapped");
        return shell;
    }

    [Fact]
    public void SelfUpdatingScenarioTellsATappedInteractiveObject()
    {
        EngineHost.Reset();
        Play.MainCamera();
        // Only this controller is present, so the tap is handled by its own per-frame update.
        new GameObject("Scenario").AddComponent<ScenarionControllerWithSelfUpdate>();
        InteractiveObjWithUnityEvent shell = Shell(null);
        Play.Tap(shell.transform.position);
        Assert.Equal("tapped", shell.name);
    }

    /// <summary>
    /// Press at from, move to to, hold for three frames and release, each step in its own frame so
    /// the drag code sees press, move and release apart.
    /// </summary>
    static void Drag(Vector3 from, Vector3 to)
    {
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(from));
        EngineHost.SetMouseButton(0, true);
        Play.Frames(1);
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(to));
        Play.Frames(3);
        EngineHost.SetMouseButton(0, false);
        Play.Frames(1);
    }

    [Fact]
    public void Scene18LeadsFromTheHollowThroughTheTrunkAndTheMazeToTheNextChapter()
    {
        // Chapter 9 is loaded and 10 registered, so leaving the maze has a chapter to load.
        World(9);
        Inactive("Scene18", out GameObject go);
        var scene = go.AddComponent<Scene18ScenarioController>();
        scene.sceneBubbles = go.AddComponent<SceneBubblesController>();
        scene.inHollow = Child("Hollow", go.transform).AddComponent<ScenarioInHollowScene18>();
        // The hollow man's animation carries an event at 0.8 s, which the test waits for before
        // the blackout.
        scene.inHollow.man = Skeleton("Man", scene.inHollow.transform, "18_duplo zatemnenie_10k@0.8");
        InteractiveObjWithUnityEvent shell = Shell(scene.inHollow.transform);

        // Trunk and maze start inactive; the scene turns them on one after another.
        var trunk = Inactive("Trunk", out GameObject trunkGo, go.transform).AddComponent<ScenarioInTreeTrunkScene18>();
        trunk.man = Skeleton("Man", trunk.transform);
        trunk.treeTrunk = Skeleton("Trunk", trunk.transform);
        trunk.treeTrunkBackground = Skeleton("TrunkBackground", trunk.transform);
        trunk.arrowDownWithTail = Bubble<SpeechBubbleController>("Arrow", trunk.transform, 0, -2);
        scene.inTreeTrunk = trunk;

        var maze = Inactive("Labyrinth", out GameObject mazeGo, go.transform).AddComponent<ScenarioInLabyrinth18>();
        GameObject mazeObjects = Child("Maze", maze.transform);
        maze.manCharacter = Skeleton("Man", mazeObjects.transform);
        GameObject man = maze.manCharacter.gameObject;
        man.AddComponent<BoxCollider2D>();
        Rigidbody2D body = man.AddComponent<Rigidbody2D>();
        body.gravityScale = 0;
        GameObject selection = Child("Selection", man.transform);
        selection.transform.localPosition = new Vector3(0, 0, -1);
        selection.AddComponent<BoxCollider2D>();
        // The forest lies to the right, the lake to the left, the tent above and the way out
        // below; each collider goes into a field such as forestCollider or labyrinthExit.
        var exits = new Dictionary<string, Vector3> { { "Forest", new Vector3(5, 0) }, { "Lake", new Vector3(-5, 0) }, { "Tent", new Vector3(0, 5) }, { "Exit", new Vector3(0, -4) } };
        foreach (var exit in exits)
            Set(maze, exit.Key == "Exit" ? "labyrinthExit" : exit.Key.ToLower() + "Collider",
                Child(exit.Key, mazeObjects.transform, exit.Value.x, exit.Value.y).AddComponent<BoxCollider2D>());
        var sides = new Dictionary<string, SkeletonAnimation>();
        // Each side scene is an inactive object with its own hero and a one-animation scenario,
        // 18_forest and the like.
        foreach (string side in new[] { "Forest", "Lake", "Tent" })
        {
            Inactive(side + "Scene", out GameObject sideGo, maze.transform);
            sides[side] = Skeleton("Man", sideGo.transform, "18_" + side.ToLower());
            Set(maze, "manCharacterIn" + side, sides[side]);
            Set(maze, side.ToLower() + "Scenario", Builder(sideGo, Anim("walk", sides[side], "18_" + side.ToLower())));
        }
        Set(maze, "manCharacterRb", body);
        Set(maze, "manSelectionCollider", selection);
        Set(maze, "labyrinthObjectsParent", mazeObjects);
        maze.manIdle = "idle";
        maze.manSelectedInLabyrinth = "18_tashit";
        // Where the hero stands after coming back from the forest; the test later asserts (2, 0,
        // 0).
        maze.posAfterForest = new Vector2(2, 0);
        Fill(maze);
        scene.inLabyrinth = maze;
        Fill(scene);
        go.SetActive(true);

        Play.Tap(shell.transform.position);
        Assert.Equal("tapped", shell.name);
        Play.Seconds(0.8f + BLACKOUT);  // the hollow's blackout event, then the trunk
        Assert.False(scene.inHollow.gameObject.activeSelf);
        Assert.True(trunkGo.activeSelf);
        Play.Seconds(1f);  // the trunk animation ends with the arrow bubble
        Assert.Equal("fade_in", trunk.arrowDownWithTail.animationState.GetCurrent(0).animation.name);
        // Tapping the arrow leads through a blackout to the maze: the trunk is hidden and the maze
        // shown.
        Play.Tap(trunk.arrowDownWithTail.transform.position);
        Play.Seconds(BLACKOUT + 0.1f);
        Assert.False(trunkGo.activeSelf);
        Assert.True(mazeGo.activeSelf);

        Drag(man.transform.position, exits["Forest"]);  // the hero is dragged into the forest
        // Dropped on the forest exit, the maze hero is back on idle.
        Assert.Equal("idle", maze.manCharacter.state.GetCurrent(0).animation.name);
        // After the blackout the maze objects are hidden, the forest scenario plays and the main
        // background is hidden.
        Play.Seconds(BLACKOUT + 0.1f);
        Assert.False(mazeObjects.activeSelf);
        Assert.Equal("18_forest", sides["Forest"].state.GetCurrent(0).animation.name);
        Assert.False(((BackgroundController)BackgroundInstances.mainInstance).gameObject.activeSelf);
        Play.Seconds(1f + BLACKOUT + 0.1f);  // and comes back beside it
        Assert.True(mazeObjects.activeSelf);
        Assert.False(sides["Forest"].transform.parent.gameObject.activeSelf);
        Assert.Equal(new Vector3(2, 0, 0), man.transform.position);
        Assert.True(((BackgroundController)BackgroundInstances.mainInstance).gameObject.activeSelf);

        // Dragging to the way out completes chapter 9, so chapter 10, registered by World, loads
        // and is saved.
        Drag(man.transform.position, exits["Exit"]);
        Play.Seconds(BLACKOUT + 0.2f);
        Assert.Equal(10, ChaptersManager.getCurrentChapter);
        Assert.Equal(10, SavedData.lastPlayedChapter);
    }
}
