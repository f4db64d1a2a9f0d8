/*
 * Exercises saved progress, chapter loading with its trial lock, and the full-version purchase,
 * each test first resetting the engine host and the game statics so that nothing carries over
 * between tests. Chapter tests call Boot to build the menu, blackout, backgrounds and a GameInit
 * object, and register chapter prefabs with Chapters. They then advance time with Play.Seconds or
 * Play.Frames and assert on clones found by name and on SavedData and PlayerPrefs. Boot's paid
 * flag marks the product bought before the store starts, which decides whether chapter 6 and later
 * open. Dispose clears the statics Boot sets, so the next class in the Engine collection starts
 * empty.
 */
using System;
using System.IO;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Play;

/// <summary>Saved progress, chapter loading with the trial lock, and the full-version purchase.</summary>
[Collection("Engine")]
public class ProgressTests : IDisposable
{
    /// <summary>
    /// Product id that the tests mark paid; the purchase test expects marking it to turn
    /// isFullVersionPurchased true, so it has to be the id the purchase code checks.
    /// </summary>
    const string FULL_VERSION = "full_version_product";

    /// <summary>
    /// Built by Boot and hidden there by InitializeAndDisableSkeletons, so its activeSelf shows
    /// whether the trial lock opened the buy dialog.
    /// </summary>
    SkeletonAnimation buyDialog;

    // --- Saved progress ---

    [Fact]
    public void SavedData_IsWrittenToThePrefsFileAndReadBackAtTheNextStart()
    {
        EngineHost.Reset();
        // A fresh random temp file holds no keys, so Init below reads nothing and the asserted
        // values are the defaults.
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        EngineHost.SetPlayerPrefsFile(file);
        SavedData.Init();
        Assert.Equal((1, 1, (int)SystemLanguage.English), (SavedData.unlockedChaptersNumber, SavedData.lastPlayedChapter, SavedData.languageSelected));

        // The order matters: 4 first raises the unlocked count, then 3 becomes the last played
        // chapter while the count stays at 4.
        SavedData.SetCurrentChapter(4);
        SavedData.SetCurrentChapter(3);
        SavedData.SetLanguage(SystemLanguage.Russian);

        // A second Reset with the same file acts as the next start: only what reached the file
        // comes back through Init.
        EngineHost.Reset();
        EngineHost.SetPlayerPrefsFile(file);
        SavedData.Init();
        // The values are already loaded by now, so the temp file is deleted before the asserts.
        File.Delete(file);

        // The unlocked count only rises: going back to chapter 3 keeps 4 unlocked.
        Assert.Equal(4, SavedData.unlockedChaptersNumber);
        Assert.Equal(3, SavedData.lastPlayedChapter);
        Assert.Equal((int)SystemLanguage.Russian, SavedData.languageSelected);
    }

    [Fact]
    public void AchievementData_SavedAsJson_KeepsItsPartsAndUnlocksAtTheCount()
    {
        EngineHost.Reset();
        // With nothing saved after the reset, GetAchievementData returns null, not an empty
        // object.
        Assert.Null(SavedData.GetAchievementData());
        // Needs 2 distinct parts: EvaluateAchievement returns true only on the call that reaches
        // that count.
        var data = new AchievementData(2);
        data.EvaluateAchievement("tree");
        SavedData.SaveAchievemntData(data);

        AchievementData read = SavedData.GetAchievementData();

        // Evaluating tree again returns false: the part survived the JSON round trip, and a
        // repeated part does not count a second time.
        Assert.False(read.EvaluateAchievement("tree"));
        // moon is the second distinct part, 2 of 2, so this call is the one that returns true.
        Assert.True(read.EvaluateAchievement("moon"));
        // Saved again so that the unlocked flag itself is read back from JSON below.
        SavedData.SaveAchievemntData(read);
        Assert.True(SavedData.GetAchievementData().isUnlocked);
        // Once unlocked, a further new part returns false; true marks only the call that reached
        // the count.
        Assert.False(SavedData.GetAchievementData().EvaluateAchievement("star"));
    }

    // --- Chapters and the trial lock ---

    [Fact]
    public void ChapterComplete_LoadsAndSavesTheNextChapter_AndFromChapter5ShowsTheBuyDialog()
    {
        Boot();
        Chapters("1", "2", "5", "6");
        ChaptersManager.LoadChapter(1);
        Play.Seconds(0.5f);
        // Kept so the test can check later that completing the chapter destroyed this clone.
        GameObject chapter1 = GameObject.Find("Chapter_1(Clone)");

        ChaptersManager.ChapterComplete();
        // 1.5 s leaves room for the 0.3 s blackout fade set in Boot and for the load itself.
        Play.Seconds(1.5f);

        // Unity's overloaded == reports a destroyed object as null; Assert.Null would only see a
        // live C# reference and fail.
        Assert.True(chapter1 == null);
        Assert.NotNull(GameObject.Find("Chapter_2(Clone)"));
        Assert.Equal(2, SavedData.lastPlayedChapter);
        // Checks the raw PlayerPrefs key as well, so the save reaches storage under CHAPTER, not
        // only SavedData's field.
        Assert.Equal(2, PlayerPrefs.GetInt("CHAPTER"));

        // Unpaid boot: completing chapter 5 leads toward 6, which the trial lock refuses.
        ChaptersManager.LoadChapter(5);
        Play.Seconds(0.5f);
        ChaptersManager.ChapterComplete();
        Play.Seconds(1.5f);

        Assert.True(buyDialog.gameObject.activeSelf);
        Assert.Null(GameObject.Find("Chapter_5(Clone)"));
        Assert.Null(GameObject.Find("Chapter_6(Clone)"));
        Assert.Equal(5, SavedData.lastPlayedChapter);
        Assert.Equal(5, ChaptersManager.getCurrentChapter);
    }

    [Fact]
    public void TrialLock_EveryWayToChapter6AndOnShowsTheBuyDialogWhileUnpaid()
    {
        Boot();
        Chapters("5", "6");
        ChaptersManager.LoadChapter(5);
        Play.Seconds(0.5f);

        // Saves without loading the next chapter; because the next chapter would be 6, the saved
        // chapter stays at 5 while unpaid.
        ChaptersManager.ChapterComplete(false);
        Assert.Equal(5, SavedData.lastPlayedChapter);
        // Two more routes toward locked chapters, a plain load of 6 and a blackout load of 8; all
        // must end at the buy dialog.
        ChaptersManager.LoadChapter(6);
        ChaptersManager.LoadChapterWithBlackout(8);
        Play.Seconds(1.5f);

        Assert.True(buyDialog.gameObject.activeSelf);
        Assert.Null(GameObject.Find("Chapter_6(Clone)"));
        // No blocked route writes a later chapter under the CURRENT_CHAPTER key.
        Assert.Equal(5, PlayerPrefs.GetInt("CURRENT_CHAPTER"));

        // Paid, the same step loads chapter 6.
        Boot(paid: true);
        // Boot resets the engine host, so the chapter resources have to be registered again.
        Chapters("5", "6");
        ChaptersManager.LoadChapter(5);
        Play.Seconds(0.5f);
        ChaptersManager.ChapterComplete();
        Play.Seconds(1.5f);

        Assert.False(buyDialog.gameObject.activeSelf);
        Assert.NotNull(GameObject.Find("Chapter_6(Clone)"));
        Assert.Equal(6, SavedData.lastPlayedChapter);
    }

    [Fact]
    public void Chapters7And8LoadTheFolderOf6_SubChaptersTheirOwnFolder()
    {
        // Paid, because chapters 7 and 8 lie past the trial lock.
        Boot(paid: true);
        // Only folders 6 and 8.1 exist, so loading chapter 7 or 8 finds something only if both
        // resolve to Chapter_6.
        Chapters("6", "8.1");

        ChaptersManager.LoadChapterWithBlackout(7);
        Play.Seconds(1.5f);
        GameObject first = GameObject.Find("Chapter_6(Clone)");
        ChaptersManager.ChapterComplete();
        Play.Seconds(1.5f);

        // Completing 7 moves to 8, which loads the same folder again: the old clone is destroyed
        // and a new Chapter_6 clone replaces it.
        Assert.True(first == null);
        Assert.NotNull(GameObject.Find("Chapter_6(Clone)"));
        Assert.Equal(8, SavedData.lastPlayedChapter);

        // Sub-chapter 1 of the current chapter 8 loads folder 8.1 and removes the Chapter_6 clone.
        ChaptersManager.LoadSubChapter(1);
        Play.Seconds(1.5f);

        Assert.Null(GameObject.Find("Chapter_6(Clone)"));
        Assert.NotNull(GameObject.Find("Chapter_8.1(Clone)"));
    }

    [Fact]
    public void ChapterComplete_WithoutLoadNextOnlySaves_AndNothingFollowsChapter11()
    {
        Boot(paid: true);
        Chapters("9", "10", "11");
        ChaptersManager.LoadChapter(9);
        Play.Seconds(0.5f);

        // Without loading, completion saves chapter 10 but leaves chapter 9 on screen.
        ChaptersManager.ChapterComplete(false);
        Play.Seconds(1.5f);

        Assert.NotNull(GameObject.Find("Chapter_9(Clone)"));
        Assert.Null(GameObject.Find("Chapter_10(Clone)"));
        Assert.Equal(10, SavedData.lastPlayedChapter);

        // 11 is the last chapter: completing it leaves it loaded and keeps both the saved and the
        // current chapter at 11.
        ChaptersManager.LoadChapter(11);
        Play.Seconds(0.5f);
        ChaptersManager.ChapterComplete();
        Play.Seconds(1.5f);

        Assert.NotNull(GameObject.Find("Chapter_11(Clone)"));
        Assert.Equal(11, SavedData.lastPlayedChapter);
        Assert.Equal(11, ChaptersManager.getCurrentChapter);
    }

    [Fact]
    public void WhileAChapterLoads_OtherRequestsAreIgnored_ThenReloadReplacesIt()
    {
        Boot(paid: true);
        Chapters("1", "2", "3", "4", "1.1");

        // All six requests arrive in the same frame as the first load, while it is still running;
        // only chapter 1 appears, so every later request, including the reload, is dropped.
        ChaptersManager.LoadChapter(1);
        ChaptersManager.LoadChapter(4);
        ChaptersManager.LoadChapterWithBlackout(3);
        ChaptersManager.ChapterComplete();
        ChaptersManager.LoadSubChapter(1);
        ChaptersManager.ReloadCurrentChapter();
        Play.Seconds(1.5f);

        GameObject chapter1 = GameObject.Find("Chapter_1(Clone)");
        Assert.NotNull(chapter1);
        Assert.Equal(1, SavedData.lastPlayedChapter);
        Assert.Null(GameObject.Find("Chapter_4(Clone)"));
        Assert.Null(GameObject.Find("Chapter_3(Clone)"));
        Assert.Null(GameObject.Find("Chapter_2(Clone)"));
        Assert.Null(GameObject.Find("Chapter_1.1(Clone)"));

        // With the load finished, a reload destroys the chapter 1 clone and instantiates a new
        // one.
        ChaptersManager.ReloadCurrentChapter();
        Play.Seconds(1.5f);

        Assert.True(chapter1 == null);
        Assert.NotNull(GameObject.Find("Chapter_1(Clone)"));
    }

    [Fact]
    public void LoadingAChapter_DropsTheOldChaptersTimersAndUpdatables_FreesPausedSounds_AndUnpauses()
    {
        Boot();
        Chapters("1", "2");
        ChaptersManager.LoadChapter(1);
        Play.Seconds(0.5f);
        bool oldTimerFired = false;
        // A 1 s timer, an updatable and a looped sound, all registered while chapter 1 is loaded.
        TimersManager.AddTimer(1f, () => oldTimerFired = true);
        var oldUpdatable = new Counter();
        UpdatableHolder.instance.AddToUpdate(oldUpdatable);
        AudioSource oldSound = SoundManager.instance.PlaySoundLoopedByClipPath("wind");
        // Paused, as the pause menu leaves them when a chapter is picked from it.
        TimersManager.TogglePauseState(true);
        UpdatableHolder.TogglePauseState(true);
        SoundManager.instance.PauseAll();

        // Loading the next chapter must clear the paused timers and updatables and lift the pause,
        // so that items added afterwards run.
        ChaptersManager.ChapterComplete();
        Play.Seconds(1.5f);
        bool newTimerFired = false;
        // 0.5 s falls within the next 1.5 s wait, so it fires only if the pause was lifted.
        TimersManager.AddTimer(0.5f, () => newTimerFired = true);
        var newUpdatable = new Counter();
        UpdatableHolder.instance.AddToUpdate(newUpdatable);
        Play.Seconds(1.5f);

        // The paused source stays paused but its pool hands it out again.
        Assert.False(oldSound.isPlaying);
        // A request for another looped clip returns the very same AudioSource, so the pool took
        // back the paused one.
        Assert.Same(oldSound, SoundManager.instance.PlaySoundLoopedByClipPath("rain"));
        Assert.False(oldTimerFired);
        // Zero updates even though it was added before 3 s of waiting: it was paused, then
        // dropped, and never ran.
        Assert.Equal(0, oldUpdatable.updates);
        Assert.True(newTimerFired);
        Assert.True(newUpdatable.updates > 0);
    }

    // --- The full-version purchase ---

    [Fact]
    public void Purchase_AnsweredUnpaid_UntilTheStoreReportsItPaid()
    {
        Boot();
        var told = new System.Collections.Generic.List<bool>();
        // The same delegate is added on every tap; after two taps told holds two false answers,
        // and marking the product paid adds one true, so one answer reaches it once.
        Action<bool> listener = told.Add;
        Assert.False(IAPController.instance.isFullVersionPurchased);

        // Each Buy tap of the menu adds its listener, then buys.
        for (int tap = 0; tap < 2; tap++)
        {
            IAPController.instance.AddOnPurchaseListener(listener);
            IAPController.instance.BuyFullGameVersion();
            // One frame per tap lets the store answer before the next tap.
            Play.Frames(1);
        }
        Assert.Equal(new[] { false, false }, told);

        // Marking the product paid calls back at once: true is in told without waiting a frame.
        StoreStandIn.MarkPaidForTest(FULL_VERSION);

        Assert.Equal(new[] { false, false, true }, told);
        Assert.True(IAPController.instance.isFullVersionPurchased);
    }

    [Fact]
    public void StoreNotInitialised_BuyTellsFalseAtOnce_AndAFailedInitialisationIsRetriedASecondLater()
    {
        EngineHost.Reset();
        Play.ResetGameStatics();
        // Init starts the store; the Reset on the next line throws away its pending answer, so the
        // controller stays uninitialised.
        IAPController.Init();
        EngineHost.Reset(); // drops the store's answer: this initialisation never completes
        // Marked paid now, so whichever initialisation completes later reports the purchase.
        StoreStandIn.MarkPaidForTest(FULL_VERSION);
        bool? told = null;
        IAPController.instance.AddOnPurchaseListener(result => told = result);

        // The failure schedules another initialisation; the asserts below expect it after about
        // one second.
        IAPController.instance.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
        // Buying while uninitialised answers false in the same call, with no frame passing.
        IAPController.instance.BuyFullGameVersion();
        Assert.False(told);
        // At 0.9 s the retry has not run; 0.2 s more passes the 1 s mark, the retried
        // initialisation sees the paid product.
        Play.Seconds(0.9f);
        Assert.False(IAPController.instance.isFullVersionPurchased);

        Play.Seconds(0.2f);

        Assert.True(IAPController.instance.isFullVersionPurchased);
    }

    [Fact]
    public void RestoreAndConfirmPendingPurchase_OnlyLogBeforeInitialisation_ConfirmFindsTheProductAfter()
    {
        EngineHost.Reset();
        Play.ResetGameStatics();
        IAPController.Init();
        bool? told = null;
        IAPController.instance.AddOnPurchaseListener(result => told = result);

        // Play.Logged captures the log output of the action; no frame has passed since Init, so
        // the store has not answered and both calls only log failure.
        string before = Play.Logged(() =>
        {
            IAPController.instance.RestorePurchases();
            IAPController.instance.ConfirmPendingPurchase();
        });
        // One frame lets the store answer Init.
        Play.Frames(1);
        string after = Play.Logged(() =>
        {
            IAPController.instance.RestorePurchases();
            IAPController.instance.ConfirmPendingPurchase();
        });

        Assert.Contains("RestorePurchases FAIL. Not initialized.", before);
        Assert.Contains("ConfirmPendingPurchase FAIL. Not initialized.", before);
        Assert.Contains("Purchase confirmed", after);
        // Confirming the pending purchase logs but never calls the purchase listeners, so told
        // stays null.
        Assert.Null(told);
    }

    /// <summary>Leaves no store, menu, blackout or background of these tests to the next test class.</summary>
    public void Dispose()
    {
        Play.ResetGameStatics();
        // Boot sets the background and menu statics through reflection, so they are nulled here as
        // well.
        SetStatic(typeof(BackgroundInstances), "mainInstance", null);
        SetStatic(typeof(BackgroundInstances), "rotatableInstance", null);
        SetStatic(typeof(MainMenuController), "instance", null);
    }

    // --- What the first scene and the menu prefab would hold ---

    /// <summary>
    /// The first scene's GameInit object starts the game; the menu's buy dialog and blackout and
    /// the background's two controllers stand where their prefabs (not in the repo) would put them.
    /// </summary>
    void Boot(bool paid = false)
    {
        EngineHost.Reset();
        Play.ResetGameStatics();
        // Marked before GameInit runs, so the store it initialises already sees the purchase.
        if (paid)
            StoreStandIn.MarkPaidForTest(FULL_VERSION);

        var blackOut = new GameObject("BlackOut");
        blackOut.AddComponent<MeshRenderer>();
        var fade = blackOut.AddComponent<ColorAnimation>();
        fade.animationTime = 0.3f;
        fade.toColor = new Color(0, 0, 0, 1);
        // Registered as the scene blackout, a 0.3 s fade to opaque black.
        SceneBlackOutInstanceHolder.SetBlackOutEffect(fade);

        SetStatic(typeof(BackgroundInstances), "mainInstance", Background("Main"));
        SetStatic(typeof(BackgroundInstances), "rotatableInstance", Background("Rotatable"));

        var menuObject = new GameObject("MainMenu");
        // Kept inactive: only the static instance is used, and the controller's own startup code
        // never runs.
        menuObject.SetActive(false);
        var menu = menuObject.AddComponent<MainMenuController>();
        buyDialog = Play.Skeleton(new GameObject("BuyDialog"));
        var dialog = new MainMenuController.MenuScreenSkeletonsHolder();
        Set(dialog, "skeletons", new[] { buyDialog });
        // Hides the dialog, so every test starts with its activeSelf false.
        dialog.InitializeAndDisableSkeletons();
        Set(menu, "buyFullVersionDialog", dialog);
        Set(menu, "buyFullVersionDialogColliders", new Collider2D[0]);
        SetStatic(typeof(MainMenuController), "instance", menu);

        var start = new GameObject("GameInit");
        // Components are added while inactive so their fields can be set before Awake runs;
        // activating the object then starts the game, and one frame lets that start finish.
        start.SetActive(false);
        var init = start.AddComponent<GameInit>();
        Set(init, "firstSceneController", start.AddComponent<GameController>());
        Set(init, "chaptersLoadingManger", start.AddComponent<ChaptersManager>());
        start.SetActive(true);
        Play.Frames(1);
    }

    static BackgroundController Background(string name)
    {
        var background = new GameObject(name).AddComponent<BackgroundController>();
        // Disabled, so no per-frame code of the backgrounds runs; they only need to exist in
        // BackgroundInstances.
        background.enabled = false;
        return background;
    }

    /// <summary>
    /// Registers an empty GameObject as the resource Chapters/Chapter_n, so loading chapter n
    /// yields a clone named Chapter_n(Clone) that the tests find.
    /// </summary>
    static void Chapters(params string[] numbers)
    {
        foreach (string n in numbers)
            EngineHost.SetResource("Chapters/Chapter_" + n, new GameObject("Chapter_" + n));
    }


    /// <summary>
    /// Tries a private static field first, then a public static property; a name that is neither
    /// makes GetProperty return null and SetValue throw.
    /// </summary>
    static void SetStatic(Type type, string member, object value)
    {
        FieldInfo field = type.GetField(member, BindingFlags.Static | BindingFlags.NonPublic);
        if (field != null)
            field.SetValue(null, value);
        else
            type.GetProperty(member, BindingFlags.Static | BindingFlags.Public).SetValue(null, value);
    }

    /// <summary>
    /// Never asks to be removed, so its count stops rising only if the update list is cleared.
    /// </summary>
    class Counter : IUpdatable
    {
        public int updates;
        public bool canBeRemovedFromUpdate { get { return false; } }
        public void Update() { updates++; }
    }
}
