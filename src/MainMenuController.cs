/*
 * Runs a single, persistent menu overlay built from Spine skeletons. The overlay covers the start
 * menu, options, chapter picker, pause menu, credits, exit confirmation and a full-version
 * purchase dialog. A menu change goes through ChangeState, which only records the new state and
 * raises a dirty flag. On the next LateUpdate, the start method for that state begins fade_in or
 * fade_out animations. Later steps are chained through Spine completion handlers that remove
 * themselves, show or hide objects and often call ChangeState again. Taps are raycast in
 * LateUpdate and routed by the current state and the tapped object's name, while colliders stay
 * disabled during most transitions.
 */
using System;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms.GameCenter;

public class MainMenuController : MonoBehaviour
{
    /// <summary>
    /// States of the overlay. UNKNOWN is only the initial value. UNKNOWN and BUY_FULL_VERSION have
    /// no entry method in UpdateMenuState, so entering them only changes how taps are routed.
    /// </summary>
    private enum MAIN_MENU_STATE
    {
        UNKNOWN = 0,
        START_MENU = 1,
        START_GAME = 2,
        OPTIONS_MENU = 3,
        CHAPTERS_MENU = 4,
        PAUSE_MENU = 5,
        RESUME_GAME = 6,
        CREDITS_MENU = 7,
        EXIT_CONFIRM = 8,
        BUY_FULL_VERSION = 9
    }

    /// <summary>
    /// Icons of the options carousel. The arrow handlers step through these values as integers and
    /// wrap at both ends, so the order and the contiguous range 0 to 3 matter.
    /// </summary>
    private enum OPTIONS_MENU_STATE
    {
        CHAPTERS = 0,
        SOUND = 1,
        LANGUAGE = 2,
        CREDITS = 3
    }

    /// <summary>
    /// A group of skeletons that fade in, idle and fade out together as one screen. isActive
    /// records whether the group is meant to be visible and lets FadeOutInAndDisable skip a group
    /// that is already hidden.
    /// </summary>
    [Serializable]
    public class MenuScreenSkeletonsHolder
    {
        [SerializeField]
        private SkeletonAnimation[] skeletons;

        /// <summary>
        /// Shared loop fields. count is set only by Initialize or InitializeAndDisableSkeletons, so
        /// one of them must run before the other methods. The completion lambdas reuse i and count
        /// when they fire later.
        /// </summary>
        private int i, count;

        public bool isActive { get; private set; }

        /// <summary>
        /// Initializes every skeleton and marks the group active, without changing whether the
        /// objects are active.
        /// </summary>
        public void Initialize()
        {
            isActive = true;
            count = skeletons.Length;
            for (i = 0; i < count; ++i)
            {
                skeletons[i].Initialize(false);
            }
        }

        /// <summary>
        /// Same initialization, but every object is deactivated and the group is marked inactive,
        /// ready for a later FadeInAndIdle.
        /// </summary>
        public void InitializeAndDisableSkeletons()
        {
            isActive = false;
            count = skeletons.Length;
            for (i = 0; i < count; ++i)
            {
                skeletons[i].Initialize(false);
                skeletons[i].gameObj_Cached.SetActive(false);
            }
        }

        /// <summary>
        /// Shows or hides the objects instantly, with no animation. PauseMenuStart uses this to
        /// drop the start-menu group.
        /// </summary>
        public void ToggleSkeletonsVisibility(bool enabled)
        {
            isActive = enabled;
            for (i = 0; i < count; ++i)
            {
                skeletons[i].gameObj_Cached.SetActive(enabled);
            }
        }

        /// <summary>
        /// Activates every skeleton and starts fade_in on track 0. The callback is registered on
        /// skeletons[0] alone, so when it fires it runs onIdleStart and then switches every
        /// skeleton to looping idle together. An empty array would make the skeletons[0] access
        /// throw. Callers use onIdleStart to enable colliders once the screen is settled.
        /// </summary>
        public void FadeInAndIdle(Action onIdleStart = null)
        {
            isActive = true;
            for (i = 0; i < count; ++i)
            {
                skeletons[i].gameObj_Cached.SetActive(true);
                skeletons[i].state.SetAnimation(0, "fade_in", false);
            }
            skeletons[0].state.SetCallbackAfterAnimationComplete("fade_in", () =>
            {
                if (onIdleStart != null)
                {
                    onIdleStart();
                }
                for (i = 0; i < count; ++i)
                {
                    skeletons[i].state.SetAnimation(0, "idle", true);
                }
            });
        }

        /// <summary>
        /// Starts fade_out on every skeleton and, through the callback on the first one, runs
        /// onFadeOuComplete and then deactivates all objects. If the group is already inactive,
        /// nothing is animated and the callback is not invoked. isActive turns false at once, so a
        /// second call during the fade does nothing.
        /// </summary>
        public void FadeOutInAndDisable(Action onFadeOuComplete = null)
        {
            if (isActive)
            {
                isActive = false;
                for (i = 0; i < count; ++i)
                {
                    skeletons[i].state.SetAnimation(0, "fade_out", false);
                }
                skeletons[0].state.SetCallbackAfterAnimationComplete("fade_out", () =>
                {
                    if (onFadeOuComplete != null)
                    {
                        onFadeOuComplete();
                    }
                    for (i = 0; i < count; ++i)
                    {
                        skeletons[i].gameObj_Cached.SetActive(false);
                    }
                });
            }
        }
    }

    /// <summary>
    /// A per-language set of skeletons and their replacement data assets. skeletonsData[i] is
    /// paired with skeletons[i], so skeletonsData needs at least as many entries as skeletons.
    /// </summary>
    [Serializable]
    private class LocalizedSkeleton
    {
        public SystemLanguage language;
        [SerializeField]
        public SkeletonAnimation[] skeletons;
        public SkeletonDataAsset[] skeletonsData;

        /// <summary>
        /// Swaps each skeleton to its localized data asset while keeping what it was playing. The
        /// name and loop flag of the track-0 animation are read first, then the asset is replaced
        /// and the skeleton reinitialized, then the same animation is set again from its start.
        /// Null slots are skipped, and a skeleton with nothing on track 0 is left without an
        /// animation. Example: an icon looping idle is reinitialized and set back to idle with loop
        /// true.
        /// </summary>
        public void Apply()
        {
            for (int i = 0; i < skeletons.Length; ++i)
            {
                if (skeletons[i] == null) continue;
                TrackEntry currentAnim = skeletons[i].state.GetCurrent(0);
                String animName = currentAnim == null ? null : currentAnim.animation.name;
                bool loop = currentAnim != null && currentAnim.loop;
                skeletons[i].skeletonDataAsset = skeletonsData[i];
                skeletons[i].Initialize(true);
                if (!String.IsNullOrEmpty(animName))
                {
                    skeletons[i].state.SetAnimation(0, animName, loop);
                }
            }
        }
    }

    /// <summary>
    /// The single live controller. It is assigned in Init, and Awake destroys any later copy.
    /// </summary>
    public static MainMenuController instance { get; private set; }

    /// <summary>
    /// Mirrors the sound toggle shown in the options menu. Init copies it from SoundManager and
    /// OptionsMenuSoundPressed flips it.
    /// </summary>
    private bool _soundEnabled = true;

    /// <summary>
    /// False while an options icon is swapping. Arrow taps are ignored until the new icon's fade_in
    /// completes.
    /// </summary>
    private bool _canChangeIcon = true;
    /// <summary>
    /// Set when the pause menu is opened from gameplay. While it is set, Plus in the options menu
    /// returns to the pause menu instead of the start menu. Nothing in this class sets it back to
    /// false.
    /// </summary>
    private bool _fromPauseMenu = false;

    public Camera mainMenuCamera;

    /// <summary>
    /// The current state and the one before the last change. _prevMenuState lets the exit dialog
    /// return where it came from and tells OptionsMenuStart whether credits were open.
    /// </summary>
    private MAIN_MENU_STATE _mainMenuState = MAIN_MENU_STATE.UNKNOWN;
    private MAIN_MENU_STATE _prevMenuState = MAIN_MENU_STATE.UNKNOWN;

    /// <summary>
    /// Set by ChangeState and cleared in LateUpdate after the entry method runs. If several changes
    /// happen in one frame, only the last state's entry method runs.
    /// </summary>
    private bool dirtyState = false;

    /// <summary>
    /// Keeps one controller alive. A second instance destroys its own GameObject, and the first
    /// instance calls Init.
    /// </summary>
    public void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }
        else if (instance == null)
        {
            Init();
        }
    }

    /// <summary>
    /// One-time setup of the singleton. It initializes the skeletons and hides most screens,
    /// registers the blackout effect globally and keeps the object across scene loads. It then
    /// applies the saved sound and language settings and chooses the first state. Returning early
    /// when this is already the instance keeps a repeated call from subscribing OnSceneLoaded
    /// twice.
    /// </summary>
    public void Init()
    {
        if (instance == this)
        {
            return;
        }
        // Music is switched before instance is assigned, and this relies on SoundManager.instance
        // already existing.
        SoundManager.instance.MixNewBackgroundMusic(backgroundMusic);
        instance = this;
        blackOutEffect.Init();

        // Puts the blackout's renderer on the "Bubbles" sorting layer.
        blackOutEffect.GetComponent<MeshRenderer>().sortingLayerName = "Bubbles";
        SceneBlackOutInstanceHolder.SetBlackOutEffect(blackOutEffect);
        // The controller survives scene changes, so its pause menu and in-game settings button
        // stay available inside loaded chapter scenes.
        DontDestroyOnLoad(base.gameObject);

        mainMenuSkeletons.Initialize();
        _manAndJalbenorSkeleton.Initialize(false);
        _manAndJalbenorSkeleton.gameObj_Cached.SetActive(false);

        gameNameSkeleton.Initialize(false);
        pauseMenuSkeletons.InitializeAndDisableSkeletons();

        _plusBtnSkeleton.Initialize(false);
        // The arrow skeletons are fetched from their GameObjects because only the objects are
        // serialized.
        _leftArrowBtnSkeleton = leftArrowBtnObject.GetComponent<SkeletonAnimation>();
        _rightArrowBtnSkeleton = rightArrowBtnObject.GetComponent<SkeletonAnimation>();

        _chaptersSkeleton.Initialize(false);
        _soundSkeleton.Initialize(false);
        _soundOnSkeleton.Initialize(false);
        _creditsSkeleton.Initialize(false);
        _languageChangeSkeleton.Initialize(false);

        _creditsImageSkeleton.Initialize(false);
        _creditsTextSkeleton.Initialize(false);
        _creditsImageSkeleton.gameObj_Cached.SetActive(false);
        _creditsTextSkeleton.gameObj_Cached.SetActive(false);
        // Credits start hidden and untappable until CreditsMenuStart.
        creaditsCollider.enabled = false;

        exitConfirmSkeletons.InitializeAndDisableSkeletons();

        // Poses the bone named by boneToRotate on two skeletons: +35 rotation on resumeSkeleton,
        // and -35 with scaleX -1 on btnToRotateBone, which flips it horizontally. Both skeletons
        // need a bone with that name, because FindBone returns null otherwise and the assignment
        // would throw.
        resumeSkeleton.skeleton.FindBone(boneToRotate).rotation = 35;
        btnToRotateBone.skeleton.FindBone(boneToRotate).rotation = -35;
        btnToRotateBone.skeleton.FindBone(boneToRotate).scaleX = -1;

        // Chapter selection stays off until a chapter icon finishes fading in.
        selectChapterCollider.enabled = false;
        for (int i = 0; i < _chapterIconsSkeleton.Length; ++i)
        {
            _chapterIconsSkeleton[i].Initialize(false);
        }

        // From now on, OnSceneLoaded runs after every scene load for as long as the controller
        // exists.
        SceneManager.sceneLoaded += OnSceneLoaded;

        _soundEnabled = !SoundManager.instance.isSoundMuted;

        // The saved language is applied at startup when it is in the list. Its index becomes the
        // starting point for the language button. If no entry matches, the index stays 0 and
        // nothing is applied.
        for (var i = 0; i < languages.Length; ++i)
        {
            if (languages[i].language == (SystemLanguage)SavedData.languageSelected)
            {
                languages[i].Apply();
                currentLangugeIndex = i;
                break;
            }
        }

        // The purchase dialog starts hidden, with its buttons untappable.
        ToggleColliders(buyFullVersionDialogColliders, false);
        buyFullVersionDialog.InitializeAndDisableSkeletons();

        // With more than one unlocked chapter, the pause-menu layout opens first and acts as the
        // start screen. With 0 or 1 unlocked chapters, the plain start menu is used.
        showPauseMenuAsStartMenu = SavedData.unlockedChaptersNumber > 1;
        ChangeState(showPauseMenuAsStartMenu ? MAIN_MENU_STATE.PAUSE_MENU : MAIN_MENU_STATE.START_MENU);
    }

    /// <summary>
    /// Frees assets that are no longer referenced after each scene load.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        Resources.UnloadUnusedAssets();
    }
    #region LEVEL LOADING

    /// <summary>
    /// Sets enabled on every collider in the array. Callers use it to block or allow taps on a
    /// whole screen at once.
    /// </summary>
    private void ToggleColliders(Collider2D[] colliders, bool enabledState)
    {
        for (int i = 0; i < colliders.Length; ++i)
        {
            colliders[i].enabled = enabledState;
        }
    }

    /// <summary>
    /// Enters BUY_FULL_VERSION so taps reach BuyFullVersionDialogTouch, then fades the dialog in.
    /// Its buttons become tappable only when idle starts.
    /// </summary>
    public void ShowBuyFullVersionDialog()
    {
        ChangeState(MAIN_MENU_STATE.BUY_FULL_VERSION);
        buyFullVersionDialog.FadeInAndIdle(() =>
        {
            ToggleColliders(buyFullVersionDialogColliders, true);
        });
    }

    /// <summary>
    /// Both buttons first disable the dialog's colliders, so another tap cannot start a second
    /// purchase or fade. Cancel fades the dialog out and then shows the pause menu as the start
    /// screen. Buy registers OnFullVersionBought and starts the purchase, and the colliders stay
    /// off until the result arrives.
    /// </summary>
    void BuyFullVersionDialogTouch(GameObject obj)
    {
        if (obj.name == "BuyBtn")
        {
            ToggleColliders(buyFullVersionDialogColliders, false);
            IAPController.instance.AddOnPurchaseListener(OnFullVersionBought);
            IAPController.instance.BuyFullGameVersion();
        }
        else if (obj.name == "CancelBtn")
        {
            ToggleColliders(buyFullVersionDialogColliders, false);
            buyFullVersionDialog.FadeOutInAndDisable(() =>
            {
                showPauseMenuAsStartMenu = true;
                ChangeState(MAIN_MENU_STATE.PAUSE_MENU);
            });
        }

    }

    /// <summary>
    /// Handles the purchase result. On success, the dialog fades out and its root object is
    /// destroyed. Under a blackout, the state becomes START_GAME, the in-game settings button
    /// appears and chapter 6 is loaded, after which the blackout is animated again. On failure, the
    /// dialog buttons are re-enabled so the player can retry or cancel.
    /// </summary>
    void OnFullVersionBought(bool result)
    {
        if (result)
        {
            buyFullVersionDialog.FadeOutInAndDisable(() =>
            {
                Destroy(fullVersionDialogMainObject);
            });
            SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(() =>
            {
                ChangeState(MAIN_MENU_STATE.START_GAME);
                playmodeSettingsBtn.SetActive(true);
                ChaptersManager.LoadChapter(6, () =>
                {
                    SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, true);
                });
            }, true);
        }
        else
        {
            ToggleColliders(buyFullVersionDialogColliders, true);
        }
    }

    #endregion LEVEL LOADING

    #region STATES

    private void PrintDebug(String msg)
    {
        Debug.Log("Main menu: " + msg);
    }

    /// <summary>
    /// Records a state change without acting on it. Repeating the current state is ignored.
    /// Otherwise the old state moves to _prevMenuState and the dirty flag makes the next LateUpdate
    /// run the new state's entry method. Example: going from START_MENU to EXIT_CONFIRM stores
    /// START_MENU, so tapping No returns there.
    /// </summary>
    private void ChangeState(MAIN_MENU_STATE newState)
    {
        if (_mainMenuState == newState) return;
        _prevMenuState = _mainMenuState;
        _mainMenuState = newState;
        dirtyState = true;
        PrintDebug("new menu state - " + _mainMenuState);
    }

    #endregion STATES

    /// <summary>
    /// Pins the in-game settings button near the top-right corner every frame. The screen point is
    /// inset by 1/50 of the pixel width and 1/11 of the pixel height, converted to world space, and
    /// the button keeps its own z. Example: at 1920 x 1080 the point is about (1881.6, 981.8)
    /// pixels.
    /// </summary>
    void SetSettingsButtonPosition()
    {
        float width = mainMenuCamera.pixelWidth;
        float height = mainMenuCamera.pixelHeight;

        Vector3 point = mainMenuCamera.ScreenToWorldPoint(new Vector3(mainMenuCamera.pixelWidth - width / 50.0f,
            mainMenuCamera.pixelHeight - height / 11.0f, 0.0f));

        playmodeSettingsBtn.transform.position = new Vector3(point.x, point.y, playmodeSettingsBtn.transform.position.z);
    }

    #region UPDATE

    /// <summary>
    /// Each frame runs in this order: position the button, run a pending entry method, handle a
    /// tap, then check Escape. Because the entry method runs before input, its animations and
    /// collider changes are already under way when a tap is handled. Escape opens the pause menu
    /// only in the two gameplay states and only while no blackout is playing.
    /// </summary>
    public void LateUpdate()
    {
        SetSettingsButtonPosition();
        if (dirtyState)
        {
            UpdateMenuState();
            // The entry methods call ChangeState only from later completion callbacks. A call made
            // directly inside one would be cleared here before its own entry method ran.
            dirtyState = false;
        }
        ProcessTouch();
        if (!blackOutEffect.isPlaying)
        {
            if (_mainMenuState == MAIN_MENU_STATE.START_GAME || _mainMenuState == MAIN_MENU_STATE.RESUME_GAME)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    _fromPauseMenu = true;
                    ChangeState(MAIN_MENU_STATE.PAUSE_MENU);
                }
            }
        }
    }

    #endregion UPDATE

    #region TOUCH

    /// <summary>
    /// Result of the most recent tap raycast, reused between frames.
    /// </summary>
    private RaycastHit2D hit;
    /// <summary>
    /// Reacts only in the frame when mouse button 0 goes down. When the raycast hits a collider,
    /// its GameObject is passed on as the tapped object.
    /// </summary>
    private void ProcessTouch()
    {
        if (Input.GetMouseButtonDown(0))
        {
            hit = JalbenorUtils.Raycast2D(mainMenuCamera);
            if (hit)
            {
                DoTouch(hit.transform.gameObject);
            }
        }
    }

    /// <summary>
    /// Sends the tapped object to the handler for the current state. Every handler matches on the
    /// object's name, so a renamed scene object stops reacting. START_GAME and RESUME_GAME share
    /// the gameplay handler.
    /// </summary>
    private void DoTouch(GameObject obj)
    {
        switch (_mainMenuState)
        {
            case MAIN_MENU_STATE.START_MENU: StartMenuTouch(obj); break;
            case MAIN_MENU_STATE.OPTIONS_MENU: OptionsMenuTouch(obj); break;
            case MAIN_MENU_STATE.CHAPTERS_MENU: ChaptersMenuTouch(obj); break;
            case MAIN_MENU_STATE.START_GAME:
            case MAIN_MENU_STATE.RESUME_GAME: StartGameProcessTouch(obj); break;
            case MAIN_MENU_STATE.PAUSE_MENU: PauseMenuTouch(obj); break;
            case MAIN_MENU_STATE.CREDITS_MENU: CreditsMenuProcessTouch(obj); break;
            case MAIN_MENU_STATE.EXIT_CONFIRM: ExitConfirmTouch(obj); break;
            case MAIN_MENU_STATE.BUY_FULL_VERSION: BuyFullVersionDialogTouch(obj); break;
            default: break;
        }
    }

    /// <summary>
    /// Runs the entry method of the state just set, once per change, from LateUpdate.
    /// BUY_FULL_VERSION needs no case because ShowBuyFullVersionDialog animates the dialog itself.
    /// </summary>
    void UpdateMenuState()
    {
        switch (_mainMenuState)
        {
            case MAIN_MENU_STATE.START_MENU:
                StartStartMenu();
                break;
            case MAIN_MENU_STATE.START_GAME:
                StartGame();
                break;
            case MAIN_MENU_STATE.OPTIONS_MENU:
                OptionsMenuStart();
                break;
            case MAIN_MENU_STATE.CHAPTERS_MENU:
                ChaptersMenuStart();
                break;
            case MAIN_MENU_STATE.PAUSE_MENU:
                    PauseMenuStart();
                break;
            case MAIN_MENU_STATE.RESUME_GAME:
                ResumeGame();
                break;
            case MAIN_MENU_STATE.CREDITS_MENU:
                CreditsMenuStart();
                break;
            case MAIN_MENU_STATE.EXIT_CONFIRM:
                ExitConfirmStart();
                break;
            default: break;
        }
    }
    #endregion TOUCH

    #region EXIT CONFIRM
    /// <summary>
    /// Clears whatever menu is showing before the exit dialog appears. The title and character fade
    /// out if they are active, and both menu groups are told to fade, though only an active group
    /// animates. The dialog waits for the title's fade_out to end.
    /// </summary>
    void ExitConfirmStart()
    {
        if (gameNameSkeleton.gameObj_Cached.activeSelf)
        {
            gameNameSkeleton.state.SetAnimation(0, "fade_out", false);
        }
        if (_manAndJalbenorSkeleton.gameObj_Cached.activeSelf)
        {
            _manAndJalbenorSkeleton.state.SetAnimation(0, "fade_out", false);
        }
        mainMenuSkeletons.FadeOutInAndDisable();
        pauseMenuSkeletons.FadeOutInAndDisable();
        gameNameSkeleton.state.Complete += ExitConfirmFadeIn;
    }
    /// <summary>
    /// Ignores completions of any other animation on the title and removes itself once fade_out
    /// ends, so the dialog fades in only once per entry.
    /// </summary>
    void ExitConfirmFadeIn(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.name.Equals("fade_out"))
        {
            return;
        }
        _manAndJalbenorSkeleton.gameObj_Cached.SetActive(false);
        gameNameSkeleton.state.Complete -= ExitConfirmFadeIn;
        exitConfirmSkeletons.FadeInAndIdle();
    }

    /// <summary>
    /// Yes quits the application, which has no effect inside the Unity editor. No fades the dialog
    /// out and then returns to the previous state.
    /// </summary>
    void ExitConfirmTouch(GameObject touchedObj)
    {
        if (touchedObj.name == "YesBtn")
        {
            SoundManager.instance.PlaySoundByClipPath(startGameBtnSound);
            Application.Quit();
        }
        else if (touchedObj.name == "NoBtn")
        {
            SoundManager.instance.PlaySoundByClipPath(krestikSound);
            exitConfirmSkeletons.FadeOutInAndDisable(ExitConfirmFadeOutComplete);
        }
    }

    /// <summary>
    /// Re-enters the state that was active before EXIT_CONFIRM, rerunning its entry method so that
    /// menu fades back in.
    /// </summary>
    void ExitConfirmFadeOutComplete()
    {
        ChangeState(_prevMenuState);
    }

    #endregion EXIT CONFIRM

    #region START MENU

    /// <summary>
    /// Shows the title and fades in the start-menu group. When the group reaches idle, the title is
    /// also switched to looping idle.
    /// </summary>
    void StartStartMenu()
    {
        gameNameSkeleton.gameObj_Cached.SetActive(true);
        mainMenuSkeletons.FadeInAndIdle(StartMenuFadeInComplete);
        gameNameSkeleton.state.SetAnimation(0, "fade_in", false);
    }

    void StartMenuFadeInComplete()
    {
        gameNameSkeleton.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Handles taps on the start menu's start, settings and exit buttons. Start and exit go through
    /// ChangeState, which ignores a repeated state. Settings starts the fade-out directly.
    /// </summary>
    void StartMenuTouch(GameObject touchedObj)
    {
        if (touchedObj.name.Equals("StartGameBtn"))
        {
            SoundManager.instance.PlaySoundByClipPath(startGameBtnSound);
            ChangeState(MAIN_MENU_STATE.START_GAME);
        }
        else if (touchedObj.name.Equals("SettingsBtn"))
        {
            SoundManager.instance.PlaySoundByClipPath(optionsBtnSound);
            StartMenuGotoOptionsMenu();
        }
        else if (touchedObj.name.Equals("ExitBtn"))
        {
            SoundManager.instance.PlaySoundByClipPath(krestikSound);
            ChangeState(MAIN_MENU_STATE.EXIT_CONFIRM);
        }
    }

    /// <summary>
    /// Fades the start menu and title out. The group's completion callback then switches to
    /// OPTIONS_MENU.
    /// </summary>
    void StartMenuGotoOptionsMenu()
    {
        mainMenuSkeletons.FadeOutInAndDisable(StartMenuShowOptionsMenuFadeOutComplete);
        gameNameSkeleton.state.SetAnimation(0, "fade_out", false);
    }

    /// <summary>
    /// The title is deactivated only after the group's fade has ended, so it finishes its own
    /// fade_out first.
    /// </summary>
    private void StartMenuShowOptionsMenuFadeOutComplete()
    {
        gameNameSkeleton.gameObj_Cached.SetActive(false);
        ChangeState(MAIN_MENU_STATE.OPTIONS_MENU);
    }

    #endregion START MENU

    #region START GAME

    /// <summary>
    /// Entry for START_GAME. It fades the title and, if showing, the start-menu group. The chapter
    /// loads only from the group's fade-out callback. When this state is entered with the group
    /// already hidden, as from the chapter picker or a purchase, nothing loads here, and those
    /// flows load the chapter themselves.
    /// </summary>
    private void StartGame()
    {
        if(gameNameSkeleton.gameObj_Cached.activeSelf)
        {
            gameNameSkeleton.state.SetAnimation(0, "fade_out", false);
        }
        if (mainMenuSkeletons.isActive)
        {
            mainMenuSkeletons.FadeOutInAndDisable(StartGameMainMenuFadeOutComplete);
        }
    }

    /// <summary>
    /// Decides where the start button leads. If the last played chapter needs the full version, the
    /// purchase dialog is shown. Otherwise the in-game settings button fades in and the chapter
    /// loads: chapter 1 through LoadChapter, and any other chapter through LoadChapterWithBlackout.
    /// </summary>
    private void StartGameMainMenuFadeOutComplete()
    {
        if (ChaptersManager.NeedGameUnlock(SavedData.lastPlayedChapter))
        {
            gameNameSkeleton.gameObj_Cached.SetActive(false);
            ShowBuyFullVersionDialog();
        }
        else
        {
            playmodeSettingsBtn.SetActive(true);
            playmodeSettingsBtnSkeleton.state.SetAnimation(0, "fade_in", false);
            playmodeSettingsBtnSkeleton.state.Complete += StartGameMainMenuSettingsBtnFadeInComplete;
            gameNameSkeleton.gameObj_Cached.SetActive(false);

            if (SavedData.lastPlayedChapter == 1)
            {
                ChaptersManager.LoadChapter(1);
            }
            else
            {
                ChaptersManager.LoadChapterWithBlackout(SavedData.lastPlayedChapter);
            }
        }
    }

    /// <summary>
    /// Removes itself on the first completion and leaves the settings button looping idle.
    /// </summary>
    private void StartGameMainMenuSettingsBtnFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        playmodeSettingsBtnSkeleton.state.Complete -= StartGameMainMenuSettingsBtnFadeInComplete;
        playmodeSettingsBtnSkeleton.state.SetAnimation(0, "idle", true);
    }
    #endregion START GAME

    #region OPTIONS
    /// <summary>
    /// Entry for OPTIONS_MENU, reached from the start menu, pause menu, chapter picker or credits.
    /// Coming back from credits restores the credits icon and state, so the arrows continue from
    /// there. Any other source starts on chapters. The plus button, arrows, current icon and
    /// character fade in, and the plus button's completion enables taps.
    /// </summary>
    void OptionsMenuStart()
    {
        if (_prevMenuState != MAIN_MENU_STATE.CREDITS_MENU)
        {
            _optionsMenuState = OPTIONS_MENU_STATE.CHAPTERS;
        }
        else
        {
            _optionsMenuState = OPTIONS_MENU_STATE.CREDITS;
        }
        _crntIconSkeleton = _chaptersSkeleton;

        _plusBtnSkeleton.gameObj_Cached.SetActive(true);
        optionsMenuObject.SetActive(true);
        leftArrowBtnObject.SetActive(true);
        rightArrowBtnObject.SetActive(true);
        if (_prevMenuState == MAIN_MENU_STATE.CREDITS_MENU)
        {
            _crntIconSkeleton = _creditsSkeleton;
        }
        _crntIconSkeleton.gameObj_Cached.SetActive(true);
        _crntIconSkeleton.state.SetAnimation(0, "fade_in", false);

        // The character is still showing when coming from the pause menu or chapter picker, so it
        // fades in only when hidden.
        if (!_manAndJalbenorSkeleton.gameObj_Cached.activeSelf)
        {
            _manAndJalbenorSkeleton.gameObj_Cached.SetActive(true);
            _manAndJalbenorSkeleton.state.SetAnimation(0, "fade_in", false);
        }

        _plusBtnSkeleton.state.SetAnimation(0, "fade_in", false);
        _leftArrowBtnSkeleton.state.SetAnimation(0, "fade_in", false);
        _rightArrowBtnSkeleton.state.SetAnimation(0, "fade_in", false);
        _plusBtnSkeleton.state.Complete += StartOptionsMenuFadeInComplete;
    }

    /// <summary>
    /// Runs once when the plus button's fade_in ends. Taps are allowed again, and every visible
    /// options element switches to looping idle.
    /// </summary>
    private void StartOptionsMenuFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        _plusBtnSkeleton.state.Complete -= StartOptionsMenuFadeInComplete;
        ToggleColliders(optionsMenuColliders, true);
        _crntIconSkeleton.state.SetAnimation(0, "idle", true);
        _manAndJalbenorSkeleton.state.SetAnimation(0, "idle", true);
        _plusBtnSkeleton.state.SetAnimation(0, "idle", true);
        _leftArrowBtnSkeleton.state.SetAnimation(0, "idle", true);
        _rightArrowBtnSkeleton.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Handles taps in the options menu. The arrows rotate through the icons with wraparound and
    /// are ignored while a swap runs. Left from CHAPTERS (0) gives -1, which wraps to CREDITS (3),
    /// and right from CREDITS gives 4, which wraps to CHAPTERS. Plus goes to the pause menu when
    /// the options were opened from gameplay or the pause layout is the start screen. Otherwise
    /// Plus goes to the start menu.
    /// </summary>
    void OptionsMenuTouch(GameObject touchedObj)
    {
        if (touchedObj.name.Equals("LeftArrowBtn"))
        {
            if (!_canChangeIcon)
            {
                return;
            }
            _optionsMenuState--;
            if ((int)_optionsMenuState < 0)
            {
                _optionsMenuState = OPTIONS_MENU_STATE.CREDITS;
            }
            OptionsMenuChangeIcon();
        }
        else if (touchedObj.name.Equals("RightArrowBtn"))
        {
            if (!_canChangeIcon)
            {
                return;
            }
            _optionsMenuState++;
            if ((int)_optionsMenuState > (int)OPTIONS_MENU_STATE.CREDITS)
            {
                _optionsMenuState = OPTIONS_MENU_STATE.CHAPTERS;
            }
            OptionsMenuChangeIcon();
        }
        else if (touchedObj.name.Equals("ChaptersIcon"))
        {
            ChangeState(MAIN_MENU_STATE.CHAPTERS_MENU);
        }
        else if (touchedObj.name.Equals("PlusBtn"))
        {
            SoundManager.instance.PlaySoundByClipPath(startGameBtnSound);
            if (_fromPauseMenu || showPauseMenuAsStartMenu)
            {
                OptionsMenuGotoPauseMenu();
            }
            else
            {
                OptionsMenuGotoStartMenu();
            }
        }
        else if (touchedObj.name.Equals("SoundIcon") || touchedObj.name.Equals("SoundOnIcon"))
        {
            SoundManager.instance.PlaySoundByClipPath(appearingSound);
            OptionsMenuSoundPressed();
        }
        else if (touchedObj.name.Equals("CreditsIcon"))
        {
            OptionsMenuShowCredits();
        }
        else if (touchedObj.name == "languageChangeIcon")
        {
            SoundManager.instance.PlaySoundByClipPath(appearingSound);
            OptionsMenuChangeLanguage();
        }
    }

    /// <summary>
    /// Cycles to the next language, wrapping after the last one, then applies its skeletons and
    /// saves the choice. Example: with three entries, index 2 becomes 3, which equals Length and so
    /// resets to 0.
    /// </summary>
    void OptionsMenuChangeLanguage()
    {
        currentLangugeIndex++;
        if (currentLangugeIndex == languages.Length)
        {
            currentLangugeIndex = 0;
        }
        languages[currentLangugeIndex].Apply();
        SavedData.SetLanguage(languages[currentLangugeIndex].language);
    }

    /// <summary>
    /// Fades out every options element and blocks taps. The end of the character's fade_out opens
    /// credits.
    /// </summary>
    void OptionsMenuShowCredits()
    {
        _soundSkeleton.state.SetAnimation(0, "fade_out", false);
        if (_soundOnSkeleton.gameObj_Cached.activeSelf)
        {
            _soundOnSkeleton.state.SetAnimation(0, "fade_out", false);
        }
        ToggleColliders(optionsMenuColliders, false);

        _plusBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _manAndJalbenorSkeleton.state.SetAnimation(0, "fade_out", false);
        _leftArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _rightArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _crntIconSkeleton.state.SetAnimation(0, "fade_out", false);
        _manAndJalbenorSkeleton.state.Complete += OptionsMenuShowCreditsFadeOutComplete;
    }

    /// <summary>
    /// Completions other than fade_out are ignored, so only the end of the character's fade opens
    /// credits. The handler then removes itself.
    /// </summary>
    private void OptionsMenuShowCreditsFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_out"))
        {
            return;
        }
        _manAndJalbenorSkeleton.gameObj_Cached.SetActive(false);
        _manAndJalbenorSkeleton.state.Complete -= OptionsMenuShowCreditsFadeOutComplete;
        ChangeState(MAIN_MENU_STATE.CREDITS_MENU);
    }

    /// <summary>
    /// Toggles sound. Turning it off hides the "on" overlay at once. Turning it on shows the
    /// overlay with fade_in, then idle. The new value is passed to
    /// SoundManager.ToggleMusicAndSounds.
    /// </summary>
    void OptionsMenuSoundPressed()
    {
        if (_soundEnabled)
        {
            _soundOnSkeleton.gameObj_Cached.SetActive(false);
        }
        else
        {
            _soundOnSkeleton.gameObj_Cached.SetActive(true);
            _soundOnSkeleton.state.SetAnimation(0, "fade_in", false);
            _soundOnSkeleton.state.Complete += OptionsMenuSoundOnFadeInComplete;
        }
        _soundEnabled = !_soundEnabled;
        SoundManager.ToggleMusicAndSounds(_soundEnabled);
    }

    private void OptionsMenuSoundOnFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        _soundOnSkeleton.state.Complete -= OptionsMenuSoundOnFadeInComplete;
        _soundOnSkeleton.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Leaves options for the pause menu. The character keeps showing because the pause menu uses
    /// it too. The end of the plus button's fade_out switches state.
    /// </summary>
    void OptionsMenuGotoPauseMenu()
    {
        if (_soundOnSkeleton.gameObj_Cached.activeSelf)
        {
            _soundOnSkeleton.state.SetAnimation(0, "fade_out", false);
        }
        ToggleColliders(optionsMenuColliders, false);
        _plusBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _leftArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _rightArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _crntIconSkeleton.state.SetAnimation(0, "fade_out", false);
        _plusBtnSkeleton.state.Complete += OptionsMenuGotoPauseMenuFadeOutComplete;
    }

    private void OptionsMenuGotoPauseMenuFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_out"))
        {
            return;
        }
        _plusBtnSkeleton.state.Complete -= OptionsMenuGotoPauseMenuFadeOutComplete;
        _soundOnSkeleton.gameObj_Cached.SetActive(false);
        _crntIconSkeleton.gameObj_Cached.SetActive(false);
        ChangeState(MAIN_MENU_STATE.PAUSE_MENU);
    }

    /// <summary>
    /// Leaves options for the start menu. Every element fades out, the character included. When the
    /// plus button's fade_out ends, everything is deactivated and START_MENU is entered.
    /// </summary>
    void OptionsMenuGotoStartMenu()
    {
        _soundSkeleton.state.SetAnimation(0, "fade_out", false);

        if (_soundOnSkeleton.gameObj_Cached.activeSelf)
        {
            _soundOnSkeleton.state.SetAnimation(0, "fade_out", false);
        }
        ToggleColliders(optionsMenuColliders, false);

        _manAndJalbenorSkeleton.state.SetAnimation(0, "fade_out", false);
        _plusBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _leftArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _rightArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _crntIconSkeleton.state.SetAnimation(0, "fade_out", false);
        _plusBtnSkeleton.state.Complete += OptionsMenuGotoStartMenuFadeOutComplete;
    }

    private void OptionsMenuGotoStartMenuFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_out"))
        {
            return;
        }
        _manAndJalbenorSkeleton.gameObj_Cached.SetActive(false);
        _plusBtnSkeleton.state.Complete -= OptionsMenuGotoStartMenuFadeOutComplete;
        _soundOnSkeleton.gameObj_Cached.SetActive(false);
        _soundSkeleton.gameObj_Cached.SetActive(false);
        _crntIconSkeleton.gameObj_Cached.SetActive(false);
        optionsMenuObject.SetActive(false);
        ChangeState(MAIN_MENU_STATE.START_MENU);
    }

    /// <summary>
    /// Starts an icon swap. Arrow taps are blocked and the current icon fades out. The sound-on
    /// overlay fades with it when leaving the sound icon with sound enabled. _optionsMenuState
    /// already holds the new icon here.
    /// </summary>
    void OptionsMenuChangeIcon()
    {
        _canChangeIcon = false;
        _crntIconSkeleton.state.SetAnimation(0, "fade_out", false);
        if (_soundEnabled && _optionsMenuState != OPTIONS_MENU_STATE.SOUND && _soundOnSkeleton.gameObj_Cached.activeSelf)
        {
            _soundOnSkeleton.state.SetAnimation(0, "fade_out", false);
        }
        _crntIconSkeleton.state.Complete += OptionsIconCurrentIconFadeOutComplete;
    }

    /// <summary>
    /// Runs when the old icon's fade_out ends. The old icon and the overlay are hidden, and the
    /// skeleton matching the new state becomes current and fades in. The overlay returns only for
    /// the sound icon with sound enabled. _crntIconSkeleton is reassigned only after this handler
    /// has been removed from the old skeleton.
    /// </summary>
    private void OptionsIconCurrentIconFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        SoundManager.instance.PlaySoundByClipPath(appearingSound);
        _crntIconSkeleton.state.Complete -= OptionsIconCurrentIconFadeOutComplete;
        _crntIconSkeleton.gameObj_Cached.SetActive(false);
        _soundOnSkeleton.gameObj_Cached.SetActive(false);
        switch (_optionsMenuState)
        {
            case OPTIONS_MENU_STATE.CHAPTERS: _crntIconSkeleton = _chaptersSkeleton; break;
            case OPTIONS_MENU_STATE.SOUND: _crntIconSkeleton = _soundSkeleton; break;
            case OPTIONS_MENU_STATE.LANGUAGE: _crntIconSkeleton = _languageChangeSkeleton; break;
            case OPTIONS_MENU_STATE.CREDITS: _crntIconSkeleton = _creditsSkeleton; break;
            default: break;
        }
        _crntIconSkeleton.gameObj_Cached.SetActive(true);
        if (_soundEnabled && _optionsMenuState == OPTIONS_MENU_STATE.SOUND)
        {
            _soundOnSkeleton.gameObj_Cached.SetActive(true);
            _soundOnSkeleton.state.SetAnimation(0, "fade_in", false);
        }
        _crntIconSkeleton.state.SetAnimation(0, "fade_in", false);
        _crntIconSkeleton.state.Complete += OptionsNewIconFadeInComplete;
    }

    /// <summary>
    /// Ends the swap: the new icon, and the overlay if it is shown, go to idle, and arrow taps are
    /// allowed again.
    /// </summary>
    private void OptionsNewIconFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        _crntIconSkeleton.state.Complete -= OptionsNewIconFadeInComplete;
        if (_soundEnabled && _optionsMenuState == OPTIONS_MENU_STATE.SOUND){
            _soundOnSkeleton.state.SetAnimation(0, "idle", true);
        }
        _crntIconSkeleton.state.SetAnimation(0, "idle", true);
        _canChangeIcon = true;
    }
    #endregion OPTIONS

    #region CHAPTERS MENU

    /// <summary>
    /// Вход в меню выбора глав
    /// Скрыть картинку с текущей главной 
    /// </summary>
    void ChaptersMenuStart()
    {
        // Chapter numbers start at 1 and icon indices at 0, so the picker opens on the last played
        // chapter, and chapter 3 shows icon 2. The arrows and plus-button layout are set for that
        // index while the chapters icon fades out.
        _chaptersCrntIconIndex = SavedData.lastPlayedChapter - 1;
        _chaptersPrevIconIndex = 0;
        _chaptersSkeleton.state.SetAnimation(0, "fade_out", false);
        SetChaptersChangeArrowsState();
        ChaptersMenuRotateChapterIcons();
        _chaptersSkeleton.state.Complete += ChaptersMenuChaptersIconFadeOutComplete;
    }

    /// <summary>
    /// Replaces the chapters icon with the current chapter's icon at full alpha, whether or not
    /// that chapter is unlocked.
    /// </summary>
    private void ChaptersMenuChaptersIconFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        SoundManager.instance.PlaySoundByClipPath(appearingSound);
        _chaptersSkeleton.state.Complete -= ChaptersMenuChaptersIconFadeOutComplete;
        _chaptersSkeleton.gameObj_Cached.SetActive(false);
        _chapterIconsSkeleton[_chaptersCrntIconIndex].skeleton.ChangeAlpha(1.0f);
        _chapterIconsSkeleton[_chaptersCrntIconIndex].gameObj_Cached.SetActive(true);
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.SetAnimation(0, "fade_in", false);
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.Complete += ChaptersFadeInComplete;
    }

    /// <summary>
    /// Chapter selection becomes tappable only after the icon has faded in.
    /// </summary>
    private void ChaptersFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        selectChapterCollider.enabled = true;
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.Complete -= ChaptersFadeInComplete;
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Handles taps in the chapter picker. Each arrow blocks further arrow taps, remembers the old
    /// index and clamps the new one, so the index stays between 0 and the last icon. Plus returns
    /// to options. A tap on the icon loads the chapter unless its index is above
    /// unlockedChaptersNumber.
    /// </summary>
    void ChaptersMenuTouch(GameObject touchedObj)
    {
        if (touchedObj.name.Equals("LeftArrowBtn"))
        {
            if (!_chaptersCanChangeChapterIcon)
            {
                return;
            }
            _chaptersCanChangeChapterIcon = false;
            _chaptersPrevIconIndex = _chaptersCrntIconIndex;
            _chaptersCrntIconIndex--;
            if (_chaptersCrntIconIndex < 0)
            {
                _chaptersCrntIconIndex = 0;
            }
            UpdateChaptersIcon();
        }
        else if (touchedObj.name.Equals("RightArrowBtn"))
        {
            if (!_chaptersCanChangeChapterIcon)
            {
                return;
            }
            _chaptersCanChangeChapterIcon = false;
            _chaptersPrevIconIndex = _chaptersCrntIconIndex;
            _chaptersCrntIconIndex++;
            if (_chaptersCrntIconIndex > _chapterIconsSkeleton.Length - 1)
            {
                _chaptersCrntIconIndex = _chapterIconsSkeleton.Length - 1;
            }
            UpdateChaptersIcon();
        }
        else if (touchedObj.name.Equals("PlusBtn"))
        {
            SoundManager.instance.PlaySoundByClipPath(startGameBtnSound);
            ChaptersMenuGotoOptionsMenu();
        }

        else if (touchedObj.name.Equals("ChapterIcons"))
        {
            if (_chaptersCrntIconIndex > SavedData.unlockedChaptersNumber)
            {
                return;
            }
            ChaptersMenuLoadScene();
        }
    }

    /// <summary>
    /// Loads the chosen chapter. The picker fades out. If the chapter needs the full version,
    /// everything is hidden when the left arrow's fade_out ends, and the purchase dialog is shown.
    /// Otherwise START_GAME is entered, and under a blackout the picker is hidden, the settings
    /// button appears and chapter index + 1 loads, followed by another blackout animation. Clearing
    /// showPauseMenuAsStartMenu makes later pauses real game pauses.
    /// </summary>
    void ChaptersMenuLoadScene()
    {
        showPauseMenuAsStartMenu = false;
        selectChapterCollider.enabled = false;
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.SetAnimation(0, "fade_out", false);
        _leftArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _rightArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _plusBtnSkeleton.state.SetAnimation(0, "fade_out", false);
        _manAndJalbenorSkeleton.state.SetAnimation(0, "fade_out", false);
        if (ChaptersManager.NeedGameUnlock(_chaptersCrntIconIndex + 1))
        {
            _leftArrowBtnSkeleton.state.SetCallbackAfterAnimationComplete("fade_out", () =>
            {
                leftArrowBtnObject.SetActive(false);
                rightArrowBtnObject.SetActive(false);
                _manAndJalbenorSkeleton.gameObj_Cached.SetActive(false);
                _plusBtnSkeleton.gameObj_Cached.SetActive(false);
                _chaptersSkeleton.gameObj_Cached.SetActive(false);
                _chapterIconsSkeleton[_chaptersCrntIconIndex].gameObj_Cached.SetActive(false);
                ShowBuyFullVersionDialog();
            });
        }
        else
        {
            ChangeState(MAIN_MENU_STATE.START_GAME);
            SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(() =>
            {
                leftArrowBtnObject.SetActive(false);
                rightArrowBtnObject.SetActive(false);
                _manAndJalbenorSkeleton.gameObj_Cached.SetActive(false);
                _plusBtnSkeleton.gameObj_Cached.SetActive(false);
                _chaptersSkeleton.gameObj_Cached.SetActive(false);
                _chapterIconsSkeleton[_chaptersCrntIconIndex].gameObj_Cached.SetActive(false);
                playmodeSettingsBtn.SetActive(true);
                ChaptersManager.LoadChapter(_chaptersCrntIconIndex + 1, () =>
                {
                    SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, true);
                });
            }, true);
        }
    }

    /// <summary>
    /// Fades out the current chapter icon and disables selection. Its completion returns to
    /// options.
    /// </summary>
    void ChaptersMenuGotoOptionsMenu()
    {
        selectChapterCollider.enabled = false;
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.SetAnimation(0, "fade_out", false);
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.Complete += ChaptersMenuGotoOptionsMenuFadeOutComplete;
    }

    private void ChaptersMenuGotoOptionsMenuFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.Complete -= ChaptersMenuGotoOptionsMenuFadeOutComplete;
        _chapterIconsSkeleton[_chaptersCrntIconIndex].gameObj_Cached.SetActive(false);

        // Restores the unmirrored plus-button layout that ChaptersMenuRotateChapterIcons may have
        // changed.
        _plusBtnSkeleton.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        _plusBtnSkeleton.gameObj_Cached.transform.localPosition = new Vector3(-3.97f, -3.05f, 0.0f);
        ChangeState(MAIN_MENU_STATE.OPTIONS_MENU);
    }
    /// <summary>
    /// Shows the left arrow only when a lower index exists and the right arrow only when a higher
    /// one does. Example: with 8 icons, index 0 hides left and index 7 hides right. A hidden arrow
    /// is deactivated in the same call, so its fade_out is not seen. A shown arrow fades in and
    /// then idles.
    /// </summary>
    void SetChaptersChangeArrowsState()
    {
        if (_chaptersCrntIconIndex == 0)
        {
            if (leftArrowBtnObject.activeSelf)
            {
                _leftArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
                leftArrowBtnObject.SetActive(false);
            }
        }
        else if (!leftArrowBtnObject.activeSelf)
        {
            leftArrowBtnObject.SetActive(true);
            _leftArrowBtnSkeleton.state.SetAnimation(0, "fade_in", false);
            _leftArrowBtnSkeleton.state.Complete += ChaptersMenuLeftArrowFadeInComplete;
        }
        if (_chaptersCrntIconIndex == _chapterIconsSkeleton.Length - 1)
        {
            if (rightArrowBtnObject.activeSelf)
            {
                _rightArrowBtnSkeleton.state.SetAnimation(0, "fade_out", false);
                rightArrowBtnObject.SetActive(false);
            }
        }
        else if (!rightArrowBtnObject.activeSelf)
        {
            rightArrowBtnObject.SetActive(true);
            _rightArrowBtnSkeleton.state.SetAnimation(0, "fade_in", false);
            _rightArrowBtnSkeleton.state.Complete += ChaptersMenuRightArrowFadeInComplete;
        }
    }

    /// <summary>
    /// Called after an arrow changes the index. If clamping left the index unchanged, nothing
    /// fades. Otherwise selection is disabled and the previous icon fades out, and its completion
    /// brings in the new icon.
    /// </summary>
    void UpdateChaptersIcon()
    {
        SetChaptersChangeArrowsState();
        if (_chaptersCrntIconIndex == _chaptersPrevIconIndex)
        {
            return;
        }
        selectChapterCollider.enabled = false;
        _chapterIconsSkeleton[_chaptersPrevIconIndex].state.SetAnimation(0, "fade_out", false);
        _chapterIconsSkeleton[_chaptersPrevIconIndex].state.Complete += UpdateChaptersIconFadeOutComplete;
    }

    private void ChaptersMenuLeftArrowFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        _leftArrowBtnSkeleton.state.Complete -= ChaptersMenuLeftArrowFadeInComplete;
        _leftArrowBtnSkeleton.state.SetAnimation(0, "idle", true);
    }
    private void ChaptersMenuRightArrowFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        _rightArrowBtnSkeleton.state.Complete -= ChaptersMenuRightArrowFadeInComplete;
        _rightArrowBtnSkeleton.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Picks the plus-button layout from the index. Below 5, it uses normal scale at x -3.97. From
    /// 5 on, it is mirrored on x and placed at x -4.47.
    /// </summary>
    void ChaptersMenuRotateChapterIcons()
    {
        if (_chaptersCrntIconIndex < 5)
        {
            _plusBtnSkeleton.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            _plusBtnSkeleton.gameObj_Cached.transform.localPosition = new Vector3(-3.97f, -3.05f, 0.0f);
        }
        else
        {
            _plusBtnSkeleton.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
            _plusBtnSkeleton.gameObj_Cached.transform.localPosition = new Vector3(-4.47f, -3.05f, 0.0f);
        }
    }

    /// <summary>
    /// Runs when the old icon has faded. It updates the plus-button layout, hides the old icon,
    /// then shows and fades in the new one. A chapter above unlockedChaptersNumber is drawn at
    /// chapterLockedAlpha. Example: with 2 chapters unlocked, index 2 is chapter 3 and is dimmed,
    /// while index 1 is not.
    /// </summary>
    private void UpdateChaptersIconFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        _chapterIconsSkeleton[_chaptersPrevIconIndex].state.Complete -= UpdateChaptersIconFadeOutComplete;

        ChaptersMenuRotateChapterIcons();

        SoundManager.instance.PlaySoundByClipPath(appearingSound);
        _chapterIconsSkeleton[_chaptersPrevIconIndex].gameObj_Cached.SetActive(false);
        _chapterIconsSkeleton[_chaptersCrntIconIndex].skeleton.ChangeAlpha(_chaptersCrntIconIndex + 1 > SavedData.unlockedChaptersNumber ? chapterLockedAlpha : 1.0f);
        _chapterIconsSkeleton[_chaptersCrntIconIndex].gameObj_Cached.SetActive(true);
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.SetAnimation(0, "fade_in", false);
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.Complete += UpdateChaptersNewChapterFadeInComplete;
    }

    /// <summary>
    /// Ends the switch: the new icon idles, and both arrow taps and chapter selection are allowed
    /// again.
    /// </summary>
    private void UpdateChaptersNewChapterFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.Complete -= UpdateChaptersNewChapterFadeInComplete;
        _chapterIconsSkeleton[_chaptersCrntIconIndex].state.SetAnimation(0, "idle", true);
        _chaptersCanChangeChapterIcon = true;
        selectChapterCollider.enabled = true;
    }
    #endregion CHAPTERS MENU

    #region PAUSE MENU
    /// <summary>
    /// During gameplay only the settings button reacts. It opens the pause menu and marks it as
    /// opened from gameplay.
    /// </summary>
    void StartGameProcessTouch(GameObject obj)
    {
        if (obj.name.Equals("PlaymodeSettingsBtn"))
        {
            _fromPauseMenu = true;
            ChangeState(MAIN_MENU_STATE.PAUSE_MENU);
        }
    }

    /// <summary>
    /// Entry for PAUSE_MENU. When this is a real pause rather than the start screen, the game is
    /// paused and a running blackout is hidden until resume. The start-menu group is hidden
    /// instantly and the pause group fades in. The settings button is removed, and the title moves
    /// to its pause position and fades in.
    /// </summary>
    void PauseMenuStart()
    {
        if (!showPauseMenuAsStartMenu)
        {
            PauseResumeGame.instance.OnPauseGame();
            if (blackOutEffect.isPlaying)
            {
                blackOutEffect.gameObjCached.SetActive(false);
            }
        }

        if (mainMenuSkeletons.isActive)
        {
            mainMenuSkeletons.ToggleSkeletonsVisibility(false);
        }
        pauseMenuSkeletons.FadeInAndIdle();

        playmodeSettingsBtn.SetActive(false);
        if (!_manAndJalbenorSkeleton.gameObj_Cached.activeSelf)
        {
            _manAndJalbenorSkeleton.gameObj_Cached.SetActive(true);
            _manAndJalbenorSkeleton.state.SetAnimation(0, "fade_in", false);
        }
        gameNameSkeleton.transform.localPosition = pauseMenuGameNameLblPos;
        gameNameSkeleton.gameObj_Cached.SetActive(true);
        gameNameSkeleton.state.SetAnimation(0, "fade_in", false);
        gameNameSkeleton.state.Complete += PauseMenuFadeInComplete;
    }

    /// <summary>
    /// Completions of other animations are ignored. After the title's fade_in, the handler removes
    /// itself and leaves the title and character idling.
    /// </summary>
    private void PauseMenuFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_in"))
        {
            return;
        }
        gameNameSkeleton.state.Complete -= PauseMenuFadeInComplete;
        gameNameSkeleton.state.SetAnimation(0, "idle", true);
        _manAndJalbenorSkeleton.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Handles taps on the pause menu's resume, options and exit buttons, matched by name.
    /// </summary>
    void PauseMenuTouch(GameObject obj)
    {
        if (obj.name.Equals("ResumeBtn"))
        {
            SoundManager.instance.PlaySoundByClipPath(startGameBtnSound);
            ChangeState(MAIN_MENU_STATE.RESUME_GAME);
        }
        else if (obj.name.Equals("OptionsBtn"))
        {
            SoundManager.instance.PlaySoundByClipPath(optionsBtnSound);
            PauseMenuGotoOptionsMenu();
        }
        else if (obj.name.Equals("ExitBtn"))
        {
            SoundManager.instance.PlaySoundByClipPath(krestikSound);
            ChangeState(MAIN_MENU_STATE.EXIT_CONFIRM);
        }
    }

    /// <summary>
    /// Fades out the title and pause group, while the character stays for the options menu. The end
    /// of the title's fade_out switches state.
    /// </summary>
    void PauseMenuGotoOptionsMenu()
    {
        gameNameSkeleton.state.SetAnimation(0, "fade_out", false);
        pauseMenuSkeletons.FadeOutInAndDisable();
        gameNameSkeleton.state.Complete += PauseMenuGotoOptionsFadeOutComplete;
    }

    private void PauseMenuGotoOptionsFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_out"))
        {
            return;
        }
        gameNameSkeleton.gameObj_Cached.SetActive(false);
        gameNameSkeleton.state.Complete -= PauseMenuGotoOptionsFadeOutComplete;
        ChangeState(MAIN_MENU_STATE.OPTIONS_MENU);
    }

    /// <summary>
    /// Entry for RESUME_GAME. It fades out the character, title and pause group, and the end of the
    /// title's fade_out decides what happens next.
    /// </summary>
    void ResumeGame()
    {
        _manAndJalbenorSkeleton.state.SetAnimation(0, "fade_out", false);
        gameNameSkeleton.state.SetAnimation(0, "fade_out", false);
        pauseMenuSkeletons.FadeOutInAndDisable();
        gameNameSkeleton.state.Complete += ResumeGameFadeOutComplete;
    }

    /// <summary>
    /// When the pause layout is the start screen, resuming means starting. If the last played
    /// chapter needs the full version, the purchase dialog is shown. Otherwise that chapter loads
    /// with a blackout and later pauses become real ones. After a real pause, the game resumes and
    /// a blackout hidden by PauseMenuStart is shown again. In the branches without the dialog,
    /// RESUME_GAME remains, so gameplay taps and Escape keep working.
    /// </summary>
    private void ResumeGameFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_out"))
        {
            return;
        }
        gameNameSkeleton.state.Complete -= ResumeGameFadeOutComplete;
        gameNameSkeleton.gameObj_Cached.SetActive(false);
        _manAndJalbenorSkeleton.gameObj_Cached.SetActive(false);
        if (showPauseMenuAsStartMenu && ChaptersManager.NeedGameUnlock(SavedData.lastPlayedChapter))
        {
            ShowBuyFullVersionDialog();
        }
        else
        {
            playmodeSettingsBtn.SetActive(true);
            if (showPauseMenuAsStartMenu)
            {
                showPauseMenuAsStartMenu = false;
                ChaptersManager.LoadChapterWithBlackout(SavedData.lastPlayedChapter);
            }
            else
            {
                PauseResumeGame.instance.OnResumeGame();
                if (blackOutEffect.isPlaying)
                {
                    blackOutEffect.gameObjCached.SetActive(true);
                }
            }
        }
    }

    #endregion PAUSE MENU

    #region CREDITS
    /// <summary>
    /// Entry for CREDITS_MENU. Both credit skeletons fade in, and the image's completion enables
    /// the tap collider and starts idle.
    /// </summary>
    void CreditsMenuStart()
    {
        SoundManager.instance.PlaySoundByClipPath(appearingSound);
        _creditsImageSkeleton.gameObj_Cached.SetActive(true);
        _creditsTextSkeleton.gameObj_Cached.SetActive(true);
        _creditsTextSkeleton.state.SetAnimation(0, "fade_in", false);
        _creditsImageSkeleton.state.SetAnimation(0, "fade_in", false);
        _creditsImageSkeleton.state.Complete += CredistMenuFadeInComplete;
    }

    private void CredistMenuFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        creaditsCollider.enabled = true;
        _creditsImageSkeleton.state.Complete -= CredistMenuFadeInComplete;
        _creditsImageSkeleton.state.SetAnimation(0, "idle", true);
        _creditsTextSkeleton.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Only a tap on the object named "CreditsImages" reacts, and it returns to options.
    /// </summary>
    void CreditsMenuProcessTouch(GameObject obj)
    {
        switch (obj.name)
        {
            case "CreditsImages":
                CreditsMenuGotoOptionsMenu();
                break;
            default: break;
        }
    }

    /// <summary>
    /// Blocks taps and fades both credit skeletons out. The end of the image's fade_out hides them
    /// and enters OPTIONS_MENU, where the credits icon is restored because _prevMenuState is
    /// CREDITS_MENU.
    /// </summary>
    void CreditsMenuGotoOptionsMenu()
    {
        creaditsCollider.enabled = false;
        _creditsImageSkeleton.state.SetAnimation(0, "fade_out", false);
        _creditsTextSkeleton.state.SetAnimation(0, "fade_out", false);
        _creditsImageSkeleton.state.Complete += CreditsMenuGotoOptionsFadeOutComplete;
    }

    private void CreditsMenuGotoOptionsFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_out"))
        {
            return;
        }
        _creditsImageSkeleton.state.Complete -= CreditsMenuGotoOptionsFadeOutComplete;
        _creditsImageSkeleton.gameObj_Cached.SetActive(false);
        _creditsTextSkeleton.gameObj_Cached.SetActive(false);
        ChangeState(MAIN_MENU_STATE.OPTIONS_MENU);
    }
    #endregion CREDITS

#pragma warning disable CS0649
    /// <summary>
    /// The serialized references below are set in the Inspector rather than by this class.
    /// </summary>
    [Header("Main menu")]
    [SerializeField]
    private MenuScreenSkeletonsHolder mainMenuSkeletons;
    [Header("Option menu")]
    public GameObject optionsMenuObject;
    [SerializeField]
    private SkeletonAnimation _plusBtnSkeleton;
    public GameObject leftArrowBtnObject;
    /// <summary>
    /// Fetched in Init from leftArrowBtnObject. The right arrow is handled the same way.
    /// </summary>
    private SkeletonAnimation _leftArrowBtnSkeleton;
    public GameObject rightArrowBtnObject;
    private SkeletonAnimation _rightArrowBtnSkeleton;
    [SerializeField]
    private SkeletonAnimation _chaptersSkeleton;
    [SerializeField]
    private SkeletonAnimation _soundSkeleton;
    [SerializeField]
    private SkeletonAnimation _soundOnSkeleton;
    [SerializeField]
    private SkeletonAnimation _languageChangeSkeleton;
    [SerializeField]
    private SkeletonAnimation _creditsSkeleton;

    /// <summary>
    /// The carousel position. The wraparound in OptionsMenuTouch keeps it within 0 to 3.
    /// </summary>
    private OPTIONS_MENU_STATE _optionsMenuState;
    /// <summary>
    /// The skeleton currently shown in the options carousel. All icon fades and swap handlers go
    /// through it.
    /// </summary>
    private SkeletonAnimation _crntIconSkeleton;

    [SerializeField]
    private SkeletonAnimation _manAndJalbenorSkeleton;
    [SerializeField]
    private SkeletonAnimation gameNameSkeleton;

    /// <summary>
    /// One entry per selectable language. The language button cycles through them in this order.
    /// </summary>
    [SerializeField]
    private LocalizedSkeleton[] languages;

    /// <summary>
    /// Index into languages of the applied language. It stays 0 when no saved language matched.
    /// </summary>
    private int currentLangugeIndex;

    [Header("Pause Menu")]
    [SerializeField]
    private MenuScreenSkeletonsHolder pauseMenuSkeletons;
    /// <summary>
    /// Local position the title moves to when the pause menu shows.
    /// </summary>
    [SerializeField]
    private Vector3 pauseMenuGameNameLblPos;

    [SerializeField]
    private SkeletonAnimation resumeSkeleton;
    /// <summary>
    /// A bone name picked from resumeSkeleton's data. Init also looks the same name up on
    /// btnToRotateBone.
    /// </summary>
    [SerializeField]
    [SpineBone(dataField: "resumeSkeleton")]
    private string boneToRotate;
    /// <summary>
    /// Colliders of the options screen. They are enabled only between its fade-in and the next
    /// fade-out.
    /// </summary>
    [SerializeField]
    private Collider2D[] optionsMenuColliders;

    /// <summary>
    /// The in-game settings button. It is hidden while the pause menu is open and repositioned
    /// every frame by SetSettingsButtonPosition.
    /// </summary>
    public GameObject playmodeSettingsBtn;
    public SkeletonAnimation playmodeSettingsBtnSkeleton;

    [Header("Chapters")]
    [SerializeField]
    private Collider2D selectChapterCollider;
    /// <summary>
    /// Chapter icons in chapter order, so index i shows chapter i + 1.
    /// </summary>
    [SerializeField]
    private SkeletonAnimation[] _chapterIconsSkeleton;

    private int _chaptersCrntIconIndex;
    private int _chaptersPrevIconIndex;
    /// <summary>
    /// False while an icon switch runs, which blocks further arrow taps in the picker.
    /// </summary>
    private bool _chaptersCanChangeChapterIcon = true;

    /// <summary>
    /// Alpha, from 0 to 1, for icons of chapters not yet unlocked.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float chapterLockedAlpha;

    [Header("Credits menu")]
    [SerializeField]
    private SkeletonAnimation _creditsImageSkeleton;
    [SerializeField]
    private SkeletonAnimation _creditsTextSkeleton;
    [SerializeField]
    private Collider2D creaditsCollider;

    [Header("Exit confirm")]
    [SerializeField]
    private MenuScreenSkeletonsHolder exitConfirmSkeletons;
    [SerializeField]
    private SkeletonAnimation btnToRotateBone;

    [Header("Full version dialog")]
    [SerializeField]
    private GameObject fullVersionDialogMainObject;
    [SerializeField]
    private Collider2D[] buyFullVersionDialogColliders;
    [SerializeField]
    private MenuScreenSkeletonsHolder buyFullVersionDialog;

    [Header("Sounds")]
    [AudioResourcesFile]
    public string backgroundMusic;
    [AudioResourcesFile]
    public string startGameBtnSound;
    [AudioResourcesFile]
    public string krestikSound;
    [AudioResourcesFile]
    public string appearingSound;
    [AudioResourcesFile]
    public string optionsBtnSound;
    /// <summary>
    /// The blackout effect, shared through SceneBlackOutInstanceHolder. Its isPlaying blocks Escape
    /// and decides what PauseMenuStart hides.
    /// </summary>
    [SerializeField]
    private ColorAnimation blackOutEffect;
    /// <summary>
    /// True while the pause layout serves as the start screen. In that case pausing does not pause
    /// a game, and Resume starts the last played chapter. It is set by Init from the unlocked count
    /// and by Cancel in the purchase dialog. It is cleared when a chapter loads from the picker or
    /// through Resume.
    /// </summary>
    private bool showPauseMenuAsStartMenu = false;
    #pragma warning restore CS0649
}
