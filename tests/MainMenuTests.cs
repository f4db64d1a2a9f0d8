/*
 * Tests drive the main menu through a headless engine: each test resets the engine, stores saved
 * progress in PlayerPrefs, builds the first scene from hand-made prefabs registered as resources,
 * then taps objects at their positions and advances time in seconds or frames. Private controller
 * state and fields are read and written by reflection. Console output is redirected into a
 * StringWriter, so each test can end by checking that no exception text was logged, and the exit
 * test can detect the quit call from the logged text. Tests that restart point PlayerPrefs at a
 * per-instance temp file, so saved values outlive EngineHost.Reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Play;

/// <summary>The main menu, started as the first scene starts it (GameInit builds the background and
/// the menu from their prefabs) and driven by taps, keys and frames.</summary>
[Collection("Engine")]
public class MainMenuTests : IDisposable
{
    /// <summary>
    /// Reflection flags reaching private and static members of the game's types; Fill strips Static
    /// to walk instance fields only.
    /// </summary>
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Captured before the constructor redirects output, so Dispose can put the real console back.
    /// </summary>
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// A fresh GUID per test-class instance keeps each test's saved prefs apart; Dispose deletes
    /// the file, and File.Delete does nothing when no test wrote it.
    /// </summary>
    readonly string prefsFile = Path.Combine(Path.GetTempPath(), "mainmenu-prefs-" + Guid.NewGuid() + ".json");
    /// <summary>
    /// Kept from MenuPrefab so the language test can compare the data on a skeleton by reference
    /// with Assert.Same.
    /// </summary>
    SkeletonDataAsset english, russian, russianIcon;
    /// <summary>
    /// Set in Boot from MainMenuController.instance; Find, State and Icon all search under it.
    /// </summary>
    MainMenuController menu;

    /// <summary>
    /// Redirecting in the constructor means everything the engine writes during the test body lands
    /// in log.
    /// </summary>
    public MainMenuTests() { Console.SetOut(log); }

    public void Dispose()
    {
        // The console is restored before the file is deleted, so output from the rest of the run
        // goes to the real console.
        Console.SetOut(console);
        File.Delete(prefsFile);
    }

    // ---- start and continue ----

    [Fact]
    public void StartGame_FirstChapterLoadsWithoutBlackout()
    {
        EngineHost.Reset();
        Start();
        Assert.True(Find("StartGameBtn").activeSelf);
        Tap("StartGameBtn");
        // The first chapter comes straight in: after 1.5 s its clone exists and the black-out
        // object is not left on.
        Play.Seconds(1.5f);
        Assert.NotNull(GameObject.Find("Chapter_1(Clone)"));
        Assert.False(Find("BlackOut").activeSelf);
        Assert.True(Find("PlaymodeSettingsBtn").activeSelf);
        Assert.False(Find("StartGameBtn").activeSelf);
        NoExceptions();
    }

    [Fact]
    public void Continue_LaterChapterLoadsThroughBlackout()
    {
        EngineHost.Reset();
        // Chapter 3 is both the highest unlocked and the last played, so the menu opens with the
        // resume buttons.
        Start(unlocked: 3, last: 3);
        Assert.True(Find("ResumeBtn").activeSelf);
        Tap("ResumeBtn");
        // At 1.1 s the black-out is on and chapter 3 is not loaded yet; only by about 2.6 s is the
        // chapter in and the black-out off. This pins the order: the screen darkens first, then
        // the chapter loads.
        Play.Seconds(1.1f);
        Assert.True(Find("BlackOut").activeSelf);
        Assert.Null(GameObject.Find("Chapter_3(Clone)"));
        Play.Seconds(1.5f);
        Assert.NotNull(GameObject.Find("Chapter_3(Clone)"));
        Assert.False(Find("BlackOut").activeSelf);
        Assert.Equal("RESUME_GAME", State());
        NoExceptions();
    }

    [Fact]
    public void Continue_TrialChapterOpensBuyDialog()
    {
        EngineHost.Reset();
        // With chapter 6 saved as last played, resuming does not load it. The buy dialog opens
        // instead and the last played chapter drops to 5.
        Start(unlocked: 6, last: 6);
        Tap("ResumeBtn");
        Play.Seconds(3f);
        Assert.True(Find("BuyBtn").activeSelf);
        Assert.Null(GameObject.Find("Chapter_6(Clone)"));
        Assert.Equal(5, SavedData.lastPlayedChapter);
        NoExceptions();
    }

    // ---- options, sound, language ----

    [Fact]
    public void Options_ArrowsCycleTheIconsAndPlusReturns()
    {
        EngineHost.Reset();
        Start();
        OpenOptions();
        Assert.Equal("ChaptersIcon", Icon());
        // The order the right arrow walks from ChaptersIcon; after four taps it wraps back to the
        // start.
        string[] right = { "SoundIcon", "languageChangeIcon", "CreditsIcon", "ChaptersIcon" };
        foreach (string icon in right)
        {
            Tap("RightArrowBtn");
            // Each tap is followed by 2.1 s so Icon() reads the icon after the switch has
            // finished.
            Play.Seconds(2.1f);
            Assert.Equal(icon, Icon());
        }
        // From CreditsIcon, left goes back one step, so the cycle turns both ways.
        Tap("LeftArrowBtn");
        Play.Seconds(2.1f);
        Assert.Equal("CreditsIcon", Icon());
        Tap("PlusBtn");
        Play.Seconds(2.5f);
        Assert.False(Find("OptionsMenu").activeSelf);
        Assert.True(Find("StartGameBtn").activeSelf);
        Assert.Equal("START_MENU", State());

        // Back in the options only the chapters icon shows: the icon left on show went off.
        OpenOptions();
        // Only the four cycle icons are checked; SoundOnIcon is left out because it shows
        // alongside SoundIcon.
        Assert.Equal(new[] { "ChaptersIcon" }, right.Where(icon => Find(icon).activeSelf));
        NoExceptions();
    }

    [Fact]
    public void Sound_OffIsSavedAndReadAtTheNextStart()
    {
        EngineHost.Reset();
        // Prefs go to the temp file so that Restart can read what this run saves.
        Start(prefs: true);
        OpenOptions();
        Tap("RightArrowBtn");
        Play.Seconds(2.1f);
        // While sound is on, SoundOnIcon is shown together with SoundIcon.
        Assert.True(Find("SoundOnIcon").activeSelf);
        Tap("SoundIcon");
        Play.Frames(2);
        // A default of 1 is passed, so the test only passes if a 0 was really saved under "SOUND".
        Assert.Equal(0, PlayerPrefs.GetInt("SOUND", 1));
        Assert.Equal(0f, AudioListener.volume);
        Assert.False(Find("SoundOnIcon").activeSelf);

        // The engine starts afresh, so the zero volume seen right after Restart can only come from
        // the saved pref.
        Restart();
        Assert.Equal(0f, AudioListener.volume);
        OpenOptions();
        Tap("RightArrowBtn");
        Play.Seconds(2.1f);
        Assert.False(Find("SoundOnIcon").activeSelf);
        Tap("SoundIcon");
        // Tapping again turns sound back on: volume returns to 1 and SoundOnIcon shows again.
        Play.Seconds(1.1f);
        Assert.Equal(1f, AudioListener.volume);
        Assert.True(Find("SoundOnIcon").activeSelf);
        NoExceptions();
    }

    [Fact]
    public void Language_ChangeSwapsTheDataAndIsUsedAtTheNextStart()
    {
        EngineHost.Reset();
        Start(prefs: true);
        // With nothing saved yet, the game name starts on the English data.
        Assert.Same(english, Find("GameName").GetComponent<SkeletonAnimation>().skeletonDataAsset);
        OpenOptions();
        // Two right taps from ChaptersIcon reach languageChangeIcon: chapters, sound, language.
        Tap("RightArrowBtn");
        Play.Seconds(2.1f);
        Tap("RightArrowBtn");
        Play.Seconds(2.1f);
        Tap("languageChangeIcon");
        Play.Frames(2);
        // One tap swaps the English data for the Russian data on every localized skeleton, not
        // only the icon tapped.
        Assert.Same(russian, Find("GameName").GetComponent<SkeletonAnimation>().skeletonDataAsset);
        // The icon on show goes on with the animation it was playing, on its new data.
        var icon = Find("languageChangeIcon").GetComponent<SkeletonAnimation>();
        Assert.Same(russianIcon, icon.skeletonDataAsset);
        Assert.Equal("idle", icon.state.GetCurrent(0).animation.name);
        Assert.True(icon.state.GetCurrent(0).loop);
        // The choice is kept as the SystemLanguage value cast to int.
        Assert.Equal((int)SystemLanguage.Russian, SavedData.languageSelected);

        Restart();
        // After Restart the Russian data is applied at start, read from the saved language.
        Assert.Same(russian, Find("GameName").GetComponent<SkeletonAnimation>().skeletonDataAsset);
        NoExceptions();
    }

    // ---- chapters ----

    [Fact]
    public void Chapters_ArrowsDimLockedAndPickingAnUnlockedChapterLoadsIt()
    {
        EngineHost.Reset();
        Start(unlocked: 3, last: 3);
        // With a saved chapter the menu shows the resume set, so options open from OptionsBtn
        // rather than SettingsBtn.
        OpenOptions("OptionsBtn");
        Tap("ChaptersIcon");
        Play.Seconds(2.1f);
        // The chapter list opens on the last played chapter, 3 here.
        Assert.True(Find("Chapter3").activeSelf);
        Tap("RightArrowBtn");
        Play.Seconds(2.1f);
        Assert.True(Find("Chapter4").activeSelf);
        // Chapter 4 lies past the unlocked 3, so its skeleton is drawn at chapterLockedAlpha, 0.3,
        // compared to three decimals.
        Assert.Equal(0.3f, Find("Chapter4").GetComponent<SkeletonAnimation>().skeleton.A, 3);
        // Plus leaves the chapter list for the options, not the start menu, and hides the chapter
        // on show.
        Tap("PlusBtn");
        Play.Seconds(2.1f);
        Assert.Equal("OPTIONS_MENU", State());
        Assert.False(Find("Chapter4").activeSelf);
        Tap("ChaptersIcon");
        Play.Seconds(2.1f);
        Assert.True(Find("Chapter3").activeSelf);
        Tap("LeftArrowBtn");
        Play.Seconds(2.1f);
        Assert.True(Find("Chapter2").activeSelf);
        // An unlocked chapter is drawn at full alpha.
        Assert.Equal(1f, Find("Chapter2").GetComponent<SkeletonAnimation>().skeleton.A, 3);
        // ChapterIcons is the one collider shared by all chapter skeletons at (0, -2); tapping it
        // picks whichever chapter is on show.
        Tap("ChapterIcons");
        Play.Seconds(2f);
        Assert.NotNull(GameObject.Find("Chapter_2(Clone)"));
        Assert.False(Find("Chapter2").activeSelf);
        Assert.True(Find("PlaymodeSettingsBtn").activeSelf);
        NoExceptions();
    }

    [Fact]
    public void Chapters_TheTrialChapterOpensBuyDialogAndFartherOnesAreIgnored()
    {
        EngineHost.Reset();
        // Five chapters unlocked: the list opens on 5, and two right taps reach 7.
        Start(unlocked: 5, last: 5);
        OpenOptions("OptionsBtn");
        Tap("ChaptersIcon");
        Play.Seconds(2.1f);
        Tap("RightArrowBtn");
        Play.Seconds(2.1f);
        Tap("RightArrowBtn");
        Play.Seconds(2.1f);
        Tap("ChapterIcons");
        // A tap on chapter 7, beyond the trial chapter, changes nothing: the same icon stays up
        // and the state stays CHAPTERS_MENU.
        Play.Frames(2);
        Assert.True(Find("Chapter7").activeSelf);
        Assert.Equal("CHAPTERS_MENU", State());
        Tap("LeftArrowBtn");
        Play.Seconds(2.1f);
        // Chapter 6 behaves as it does from Resume: buy dialog, no load, last played kept at 5.
        Tap("ChapterIcons");
        Play.Seconds(2.5f);
        Assert.True(Find("BuyBtn").activeSelf);
        Assert.Null(GameObject.Find("Chapter_6(Clone)"));
        Assert.Equal(5, SavedData.lastPlayedChapter);
        NoExceptions();
    }

    // ---- pause and resume ----

    [Fact]
    public void Pause_StopsTimersUpdatablesAndSoundsAndResumeGoesOn()
    {
        EngineHost.Reset();
        StartFirstChapter();
        bool timerFired = false;
        float tweened = 0f;
        // A timer, an updatable tween and a looped sound are all started before the pause, so one
        // pause can be checked against all three.
        TimersManager.AddTimer(0.5f, () => timerFired = true);
        UpdatableHolder.instance.AddToUpdate(new Tweener(1f, p => tweened = p));
        AudioSource sound = SoundManager.instance.PlaySoundLoopedByClipPath("loop");
        Tap("PlaymodeSettingsBtn");
        Play.Seconds(1f);
        Assert.Equal("PAUSE_MENU", State());
        // While paused, the chapter clone is no longer found.
        Assert.Null(GameObject.Find("Chapter_1(Clone)"));
        Assert.False(timerFired);
        Assert.False(sound.isPlaying);
        // The tween value must not move over a further second of pause.
        float pausedAt = tweened;
        Play.Seconds(1f);
        Assert.Equal(pausedAt, tweened);
        Assert.True(Find("ResumeBtn").activeSelf);

        Tap("ResumeBtn");
        Play.Seconds(1.5f);
        Assert.NotNull(GameObject.Find("Chapter_1(Clone)"));
        // The 0.5 s timer had not fired by the pause, so it firing after resume shows the timer
        // stood still rather than being dropped.
        Assert.True(timerFired);
        Assert.True(sound.isPlaying);
        Assert.True(tweened > pausedAt);
        Assert.True(Find("PlaymodeSettingsBtn").activeSelf);
        NoExceptions();
    }

    [Fact]
    public void Pause_EscapeOpensPauseMenuAndOptionsReturnToIt()
    {
        EngineHost.Reset();
        StartFirstChapter();
        // The key is held for a single frame and then released, like one press.
        EngineHost.SetKey(KeyCode.Escape, true);
        Play.Frames(1);
        EngineHost.SetKey(KeyCode.Escape, false);
        Play.Seconds(1.1f);
        Assert.Equal("PAUSE_MENU", State());
        OpenOptions("OptionsBtn");
        Tap("PlusBtn");
        Play.Seconds(2.5f);
        Assert.Equal("PAUSE_MENU", State());
        Assert.True(Find("ResumeBtn").activeSelf);
        Assert.False(Find("StartGameBtn").activeSelf);
        NoExceptions();
    }

    [Fact]
    public void Pause_SoundsPausedBeforeOptionsResumeAfterwards()
    {
        EngineHost.Reset();
        StartFirstChapter();
        // The sound is paused by the pause menu; opening and closing the options must not lose it,
        // and Resume must start it again.
        AudioSource sound = SoundManager.instance.PlaySoundLoopedByClipPath("loop");
        Tap("PlaymodeSettingsBtn");
        Play.Seconds(1.1f);
        OpenOptions("OptionsBtn");
        Tap("PlusBtn");
        Play.Seconds(2.5f);
        Tap("ResumeBtn");
        Play.Seconds(1.5f);
        Assert.Equal("RESUME_GAME", State());
        Assert.True(sound.isPlaying);
        NoExceptions();
    }

    // ---- credits, exit confirm, buy dialog ----

    [Fact]
    public void Credits_OpenAndCloseBackOnTheCreditsIcon()
    {
        EngineHost.Reset();
        Start();
        OpenOptions();
        // Left from ChaptersIcon reaches CreditsIcon directly.
        Tap("LeftArrowBtn");
        Play.Seconds(2.1f);
        Tap("CreditsIcon");
        Play.Seconds(2.1f);
        Assert.Equal("CREDITS_MENU", State());
        Assert.True(Find("CreditsImages").activeSelf);
        // The credits image's own collider closes the credits, which return to the options with
        // the credits icon idle.
        Tap("CreditsImages");
        Play.Seconds(2.1f);
        Assert.False(Find("CreditsImages").activeSelf);
        Assert.Equal("CreditsIcon", Icon());
        Assert.Equal("idle", Find("CreditsIcon").GetComponent<SkeletonAnimation>().state.GetCurrent(0).animation.name);
        Tap("RightArrowBtn");
        Play.Seconds(2.1f);
        Assert.Equal("ChaptersIcon", Icon());
        NoExceptions();
    }

    [Fact]
    public void ExitConfirm_NoReturnsAndYesQuits()
    {
        EngineHost.Reset();
        Start();
        Tap("ExitBtn");
        Play.Seconds(2.1f);
        Assert.True(Find("YesBtn").activeSelf);
        Assert.False(Find("StartGameBtn").activeSelf);
        Tap("NoBtn");
        Play.Seconds(2.1f);
        Assert.False(Find("YesBtn").activeSelf);
        Assert.True(Find("StartGameBtn").activeSelf);
        Assert.Equal("START_MENU", State());
        // The quit is only visible as text in the redirected console, so its absence is checked
        // after No.
        Assert.DoesNotContain("Application.Quit", log.ToString());

        Tap("ExitBtn");
        Play.Seconds(2.1f);
        Tap("YesBtn");
        Assert.Contains("Application.Quit", log.ToString());
        NoExceptions();
    }

    [Fact]
    public void BuyDialog_UnpaidReenablesItAndPaidLoadsChapterSix()
    {
        EngineHost.Reset();
        Start(unlocked: 6, last: 6);
        Tap("ResumeBtn");
        Play.Seconds(3f);
        Collider2D buy = Find("BuyBtn").GetComponent<Collider2D>();
        // Two taps while unpaid: the Buy collider is enabled again after each, and the menu stays
        // registered only once with IAPController.
        for (int i = 0; i < 2; i++)
        {
            Play.Tap(buy.transform.position);
            Assert.True(buy.enabled);
        }
        Assert.Equal(1, PurchaseListeners());
        Assert.Equal("BUY_FULL_VERSION", State());

        // Once the product is marked paid, the pending purchase completes: chapter 6 loads, the
        // dialog is no longer found active, and 6 becomes the last played chapter.
        StoreStandIn.MarkPaidForTest("full_version_product");
        Play.Seconds(3f);
        Assert.NotNull(GameObject.Find("Chapter_6(Clone)"));
        Assert.Null(GameObject.Find("FullVersionDialog"));
        Assert.Equal(6, SavedData.lastPlayedChapter);
        NoExceptions();
    }

    [Fact]
    public void BuyDialog_CancelReturnsAndResumeStaysInTheTrial()
    {
        EngineHost.Reset();
        Start(unlocked: 6, last: 6);
        Tap("ResumeBtn");
        Play.Seconds(3f);
        // Cancel leaves the dialog for the pause menu without touching the saved chapter.
        Tap("CancelBtn");
        Play.Seconds(1.5f);
        Assert.False(Find("BuyBtn").activeSelf);
        Assert.True(Find("ResumeBtn").activeSelf);
        Assert.Equal("PAUSE_MENU", State());

        Tap("ResumeBtn");
        Play.Seconds(3f);
        // Since last played stayed 5, resuming loads chapter 5 and the buy dialog does not come
        // back.
        Assert.NotNull(GameObject.Find("Chapter_5(Clone)"));
        Assert.False(Find("BuyBtn").activeSelf);
        NoExceptions();
    }

    // ---- the game's start, as the first scene makes it ----

    // After the test's EngineHost.Reset: the saved progress, then the start.
    void Start(int unlocked = 1, int last = 1, bool prefs = false)
    {
        // Statics are cleared first, so singletons from an earlier test do not carry into this
        // boot.
        ResetStatics();
        // Only tests that restart use the file; the others keep the prefs store that
        // EngineHost.Reset set up.
        if (prefs) EngineHost.SetPlayerPrefsFile(prefsFile);
        // unlocked is saved under CHAPTER and last under CURRENT_CHAPTER, the two keys the menu
        // reads at boot.
        PlayerPrefs.SetInt("CHAPTER", unlocked);
        PlayerPrefs.SetInt("CURRENT_CHAPTER", last);
        Boot();
    }

    // The next start of the game: the engine starts afresh, the saved prefs stay.
    void Restart()
    {
        // Unlike Start, nothing is written to PlayerPrefs here, so the controller boots from what
        // the last run saved in the file.
        EngineHost.Reset();
        ResetStatics();
        EngineHost.SetPlayerPrefsFile(prefsFile);
        Boot();
    }

    void StartFirstChapter()
    {
        Start();
        Tap("StartGameBtn");
        Play.Seconds(1.5f);
    }

    void Boot()
    {
        // The camera must exist first, because MenuPrefab copies Camera.main into the controller.
        Play.MainCamera();
        // Chapters 1 to 6 are registered under Chapters/Chapter_n; their instantiated copies are
        // the "Chapter_n(Clone)" objects the tests look for.
        for (int i = 1; i <= 6; i++)
            EngineHost.SetResource("Chapters/Chapter_" + i, new GameObject("Chapter_" + i));
        Prefab("Background/BackgroundCamera", Background());
        Prefab("MainMenu", MenuPrefab());

        var scene = new GameObject("Scene");
        // The scene is built inactive so GameInit and ChaptersManager can be added and linked
        // through chaptersLoadingManger before their Awake runs on activation.
        scene.SetActive(false);
        Set(scene.AddComponent<GameInit>(), "chaptersLoadingManger", scene.AddComponent<ChaptersManager>());
        scene.AddComponent<PauseResumeGame>();
        scene.SetActive(true);
        // The instance is read right after activation; the tests rely on GameInit having made the
        // menu by then.
        menu = MainMenuController.instance;
        // 1.2 s lets the opening finish before the first tap.
        Play.Seconds(1.2f);
    }

    static void ResetStatics()
    {
        Play.ResetGameStatics();
        // Both singletons are static properties, cleared by setting them to null with a null
        // target.
        typeof(MainMenuController).GetProperty("instance").SetValue(null, null);
        typeof(BackgroundInstances).GetProperty("mainInstance").SetValue(null, null);
    }

    static GameObject Background()
    {
        var root = new GameObject("BackgroundCamera");
        // Built inactive so no component wakes while Fill adds blank objects for its unset
        // serialized fields.
        root.SetActive(false);
        Fill(root.AddComponent<BackgroundInstances>());
        return root;
    }

    // The menu prefab: every screen's objects, named as the menu dispatches taps, with blank art.
    GameObject MenuPrefab()
    {
        var root = new GameObject("MainMenu");
        // The root stays inactive until Prefab registers it, so the controller does not wake
        // half-wired.
        root.SetActive(false);
        Transform r = root.transform;
        var c = root.AddComponent<MainMenuController>();
        c.mainMenuCamera = Camera.main;

        SkeletonAnimation gameName = Skel(r, "GameName", 0, 3.5f, false);
        // The start screen's three buttons. A second ExitBtn is made for the pause set below, and
        // Find picks whichever is active.
        Set(c, "mainMenuSkeletons", Holder(Skel(r, "StartGameBtn", -3, 0), Skel(r, "SettingsBtn", 0, 0), Skel(r, "ExitBtn", 3, 0)));
        Set(c, "gameNameSkeleton", gameName);
        Set(c, "_manAndJalbenorSkeleton", Skel(r, "ManAndJalbenor", -6, -3, false));

        Transform options = Child(r, "OptionsMenu", false).transform;
        c.optionsMenuObject = options.gameObject;
        SkeletonAnimation plus = Skel(options, "PlusBtn", -3.97f, -3.05f);
        c.leftArrowBtnObject = Skel(options, "LeftArrowBtn", -6, 2).gameObject;
        c.rightArrowBtnObject = Skel(options, "RightArrowBtn", 6, 2).gameObject;
        Set(c, "_plusBtnSkeleton", plus);
        // Names and field names pair up by index. All five icons sit at (0, 2), inactive and
        // tappable, and are shown one at a time.
        string[] icons = { "ChaptersIcon", "SoundIcon", "SoundOnIcon", "languageChangeIcon", "CreditsIcon" };
        string[] iconFields = { "_chaptersSkeleton", "_soundSkeleton", "_soundOnSkeleton", "_languageChangeSkeleton", "_creditsSkeleton" };
        for (int i = 0; i < icons.Length; i++)
            Set(c, iconFields[i], Skel(options, icons[i], 0, 2, true, false));
        // Collected before ChapterIcons gets its box, so selectChapterCollider is not among the
        // options colliders.
        Set(c, "optionsMenuColliders", options.GetComponentsInChildren<Collider2D>(true));
        GameObject selectChapter = Child(options, "ChapterIcons", true);
        selectChapter.transform.localPosition = new Vector3(0, -2, 0);
        Set(c, "selectChapterCollider", selectChapter.AddComponent<BoxCollider2D>());
        // Eleven chapter skeletons, Chapter1 to Chapter11, without colliders; taps reach them
        // through the ChapterIcons box at the same point.
        Set(c, "_chapterIconsSkeleton", Enumerable.Range(1, 11).Select(n => Skel(options, "Chapter" + n, 0, -2, false, false)).ToArray());
        Set(c, "chapterLockedAlpha", 0.3f);

        english = Asset("english");
        russian = Asset("russian");
        russianIcon = Asset("russian icon");
        // Each language's skeletonsData pairs by index with these skeletons: the first asset goes
        // to GameName, the second to the language icon.
        SkeletonAnimation[] localized = { gameName, (SkeletonAnimation)Get(c, "_languageChangeSkeleton") };
        // The nested type is not public, so the array is created with that element type, which
        // lets it be set into the field.
        Type languageType = typeof(MainMenuController).GetNestedType("LocalizedSkeleton", All);
        Array languages = Array.CreateInstance(languageType, 2);
        languages.SetValue(Language(languageType, SystemLanguage.English, localized, english, Asset("english icon")), 0);
        languages.SetValue(Language(languageType, SystemLanguage.Russian, localized, russian, russianIcon), 1);
        Set(c, "languages", languages);

        SkeletonAnimation resume = Skel(r, "ResumeBtn", -3, -1);
        Set(c, "pauseMenuSkeletons", Holder(resume, Skel(r, "OptionsBtn", 0, -1), Skel(r, "ExitBtn", 3, -1)));
        Set(c, "resumeSkeleton", resume);
        Set(c, "boneToRotate", "arrow");
        // Made inactive with a collider; the tests expect it on show once a chapter is playing.
        GameObject settings = Skel(r, "PlaymodeSettingsBtn", 0, 0, true, false).gameObject;
        c.playmodeSettingsBtn = settings;
        c.playmodeSettingsBtnSkeleton = settings.GetComponent<SkeletonAnimation>();

        SkeletonAnimation creditsImage = Skel(r, "CreditsImages", 5, -2);
        Set(c, "_creditsImageSkeleton", creditsImage);
        Set(c, "_creditsTextSkeleton", Skel(r, "CreditsText", 5, -3, false));
        // The credits close through the image's own collider.
        Set(c, "creaditsCollider", creditsImage.GetComponent<Collider2D>());

        SkeletonAnimation no = Skel(r, "NoBtn", 2, -4);
        Set(c, "exitConfirmSkeletons", Holder(Skel(r, "YesBtn", -2, -4), no));
        Set(c, "btnToRotateBone", no);

        Transform dialog = Child(r, "FullVersionDialog", true).transform;
        Set(c, "fullVersionDialogMainObject", dialog.gameObject);
        SkeletonAnimation buy = Skel(dialog, "BuyBtn", -2, 4), cancel = Skel(dialog, "CancelBtn", 2, 4);
        Set(c, "buyFullVersionDialog", Holder(buy, cancel));
        Set(c, "buyFullVersionDialogColliders", new[] { buy.GetComponent<Collider2D>(), cancel.GetComponent<Collider2D>() });

        // The black-out starts inactive. When used, its ColorAnimation runs to opaque black in 0.5
        // s on the MeshRenderer.
        GameObject blackOut = Child(r, "BlackOut", false);
        blackOut.AddComponent<MeshRenderer>();
        var effect = blackOut.AddComponent<ColorAnimation>();
        effect.animationTime = 0.5f;
        effect.toColor = new Color(0, 0, 0, 1);
        Set(c, "blackOutEffect", effect);

        c.backgroundMusic = "Music/MainMenu";
        c.startGameBtnSound = "Menu/StartGame";
        c.krestikSound = "Menu/Close";
        c.appearingSound = "Menu/Appear";
        c.optionsBtnSound = "Menu/Options";
        return root;
    }

    // ---- small helpers ----

    // Built inactive, so that nothing of it wakes before it is an asset; active as the prefab is.
    static void Prefab(string path, GameObject root)
    {
        EngineHost.SetResource(path, root);
        root.SetActive(true);
    }

    static GameObject Child(Transform parent, string name, bool active)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    // A skeleton with blank art at a point of the menu, with a box collider when it can be tapped.
    static SkeletonAnimation Skel(Transform parent, string name, float x, float y, bool collider = true, bool active = true)
    {
        GameObject go = Child(parent, name, active);
        go.transform.localPosition = new Vector3(x, y, 0);
        if (collider) go.AddComponent<BoxCollider2D>();
        return Play.Skeleton(go);
    }

    static SkeletonDataAsset Asset(string name)
    {
        var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        // Only the data's name is set; the tests tell assets apart by reference.
        asset.skeletonData = new Spine.SkeletonData { name = name };
        return asset;
    }

    static MainMenuController.MenuScreenSkeletonsHolder Holder(params SkeletonAnimation[] skeletons)
    {
        var holder = new MainMenuController.MenuScreenSkeletonsHolder();
        // The holder's skeletons field is set by reflection.
        Set(holder, "skeletons", skeletons);
        return holder;
    }

    static object Language(Type type, SystemLanguage language, SkeletonAnimation[] skeletons, params SkeletonDataAsset[] data)
    {
        // Passing true allows a non-public constructor.
        object entry = Activator.CreateInstance(type, true);
        Set(entry, "language", language);
        Set(entry, "skeletons", skeletons);
        Set(entry, "skeletonsData", data);
        return entry;
    }


    /// <summary>
    /// A misspelt field name makes GetField return null, so the call fails with a
    /// NullReferenceException.
    /// </summary>
    static object Get(object target, string field) { return target.GetType().GetField(field, All).GetValue(target); }

    // Fills the component's unset engine-object fields with blank objects of their type under it, as
    // a prefab's blank parts.
    static void Fill(Component component)
    {
        foreach (FieldInfo f in component.GetType().GetFields(All & ~BindingFlags.Static))
        {
            // Only fields Unity would serialize: public ones or those marked SerializeField.
            bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
            // Non-engine-object fields and fields already holding a live object are left as they
            // are; a destroyed object compares equal to null here.
            if (!serialized || !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || f.GetValue(component) as UnityEngine.Object != null)
                continue;
            // Each blank part is a child named after its field.
            GameObject go = Child(component.transform, f.Name, true);
            if (f.FieldType == typeof(GameObject)) f.SetValue(component, go);
            else if (f.FieldType == typeof(Transform)) f.SetValue(component, go.transform);
            else
            {
                Component part = go.AddComponent(f.FieldType);
                // Added MonoBehaviours are filled in turn, so their own references are not null
                // either.
                if (part is MonoBehaviour) Fill(part);
                f.SetValue(component, part);
            }
        }
    }

    /// <summary>
    /// The tap goes to the object's world position, so whatever collider lies there receives it.
    /// </summary>
    void Tap(string name) { Play.Tap(Find(name).transform.position); }

    // The object of that name in the menu, the active one where two share a name.
    GameObject Find(string name)
    {
        // The search includes inactive objects.
        Transform[] all = menu.GetComponentsInChildren<Transform>(true).Where(t => t.name == name).ToArray();
        Assert.NotEmpty(all);
        // Where two objects share a name, the active one wins, e.g. the start menu's ExitBtn
        // against the pause menu's.
        return (all.FirstOrDefault(t => t.gameObject.activeInHierarchy) ?? all[0]).gameObject;
    }

    /// <summary>
    /// The private state value, read through ToString, e.g. "PAUSE_MENU".
    /// </summary>
    string State() { return Get(menu, "_mainMenuState").ToString(); }

    // The options icon on show.
    string Icon() { return ((SkeletonAnimation)Get(menu, "_crntIconSkeleton")).name; }

    int PurchaseListeners()
    {
        // Reads the private purchase delegate on the IAPController instance and counts the entries
        // whose target is the menu.
        var listeners = (Delegate)typeof(IAPController).GetField("onProductPurchased", All).GetValue(IAPController.instance);
        return listeners.GetInvocationList().Count(d => d.Target == (object)menu);
    }

    void OpenOptions(string button = "SettingsBtn")
    {
        Tap(button);
        // Every caller also asserts that the menu reached OPTIONS_MENU after 2.5 s.
        Play.Seconds(2.5f);
        Assert.Equal("OPTIONS_MENU", State());
    }

    /// <summary>
    /// Any logged text containing "Exception:" fails the test, even if the engine caught the
    /// exception.
    /// </summary>
    void NoExceptions() { Assert.DoesNotContain("Exception:", log.ToString()); }
}
