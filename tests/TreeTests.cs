/*
 * Plays chapters 6 to 8 through their scenario parts on a tree scene built in code. Tree resets
 * the game's statics, creates the menu services, builds the chapter prefab and one prefab per
 * branch, registers them as resources and loads the requested chapter. Tests then move the
 * SceneController on by tapping bubbles with Choose, which first waits through Offers until each
 * bubble is visible and clickable, or jump ahead with Skip. They check the active part, the saved
 * chapter and which branch controllers are children of the tree. Fill and Blank give every unset
 * serialized field a fresh blank value, so the scripts never meet a null reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Play;
using Part = SceneController.EScenarioPart;

/// <summary>Chapters 6 to 8: the tree (scenes 10 to 17), its branches and the ship.</summary>
[Collection("Engine")]
public class TreeTests
{
    /// <summary>
    /// The key under which the curious achievement's progress appears in Social.reportedProgress.
    /// </summary>
    const string Curious = "ACHIEVEMENT_ID_PLACEHOLDER";
    /// <summary>
    /// Parallel to Branches: entry i is written into the chapter prefab's chapterObjects as the
    /// unloadAfterScenarioPart of branch i. Branch8 and Branch9 share SCENE17_IN_SHIP, and Ship
    /// takes NONE.
    /// </summary>
    static readonly string[] Branches = { "Branch1", "Branch2", "Branch3", "Branch4", "Branch6", "Branch8", "Branch9", "Ship" };
    static readonly Part[] UnloadAfter = { Part.JUST_CLIMBED_TO_THE_THIRD_BRANCH, Part.JUST_CLIMBED_4Branch, Part.BRANCH6_JUST_CAME,
        Part.BRANCH8_JUST_CAME, Part.BRANCH9_JUST_CAME, Part.SCENE17_IN_SHIP, Part.SCENE17_IN_SHIP, Part.NONE };

    [Fact]
    public void Branch1_LandsTalksToTheStarAndClimbsToBranch2()
    {
        EngineHost.Reset();
        SceneController tree = Tree(6);
        // The rocket sound plays from the landing; the first tap stops it and clears
        // SoundConstants.rocketSound.
        Assert.True(SoundConstants.rocketSound.isPlaying);

        Choose(tree.leftArrowBubble);
        Assert.Null(SoundConstants.rocketSound);
        Assert.Equal(Part.LEFT_ARROW_CLICKED_AFTER_LANDING, tree.activeScenario);
        Choose(tree.handUpBubble, tree.gearBubble, tree.upArrowBubble);
        Assert.Equal(Part.MOVING_BY_STAIRS, tree.activeScenario);
        // Branch3's controller is already loaded by the time the stairs part is active.
        Assert.NotNull(Loaded<BranchThreeScenario_Scene12>(tree));

        // Offers only waits for the arrow without tapping it, and waiting alone brings the tree to
        // the second branch.
        Assert.True(Offers(tree.rightArrow));
        Assert.Equal(Part.JUST_CLIMBED_TO_THE_SECOND_BRANCH, tree.activeScenario);
        Assert.True(tree.bubbleStarClickable.isActive);
    }

    [Fact]
    public void Branch2_LooksIntoTheHouseAndCompletesChapter6()
    {
        EngineHost.Reset();
        SceneController tree = Tree(6);
        // Waiting for the first bubble lets the chapter's opening finish before Skip jumps ahead.
        Assert.True(Offers(tree.leftArrowBubble));
        Skip(tree, Part.JUST_CLIMBED_TO_THE_SECOND_BRANCH);

        Choose(tree.rightArrow);
        Assert.Equal(Part.MOVING_TO_HOUSE_BRANCH_2, tree.activeScenario);
        Choose(tree.arrowToHouse, tree.handUpBubble, tree.gearBubble, tree.upArrowBubble);

        Assert.True(Offers(tree.bubbleStarClickable));
        Assert.Equal(Part.JUST_CLIMBED_TO_THE_THIRD_BRANCH, tree.activeScenario);
        // Reaching the third branch completes chapter 6, so both the current and the saved chapter
        // become 7.
        Assert.Equal(7, ChaptersManager.getCurrentChapter);
        Assert.Equal(7, SavedData.lastPlayedChapter);
        // Two seconds later Branch2's controller is no longer among the tree's children.
        Play.Seconds(2);
        Assert.Null(Loaded<SecondBranchScenarioController>(tree));
    }

    [Fact]
    public void Branch3_PicksTheBushAndClimbsTheAntlersToBranch4()
    {
        EngineHost.Reset();
        SceneController tree = Tree(7);

        Choose(tree.leftArrowBubble);
        Assert.True(Offers(tree.eyeBubble));
        Assert.Equal(Part.STANDING_NEAR_DEERS, tree.activeScenario);
        // Each tap waits for its bubble, so this chain is also the order in which the part offers
        // them.
        Choose(tree.eyeBubble, tree.leftArrowBubble, tree.eyeBubble, tree.handBubble, tree.arrowRightWithTail, tree.upArrowBubble);

        Assert.True(Offers(tree.bubbleStarClickable));
        Assert.Equal(Part.JUST_CLIMBED_4Branch, tree.activeScenario);
        // Branch6 is loaded ahead of time once the fourth branch is reached.
        Assert.NotNull(Loaded<BranchSixScenario_Scene14>(tree));
    }

    [Fact]
    public void Branch4_RidesUpWithTheStarAndCompletesChapter7()
    {
        EngineHost.Reset();
        SceneController tree = Tree(7);
        Skip(tree, Part.JUST_CLIMBED_4Branch);

        Choose(tree.leftArrowBubble);
        Assert.True(Offers(tree.eyeBubble));
        Assert.Equal(Part.BRANCH4_STANDING_UNDER_BEARS, tree.activeScenario);
        Choose(tree.leftArrowBubble, tree.handUpBubble, tree.upArrowBubble, tree.gearBubble);

        Assert.True(Offers(tree.handUpBubble));
        Assert.Equal(Part.BRANCH6_JUST_CAME, tree.activeScenario);
        // Reaching Branch6 completes chapter 7 and saves 8, and Branch9 is already loaded.
        Assert.Equal(8, SavedData.lastPlayedChapter);
        Assert.NotNull(Loaded<Branch9Scenario_Scene16>(tree));
    }

    [Fact]
    public void Branch6_RidesTheDogsAndIsFishedUpToBranch8()
    {
        EngineHost.Reset();
        SceneController tree = Tree(8);

        // Chapter 8 starts at Branch6, and this first tap leaves the part unchanged.
        Choose(tree.handUpBubble);
        Assert.Equal(Part.BRANCH6_JUST_CAME, tree.activeScenario);
        Choose(tree.arrowRightWithTail, tree.gearBubble, tree.handBubble);

        Assert.True(Offers(tree.bubbleStarClickable));
        Assert.Equal(Part.BRANCH8_JUST_CAME, tree.activeScenario);
    }

    [Fact]
    public void Branch8_SwingsWithTheStarsUpToBranch9()
    {
        EngineHost.Reset();
        SceneController tree = Tree(8);
        Skip(tree, Part.BRANCH8_JUST_CAME);

        Choose(tree.leftArrowBubble);
        Assert.True(Offers(tree.handBubble));
        Assert.Equal(Part.BRANCH8_POINT2, tree.activeScenario);
        Choose(tree.leftArrowBubble, tree.handUpBubble, tree.gearBubble);
        // backgroundMusic is private to SoundManager, so it is read by reflection; before the lid
        // throw it plays at MUSIC_SOUND_LVL.
        var music = (AudioSource)typeof(SoundManager).GetField("backgroundMusic", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SoundManager.instance);
        Assert.Equal(SoundManager.MUSIC_SOUND_LVL, music.volume);

        // The lid throw plays its sound from the shipped sound data and fades the tree music out.
        string log = Play.Logged(() =>
        {
            Choose(tree.upArrowBubble);
            Assert.True(Offers(tree.eyeBubble));
        });
        // Any exception written to the log while the sound played would appear here, and the music
        // has been faded to zero.
        Assert.DoesNotContain("Exception", log);
        Assert.Equal(0, music.volume);
        Assert.Equal(Part.BRANCH9_JUST_CAME, tree.activeScenario);
    }

    [Fact]
    public void Branch9_CallsTheSunAndTheMoonAndIsLiftedIntoTheShip()
    {
        EngineHost.Reset();
        SceneController tree = Tree(8);
        Skip(tree, Part.BRANCH9_JUST_CAME);
        // The sun and moon bubbles belong to the branch controller, not to the tree.
        var branch = Loaded<Branch9Scenario_Scene16>(tree);

        Choose(tree.leftArrowBubble);
        Assert.True(Offers(branch.sunBubble));
        Assert.Equal(Part.BRANCH9_SUN_POINT2, tree.activeScenario);
        Choose(branch.sunBubble, tree.rightArrow, tree.rightArrow, branch.moonBubble, tree.leftArrowBubble);
        Assert.True(branch.sun.gameObject.activeSelf && branch.moon.gameObject.activeSelf);

        // Three seconds later the hero is in the ship and the tree's objects have been destroyed,
        // which Unity's bool conversion reports as false.
        Play.Seconds(3);
        Assert.Equal(Part.SCENE17_IN_SHIP, tree.activeScenario);
        Assert.False(tree.objectsOnTree);
        Assert.NotNull(Loaded<Scene17Controller_InShip>(tree));
    }

    [Fact]
    public void Ship_TellsTheStoryOnceAndCompletesChapter8()
    {
        EngineHost.Reset();
        SceneController tree = Tree(8);
        Skip(tree, Part.BRANCH9_JUST_CAME);
        int stories = 0;
        // Counts each start of the 17_rasskaz animation on any of the hero's tracks, to show that
        // the story is told once.
        tree.manInRocket.state.Start += (state, track) => { if (state.GetCurrent(track).animation.name == "17_rasskaz") stories++; };
        // The next chapter's resource is registered so that completing chapter 8 has a Chapter_9
        // to load.
        EngineHost.SetResource("Chapters/Chapter_9", new GameObject("Chapter_9"));

        tree.HideActiveBubbles();
        // Starts the ship scene directly, and Loaded then waits two seconds for the Ship branch to
        // appear.
        tree.Activate17Scene();
        var ship = Loaded<Scene17Controller_InShip>(tree, 2);
        // The moon rests on the bottom track, below its story reaction on track 1.
        Assert.Equal("geroi_v_ribe", ship.moon.state.GetCurrent(0)?.animation.name);
        Assert.True(ship.moon.state.GetCurrent(0).loop);
        Assert.Null(ship.moon.state.GetCurrent(2));
        Choose(ship.arrowDownWithTail);
        // Two seconds after the tap the story has played once, 9 is saved, the tree has been
        // destroyed and a Chapter_9 instance exists.
        Play.Seconds(2);

        Assert.Equal(1, stories);
        Assert.Equal(9, SavedData.lastPlayedChapter);
        Assert.False(tree);
        Assert.NotNull(GameObject.Find("Chapter_9(Clone)"));
    }

    [Theory]
    [InlineData(6, Part.LANDED, "Branch1 Branch2")]
    [InlineData(7, Part.JUST_CLIMBED_TO_THE_THIRD_BRANCH, "Branch2 Branch3 Branch4")]
    [InlineData(8, Part.BRANCH6_JUST_CAME, "Branch4 Branch6 Branch8 Branch9")]
    public void EachChapterStartsAtItsOwnBranch(int chapter, Part first, string loaded)
    {
        EngineHost.Reset();
        SceneController tree = Tree(chapter);
        // After 1.2 s each chapter sits at its first part with exactly its own branches loaded.
        // The names are sorted, stripped of (Clone) and joined by spaces, so chapter 7 gives
        // Branch2 Branch3 Branch4.
        Play.Seconds(1.2f);

        Assert.Equal(first, tree.activeScenario);
        Assert.Equal(loaded, string.Join(" ", Children(tree).Select(c => c.name.Replace("(Clone)", "")).OrderBy(n => n)));
        // From chapter 7 on the hero is opaque from the start, but for the slots animated apart.
        Assert.Equal(chapter == 6 ? 0 : 1, tree.manInRocket.skeleton.FindSlot("ruka").a);
        // The veki slot stays transparent, and the root bone keeps its 0.23 x scale in every
        // chapter.
        Assert.Equal(0, tree.manInRocket.skeleton.FindSlot("veki").a);
        Assert.Equal(0.23f, tree.manInRocket.skeleton.FindBone("root").scaleX);
    }

    [Fact]
    public void BranchesUnloadOnceTheirScenarioPartIsReached()
    {
        EngineHost.Reset();
        SceneController tree = Tree(6);

        // Parts are set directly, and two frames after each change let the tree load and unload
        // its branches. Reaching the third branch drops Branch1 and keeps Branch2.
        tree.ChangeActiveScenario(Part.JUST_CLIMBED_TO_THE_SECOND_BRANCH);
        Play.Frames(2);
        Assert.NotNull(Loaded<FirstBrancheController>(tree));

        tree.ChangeActiveScenario(Part.JUST_CLIMBED_TO_THE_THIRD_BRANCH);
        Play.Frames(2);
        Assert.Null(Loaded<FirstBrancheController>(tree));
        Assert.NotNull(Loaded<SecondBranchScenarioController>(tree));

        // Reaching Branch6 drops Branch2 and Branch3 together and leaves Branch6 loaded.
        tree.ChangeActiveScenario(Part.BRANCH6_JUST_CAME);
        Play.Frames(2);
        Assert.Null(Loaded<SecondBranchScenarioController>(tree));
        Assert.Null(Loaded<BranchThreeScenario_Scene12>(tree));
        Assert.NotNull(Loaded<BranchSixScenario_Scene14>(tree));
    }

    [Fact]
    public void TheHeroFacesTheWayAskedWithTheBoneScaleOverride()
    {
        EngineHost.Reset();
        SceneController tree = Tree(7);
        Spine.Bone bone = tree.boneToRotateMainCharacter;

        Play.Frames(2);
        // The turning bone is mirrored in the setup pose, so an override of -1 makes its world
        // scale positive. Tapping left sets the override to 1 and, after a frame, gives a negative
        // world scale.
        Assert.Equal(-1, bone.scaleXOverride);
        Assert.True(bone.WorldScaleX > 0);

        Choose(tree.leftArrowBubble);
        Assert.Equal(1, bone.scaleXOverride);
        Assert.True(Offers(tree.eyeBubble));
        Play.Frames(1);
        Assert.Equal(Part.STANDING_NEAR_DEERS, tree.activeScenario);
        Assert.True(bone.WorldScaleX < 0);

        // Turning only the bone named golova leaves the body bone's override as it was.
        tree.SetLookDirectionForMainCharacter(false, true, "golova");
        Play.Frames(1);
        Assert.True(tree.headBoneOfMainCharacter.WorldScaleX < 0);
        Assert.Equal(1, bone.scaleXOverride);

        // Under a mirrored parent, facing right still gives the bone a positive world scale.
        bone.Parent.scaleX = -bone.Parent.scaleX;
        // World transforms are recomputed before and after the call, so both the mirrored parent
        // and the new facing are taken into account.
        tree.manInRocket.skeleton.UpdateWorldTransform();
        tree.SetLookDirectionForMainCharacter(true, bone);
        tree.manInRocket.skeleton.UpdateWorldTransform();
        Assert.True(bone.WorldScaleX > 0);
    }

    [Fact]
    public void ATapOnAnInteractiveObjectGoesToItsHandler()
    {
        EngineHost.Reset();
        SceneController tree = Tree(8);
        var branch = Loaded<BranchEightScenario_Scene15>(tree);
        // Built with the Interactive tag, a collider at (0, -3) and a UnityEvent wired to the
        // branch's ErmineInHoleInteractive handler.
        var ermineInHole = new GameObject("ErmineInHole") { tag = "Interactive" };
        ermineInHole.transform.position = new Vector3(0, -3, 0);
        ermineInHole.AddComponent<BoxCollider2D>();
        var interactive = ermineInHole.AddComponent<InteractiveObjWithUnityEvent>();
        interactive.actionOnInteraction = new UnityEngine.Events.UnityEvent();
        interactive.actionOnInteraction.AddListener(branch.ErmineInHoleInteractive);

        Play.Tap(ermineInHole.transform.position);

        // The handler plays morda_action on track 1 of the ermine and leaves the scenario part
        // unchanged.
        Assert.Equal("morda_action", branch.ermine.state.GetCurrent(1).animation.name);
        Assert.Equal(Part.BRANCH6_JUST_CAME, tree.activeScenario);
    }

    [Fact]
    public void TheCuriousAchievementUnlocksAfterFourDistinctPartsAcrossSessions()
    {
        EngineHost.Reset();
        SceneController tree = Tree(6);
        // The four calls name only three distinct parts, because 12_to4ka2_3 repeats, so nothing
        // is reported yet.
        foreach (string part in new[] { "11_to4ka2_3", "12_to4ka2_3", "12_to4ka2_3", "13_to4ka1_2" })
            tree.EvaluateAchievement(part);
        Assert.False(Social.reportedProgress.ContainsKey(Curious));

        // The count survives loading chapter 8 into a new SceneController, and the fourth distinct
        // part reports 100.
        ChaptersManager.LoadChapter(8);
        Play.Frames(6);
        tree = UnityEngine.Object.FindObjectOfType<SceneController>();
        tree.EvaluateAchievement("15_to4ka3_4");
        Assert.Equal(100, Social.reportedProgress[Curious]);

        // Once the progress is set back to 0, a further part does not report it again.
        Social.ReportProgress(Curious, 0, null);
        tree.EvaluateAchievement("16_other");
        Assert.Equal(0, Social.reportedProgress[Curious]);
    }

    // ---- what the engine holds: the menu's services, the tree prefab and the branch prefabs ----

    static SceneController Tree(int chapter)
    {
        // Clears statics kept from earlier tests, such as the black-out effect the holder would
        // otherwise keep.
        Play.ResetGameStatics();

        // Bubble positions restart at x = -8 for each tree.
        bubbleCount = 0;
        Camera camera = Play.MainCamera();
        Backgrounds(camera);
        var menu = new GameObject("Menu");
        menu.AddComponent<MeshRenderer>();
        // The menu's black-out is registered with a 0.2 s time, so chapter loads pass quickly.
        var blackout = menu.AddComponent<ColorAnimation>();
        blackout.animationTime = 0.2f;
        SceneBlackOutInstanceHolder.SetBlackOutEffect(blackout);
        menu.AddComponent<ChaptersManager>().Init();
        IAPController.Init();
        Native.PlayServices.Init();
        // One frame after the services start, the full version is marked as paid, before any
        // chapter loads.
        EngineHost.Frame(Play.DT);
        StoreStandIn.MarkPaidForTest("full_version_product");

        // Every prefab is registered as a resource before LoadChapter asks for it.
        ChapterPrefab(camera);
        Branch<FirstBrancheController>("Branch1");
        Branch<SecondBranchScenarioController>("Branch2");
        // Branch3 gets the camera and man animation names of its start plus a deer skeleton,
        // Branch4 gets a star, Branch6 gets its start names, and Branch8 gets two star skeletons
        // sharing one data set.
        Branch<BranchThreeScenario_Scene12>("Branch3", b =>
        {
            Set(b, "cameraAnimationName", "12_start");
            Set(b, "manAnimation", "12_start");
            b.deer1 = Skeleton(b, "deer1", Play.Data(1f, "roga_lestniza 12_lesenka@0.5"));
        });
        Branch<BranchFourScenario_Scene13>("Branch4", b => b.star = Skeleton(b, "star", Play.Data(1f, "13_poka man@0.5")));
        Branch<BranchSixScenario_Scene14>("Branch6", b =>
        {
            Set(b, "cameraAnimationName", "14_start");
            Set(b, "manAnimation", "14_start");
        });
        Branch<BranchEightScenario_Scene15>("Branch8", b =>
        {
            var stars = Play.Data(1f, "15_idle_ka4eli 15_s_ka4elei@0.5", "15_s_ka4elei 15_ostanovka_ka4elei@0.5", "15_ka4eli_vverh 15_ka4eli_vverh@0.5");
            b.star3 = Skeleton(b, "star3", stars);
            b.star4 = Skeleton(b, "star4", stars);
        });
        Branch<Branch9Scenario_Scene16>("Branch9");
        Branch<Scene17Controller_InShip>("Ship");

        // Six frames let the chapter load before its SceneController is looked up.
        ChaptersManager.LoadChapter(chapter);
        Play.Frames(6);
        return UnityEngine.Object.FindObjectOfType<SceneController>();
    }

    static void ChapterPrefab(Camera camera)
    {
        var root = new GameObject("Chapter_6");
        // The root is built inactive so its scripts wake only after all fields are set, and it is
        // activated once registered.
        root.SetActive(false);
        var cameraAnimation = root.AddComponent<CameraAnimation>();
        Set(cameraAnimation, "cameraComponent", camera);
        // Each camera animation lasts 0.3 s and moves from the camera's position to that same
        // position, so the camera stays put.
        cameraAnimation.cameraAnimationsData = new[] { "12_start", "14_start", "15_na_kriu4ke", "15_ka4eli_vverh" }
            .Select(n => new CameraAnimation.AnimationData { animationName = n, time = 0.3f, moveFrom = camera.transform.position, moveTo = camera.transform.position })
            .ToList();

        var tree = root.AddComponent<SceneController>();
        tree.eyeBlinkDelay = new RandomFloat(2, 3);
        tree.boneNameToRotateCharacter = "povorot";
        tree.headBoneName = "golova";
        // chapterObjects is filled through JsonUtility with one entry per branch, the UnloadAfter
        // part written as its integer value. For example, the first entry names Branch1 with the
        // third-branch part.
        Set(tree, "chapterObjects", Branches.Select((b, i) => JsonUtility.FromJson<ChapterObjectData10_17>(
            "{\"resourcesObjectName\":\"" + b + "\",\"unloadAfterScenarioPart\":" + (int)UnloadAfter[i] + "}")).ToArray());
        tree.objectsOnTree = Skeleton(Child(root.transform, "Tree").transform, "ObjectsOnTree", Play.Data(1f, "15_ka4eli_vverh brosok_krishki_sound@0.5"));

        // The hero's art faces left: his turning bone is mirrored in the setup pose.
        var man = Play.Data(1f, "polet2 vikhlop1_sound@0.5", "11_v_dom iz_doma@0.5", "17_zaglyanul 17_ztm@0.5");
        man.FindBone("root");
        man.FindBone("povorot").scaleX = -1;
        // The ruka and veki slots start at alpha 0 in the shared skeleton data.
        man.FindSlot("ruka").a = 0;
        man.FindSlot("veki").a = 0;
        tree.manInRocket = Skeleton(root.transform, "Man", man);
        // CustomSkin and then the controller itself get blank values for their remaining fields;
        // manInRocket and objectsOnTree are no longer null, so they are kept.
        Fill(tree.manInRocket.gameObject.AddComponent<CustomSkin>(), tree.manInRocket.transform);
        Fill(tree, root.transform);

        // Registered under Chapters/Chapter_6 and activated only afterwards.
        EngineHost.SetResource("Chapters/Chapter_6", root);
        root.SetActive(true);
    }

    /// <summary>
    /// Builds one branch prefab: an inactive root holding controller T, optional setup and blank
    /// fields, registered under CHAPTERS_OBJECTS_FOLDER plus the same name that chapterObjects
    /// refers to.
    /// </summary>
    static void Branch<T>(string name, Action<T> set = null) where T : BaseScenario10_17Controller
    {
        var root = new GameObject(name);
        root.SetActive(false);
        T branch = root.AddComponent<T>();
        // set runs before Fill, so any field it assigns is kept.
        set?.Invoke(branch);
        Fill(branch, root.transform);
        EngineHost.SetResource(ChaptersManager.CHAPTERS_OBJECTS_FOLDER + name, root);
        root.SetActive(true);
    }

    static void Backgrounds(Camera camera)
    {
        // Each background is a child named after the holder field it fills, and Init runs only
        // after both fields are set.
        var holder = new GameObject("Backgrounds").AddComponent<BackgroundInstances>();
        foreach (string field in new[] { "mainBackgroud", "rotatableBackground" })
        {
            var background = Child(holder.transform, field).AddComponent<BackgroundController>();
            background.myCamera = camera;
            Fill(background, background.transform);
            Set(holder, field, background);
        }
        holder.Init();
    }

    // ---- driving ----

    /// <summary>Hands the tree on to a later part, as the branch before it does once its bubbles are hidden.</summary>
    static void Skip(SceneController tree, Part part)
    {
        tree.HideActiveBubbles();
        tree.ChangeActiveScenario(part);
    }

    /// <summary>Waits until each bubble is offered, then taps it.</summary>
    static void Choose(params SpeechBubbleController[] bubbles)
    {
        foreach (SpeechBubbleController bubble in bubbles)
        {
            // A bubble not offered within 30 s fails the test with its name; otherwise it is
            // tapped at its position.
            Assert.True(Offers(bubble), bubble.name + " is not offered");
            Play.Tap(bubble.transform.position);
        }
    }

    static bool Offers(SpeechBubbleController bubble, float seconds = 30)
    {
        var collider = bubble.GetComponent<Collider2D>();
        // Steps frames of Play.DT until the bubble is active in the hierarchy with its collider
        // enabled, for at most seconds / DT frames, then reports that final state.
        for (int i = 0; i < seconds / Play.DT && !(bubble.gameObject.activeInHierarchy && collider.enabled); i++)
            EngineHost.Frame(Play.DT);
        return bubble.gameObject.activeInHierarchy && collider.enabled;
    }

    static T Loaded<T>(SceneController tree, float seconds = 0) where T : Component
    {
        // Advances the given seconds first, then returns the first child branch holding a T, or
        // null if none does.
        Play.Seconds(seconds);
        return Children(tree).Select(c => c.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    static IEnumerable<Transform> Children(SceneController tree)
    {
        // Only direct children carrying a branch controller count; other children of the tree are
        // skipped.
        return tree.transform.Cast<Transform>().Where(c => c.GetComponent<BaseScenario10_17Controller>() != null);
    }

    // ---- blank objects ----

    static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    static SkeletonAnimation Skeleton(Component owner, string name, Spine.SkeletonData data)
    {
        return Skeleton(owner.transform, name, data);
    }

    static SkeletonAnimation Skeleton(Transform parent, string name, Spine.SkeletonData data)
    {
        return Play.Skeleton(Child(parent, name), data);
    }

    /// <summary>
    /// Counts the bubbles made since the last Tree call and spaces their positions.
    /// </summary>
    static int bubbleCount;

    static SpeechBubbleController Bubble(Transform parent, string name)
    {
        GameObject go = Child(parent, name);
        go.tag = SpeechBubbleController.BUBBLE_TAG;
        // Bubbles sit 0.6 apart on a row at y = 4, starting from x = -8. That gap is wider than
        // their 0.5 colliders, so a tap hits one bubble; the third, for example, is at x = -6.8.
        go.transform.position = new Vector3(-8f + bubbleCount++ * 0.6f, 4f, 0f);
        var bubble = go.AddComponent<SpeechBubbleController>();
        // The renderer, collider and skeleton are private fields, so they are set by name.
        Set(bubble, "_renderer", go.AddComponent<MeshRenderer>());
        var collider = go.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(0.5f, 0.5f);
        Set(bubble, "_collider", collider);
        Set(bubble, "skeletonAnim", Play.Skeleton(go));
        // Each bubble is hidden at start and has no positions per scenario part.
        bubble.disableAtStart = true;
        bubble.scenarioPositions = new SpeechBubbleController.PositionAtScenarionPart[0];
        return bubble;
    }

    /// <summary>Gives the unset serialized fields of a game object blank values, as a prefab holds them.</summary>
    static void Fill(object target, Transform host)
    {
        // Walks the type and its base types while they belong to the game's assembly, so Unity's
        // own fields are left alone.
        for (Type t = target.GetType(); t != null && t.Assembly == typeof(SceneController).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only fields Unity would serialize that are still null get filled. Value-type
                // fields box to non-null and are never touched, and neither are readonly ones.
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && f.GetValue(target) == null)
                {
                    object value = Blank(f.FieldType, f.Name, host);
                    // When Blank returns null it makes no value for that type, and the field stays
                    // null.
                    if (value != null) f.SetValue(target, value);
                }
            }
    }

    static object Blank(Type type, string name, Transform host)
    {
        if (type == typeof(string)) return "";
        // Arrays and lists start empty, and a RandomFloat gets the range 1 to 2.
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (type == typeof(RandomFloat)) return new RandomFloat(1, 2);
        // Bubble fields get the full build from Bubble.
        if (type == typeof(SpeechBubbleController)) return Bubble(host, name);
        if (!typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            // Plain data is built only for [Serializable] game types, through a parameterless
            // constructor if there is one and uninitialised otherwise, and is then filled the same
            // way.
            if (type.Assembly != typeof(SceneController).Assembly || !type.IsDefined(typeof(SerializableAttribute), false)) return null;
            object data = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            Fill(data, host);
            return data;
        }
        // Abstract types, and Unity objects that are neither a GameObject nor a component, stay
        // null.
        if (type.IsAbstract || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) return null;
        // Any other reference gets a new child of host named after the field, and a component
        // added there is filled in turn with that child as its host.
        GameObject go = Child(host, name);
        if (type == typeof(GameObject)) return go;
        if (type == typeof(Transform)) return go.transform;
        if (type == typeof(SkeletonAnimation)) return Play.Skeleton(go);
        Component component = go.AddComponent(type);
        Fill(component, go.transform);
        return component;
    }

}
