/*
 * Runs the first scene's spaceship from its fade-in to the hand-off to the next chapter. Awake
 * starts a chain of tweens and Spine animation callbacks, and each completion callback starts the
 * next step: intro, home bubble, small problem, crash bubble, then the speech bubbles. StartCrash,
 * called from outside, begins the final problem, which ends with the trapdoor and NextChapter.
 * Meanwhile Update handles taps and the idle drift once the intro has ended. The flags start,
 * canIdle, moveToCrashPoint, showCrashBubbleComplete and isNeedShowFinalProblem control which
 * per-frame behaviour runs and keep the one-time steps from running twice.
 */
using System;
using Spine.Unity;
using UnityEngine;

public class Scene1KuthShipController : MonoBehaviour
{
    #region variables

    /// <summary>
    /// Holds a SkeletonAnimation and is shown with a fade_in then looping idle before each story
    /// bubble; its fade_out is triggered by "oval" events.
    /// </summary>
    public GameObject ovalGameObject;
    SkeletonAnimation _ovalSkeleton;
    /// <summary>
    /// Kept inactive until the intro tweens finish, so taps cannot hit any collider during the
    /// fly-in.
    /// </summary>
    public GameObject interactiveCollidersParent; // boxes for interaction

    [SerializeField]
    private SetOffsetBySpineBone_Multiple shipPartsToOffset;
    /// <summary>
    /// Passed to the background in Awake to set its scroll speed for this scene.
    /// </summary>
    [SerializeField] private float backgroundSpeed = 33.5f;

    [Header("Audio")]
    [AudioResourcesFile]
    public string backgroundMusicAtStart;

    [Header("Skeletons")]
    public SkeletonAnimation jalbenorBell;
    public SkeletonAnimation trapdoorSkeleton;
    public SkeletonAnimation informationBubbleHome;
    public SkeletonAnimation informationBubbleCrash;
    public SkeletonAnimation informationBubbleConfuse;
    public GameObject activeSpeechBubblesObj;
    public SkeletonAnimation shipFire;
    public SkeletonAnimation shipPiece;
    public GameObject shipRedLight;
    public SkeletonAnimation shipChart;

    /// <summary>
    /// Main ship skeleton. Tracks 0, 4 and 5 carry the story and idle animations, and the tap
    /// reactions use the higher tracks listed in the constants below.
    /// </summary>
    [GetComponentInEditor] public SkeletonAnimation _spaceshipSkeleton;

    [Header("Start game spaceship animation params")]
    [GetComponentInEditor] public ToggleSpineSlots spaceshipSlotsToggle; // включает\выключает слоты в похеоде, чтобы улучшить перфоманс, т.к. в похеде выключена оптимизация вычистения невиндимых вложений
    /// <summary>
    /// Duration of the first tween, which raises the alpha of the five ship skeletons from 0 to 1.
    /// </summary>
    public float spaceshipAlphaFadeTime;
    public float startAnimTime;
    public FadeParamsBase fadeParams;
    /// <summary>
    /// Start and end local positions of the fly-in. OnStartAnimationUpdate samples them by tween
    /// progress.
    /// </summary>
    public Vector3Range moveSpaceshipRange;
    public FloatRange scaleRange;

    /// <summary>
    /// Cached transform that the per-frame movement code writes to.
    /// </summary>
    private Transform transformCach;
    #endregion

    #region fields

    [Header("")]public bool start;
    public bool needToCrash;
    /// <summary>
    /// Set once ShipProblemSmallComplete has run. Later Complete events on the ship state then
    /// cannot restart the fire and red-light sequence.
    /// </summary>
    private bool showCrashBubbleComplete;
    bool canIdle; //  can do idle spacing animation
    /// <summary>
    /// One-shot guard so repeated StartCrash calls play the final problem only once.
    /// </summary>
    bool isNeedShowFinalProblem = true;

    #endregion
    
    #region consts
    /// <summary>
    /// Each tap reaction gets its own track so several can play at once without replacing the story
    /// and idle animations on tracks 0, 4 and 5. Track 10 is also used by "super_problem", so the
    /// nose tap is ignored while that plays.
    /// </summary>
    const int _NOSE_ANIMATION_ID = 10;
    const int _PIPE4_ANIMATION_ID = 11;
    const int _PIPE5_ANIMATION_ID = 12;
    const int _PIPE6_ANIMATION_ID = 13;
    const int _PIPE3_ANIMATION_ID = 14;
    const int _PIPE2_ANIMATION_ID = 15;
    const int _PIPE1_ANIMATION_ID = 16;
    const int _EAR_DOWN_ANIMATION_ID = 17;
    const int _EAR_UP_ANIMATION_ID = 18;
    const int _JALBENOR_ANIMATION_ID = 8;
    const int _NOZZLE_ANIMATION_ID = 20;
    const int _LEVER_TRIANGLE = 21;
    const int _LEVER_CIRCLE = 22;
    const int _LEVER_CROSS = 23;

    #endregion

    #region editor fields

    /// <summary>
    /// Used both as the Lerp rate factor in IdleSpacing and as the units-per-second rate of the
    /// move to POINT_TO_CRASH.
    /// </summary>
    public float speed = 2.5f;
    public float shipDirection = -0.5f;
    /// <summary>
    /// Countdown in seconds until the drift flips. IdleSpacing resets it to a literal 2 rather than
    /// to this serialized value.
    /// </summary>
    public float timeToChangeDirection = 2f;
    public float startRotateSpeed = 350f;

    #endregion

    #region chapter complete

    [Header("Chapter complete")][SerializeField] private GameObject nextChapterObject;
    [SerializeField] private GameObject objectToDestroy;

    #endregion

    bool moveToCrashPoint;

    /// <summary>
    /// Applied to localPosition, so it is relative to the parent transform.
    /// </summary>
    readonly Vector3 POINT_TO_CRASH = new Vector3(-1.36f, -6.61f, 0f);

    /// <summary>
    /// Set only when an ended touch hits a collider, and cleared in the same ProcessTouches call.
    /// </summary>
    bool needProcessTouch;

    /// <summary>
    /// Fades the ship in over spaceshipAlphaFadeTime, with interaction off and slots toggled off.
    /// Its completion starts the second tween in OnFadeAnimationComplete.
    /// </summary>
    void Awake()
    {
        BackgroundInstances.mainInstance.SetSpeedCoefficient(backgroundSpeed);

        SoundManager.instance.MixNewBackgroundMusicFromCurVolLvl(backgroundMusicAtStart, true);
        transformCach = transform;
        interactiveCollidersParent.SetActive(false);
        _ovalSkeleton = ovalGameObject.GetComponent<SkeletonAnimation>();
        // These skeletons are initialized by hand here, before their states are used later in the
        // sequence.
        trapdoorSkeleton.Initialize(false);
        informationBubbleHome.Initialize(false);
        informationBubbleConfuse.Initialize(false);
        informationBubbleCrash.Initialize(false);
        shipFire.Initialize(false);
        shipChart.state.SetAnimation(0, "grafik", true);

        SpineAnimationUtils.PlaySoundEvents(informationBubbleCrash.state);
        SpineAnimationUtils.PlaySoundEvents(informationBubbleHome.state);
        SpineAnimationUtils.PlaySoundEvents(_spaceshipSkeleton.state);

        spaceshipSlotsToggle.ToggleSlots(false);
        Tweener animation = new Tweener();
        // Groups the ship and its attached parts so one alpha value fades all five together.
        MultipleObjectsColorHolder spaceShipColorHolder = new MultipleObjectsColorHolder(new SpineColorHolder(_spaceshipSkeleton), new SpineColorHolder(shipPiece),
                                                                                         new SpineColorHolder(shipFire), new SpineColorHolder(trapdoorSkeleton),
                                                                                         new SpineColorHolder(jalbenorBell));
        // Tween progress runs 0 to 1 and is written straight into alpha, so the ship goes from
        // invisible to opaque.
        animation.TweenValue(spaceshipAlphaFadeTime, true);
        animation.AddOnCompleteListener(OnFadeAnimationComplete);
        animation.AddOnUpdateListener(progress =>
            {
                spaceShipColorHolder.alpha = progress;
            });
        // The tweener only advances while registered with UpdatableHolder.
        UpdatableHolder.instance.AddToUpdate(animation); 
    }

	void OnFadeAnimationComplete() {
        Tweener animation = new Tweener();
        // Second stage: over startAnimTime it scales and moves the ship through
        // OnStartAnimationUpdate, then calls AfterSpaceShipStartAnimation.
        animation.TweenValue(fadeParams, startAnimTime, true, Tweener.EAnimationType.ONCE);
        animation.AddOnCompleteListener(AfterSpaceShipStartAnimation);
        animation.AddOnUpdateListener(OnStartAnimationUpdate);
        UpdatableHolder.instance.AddToUpdate(animation);
    }

    /// <summary>
    /// Runs once the fly-in ends. It turns on taps, slots, idle drift and the Update loop, then
    /// opens the trapdoor, whose completion shows the home bubble.
    /// </summary>
    void AfterSpaceShipStartAnimation()
    {
        interactiveCollidersParent.SetActive(true);
        spaceshipSlotsToggle.ToggleSlots(true);

        canIdle = true;
        start = true;

        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(trapdoorSkeleton.state, "luk_is4eznie", ShowBubbleHome_Scene_1, 0);

        // Idle loops on tracks 4 and 5 are started again after ClearTracks, in
        // BubbleHomeScene1CompleteAnimation and ShipProblemSmallComplete.
        _spaceshipSkeleton.state.SetAnimation(4, "idle", true);
        _spaceshipSkeleton.state.SetAnimation(5, "buben4ik", true);
    }
    /// <summary>
    /// Uniform scale and position follow the same progress, so the ship grows as it flies in. For
    /// example, progress 0.5 gives the midpoint of scaleRange on all three axes.
    /// </summary>
    private void OnStartAnimationUpdate(float progress) {
        float scale = scaleRange.Lerp(progress);
        transformCach.localScale = new Vector3(scale, scale, scale);
        transformCach.localPosition = moveSpaceshipRange.GetLerpedValue(progress);
    }

    #region idle behavior

    /// <summary>
    /// Bobs the ship up and down until ShowFinalProblem clears canIdle. Every 2 seconds the sign of
    /// shipDirection flips.
    /// </summary>
    void IdleSpacing()
    {
        if (!canIdle)
        {
            return;
        }

        timeToChangeDirection -= Time.deltaTime;

        if (timeToChangeDirection <= 0)
        {
            shipDirection *= -1f;
            timeToChangeDirection = 2f;
        }

        Vector3 direction = new Vector3(0, shipDirection, 0);
        // Moves a fraction dt*speed of the way toward a point 0.5 units above or below. At 60 fps
        // and speed 2.5 that is 0.04 × 0.5 = 0.02 units per frame. The Vector2 cast sets z to 0.
        transformCach.position = (Vector2) Vector2.Lerp(transformCach.position,
                                                        transformCach.position + direction,
                                                        Time.deltaTime * speed);
    }

    #endregion

    /// <summary>
    /// Shows the looping "dom" bubble with the oval behind it. The bubble's "oval" event fades the
    /// oval out, and its Complete starts the small-problem step.
    /// </summary>
    void ShowBubbleHome_Scene_1()
    {
        SoundManager.instance.PlayStoryBubbleSound();

        informationBubbleHome.gameObj_Cached.SetActive(true);

        ovalGameObject.SetActive(true);
        _ovalSkeleton.state.SetAnimation(0, "fade_in", false);
        _ovalSkeleton.state.AddAnimation(0, "idle", true, 0);

        informationBubbleHome.state.SetAnimation(0, "dom", true);
        SpineAnimationUtils.RegisterAnimationEvent(informationBubbleHome.state, "oval", () =>
            {
                _ovalSkeleton.state.SetAnimation(0, "fade_out", false);
            }, 1);
        // "dom" loops, so Complete fires at the end of a loop rather than when the animation
        // stops.
        informationBubbleHome.state.Complete += BubbleHomeScene1CompleteAnimation;
    }

    /// <summary>
    /// Subscribed to the fire's Complete. It hides the fire after "menshe" and unsubscribes itself.
    /// </summary>
    private void HideShipFire(Spine.AnimationState state, int trackIndex, int loop)
    {
        // Only "menshe" on track 0 hides the fire; the nozzle animation has its own track.
        if (trackIndex != 0)
            return;
        shipFire.gameObj_Cached.SetActive(false);
        shipFire.state.Complete -= HideShipFire;
    }

    void BubbleHomeScene1CompleteAnimation(Spine.AnimationState state, int trackIndex, int loop)
    {
        informationBubbleHome.gameObj_Cached.SetActive(false);
        // Clears the idle loops on tracks 4 and 5 so "problem small" plays alone. They are
        // restarted in ShipProblemSmallComplete.
        _spaceshipSkeleton.state.ClearTracks();
        _spaceshipSkeleton.state.SetAnimation(0, "problem small", false);
        shipPiece.state.SetAnimation(0, "problem small", false);
        shipChart.state.SetAnimation(1, "problem small", false);
        _spaceshipSkeleton.state.Complete += ShipProblemSmallComplete;

        shipFire.state.SetAnimation(0, "menshe", false);
        shipFire.state.Complete += HideShipFire;
    }

    /// <summary>
    /// Handles Complete for any ship track. It acts only when the completing track is still playing
    /// "problem small", and only the first time.
    /// </summary>
    void ShipProblemSmallComplete(Spine.AnimationState state, int trackIndex, int loop)
    {
        if (showCrashBubbleComplete)
        {
            return;
        }
        // Completions from other tracks, or from a track that has moved on, are ignored.
        if (state.GetCurrent(trackIndex) == null || !state.GetCurrent(trackIndex).Animation.Name.Equals("problem small"))
        {
            return;
        }
        showCrashBubbleComplete = true;
        shipFire.gameObj_Cached.SetActive(true);
        shipFire.state.SetAnimation(0, "bolshe", false);
        // After "bolshe", the fire is queued to loop "fire" indefinitely.
        shipFire.state.AddAnimation(0, "fire", true, 0f);

        shipRedLight.SetActive(true);
        shipRedLight.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "kr_svet", true);

        _spaceshipSkeleton.state.SetAnimation(0, "statika", false);
        _spaceshipSkeleton.state.SetAnimation(4, "idle", true);
        _spaceshipSkeleton.state.SetAnimation(5, "buben4ik", true);
        // The ship now waits for "statika" to complete before showing the crash bubble.
        _spaceshipSkeleton.state.Complete += ShowCrashBubble;
    }

    /// <summary>
    /// Acts only on completion of "statika" and unsubscribes right away, so the crash bubble is
    /// shown once.
    /// </summary>
    void ShowCrashBubble(Spine.AnimationState state, int trackIndex, int loop)
    {
        if (_spaceshipSkeleton.state.GetCurrent(trackIndex) == null || !_spaceshipSkeleton.state.GetCurrent(trackIndex).Animation.Name.Equals("statika"))
        {
            return;
        }
        _spaceshipSkeleton.state.Complete -= ShowCrashBubble;
        informationBubbleCrash.gameObj_Cached.SetActive(true);

        ovalGameObject.SetActive(true);
        _ovalSkeleton.state.SetAnimation(0, "fade_in", false);
        _ovalSkeleton.state.AddAnimation(0, "idle", true, 0);
        
        SoundManager.instance.PlayStoryBubbleSound();
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(informationBubbleCrash.state, "scene1",
                                                                BubbleCrashScene1Complete, 0);
    }

    /// <summary>
    /// Hides the crash bubble, plays "statika2", and then passes control to
    /// Scene1BubblesController.StartShowBubble on the speech-bubble object.
    /// </summary>
    void BubbleCrashScene1Complete()
    {
        informationBubbleCrash.gameObj_Cached.SetActive(false);
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_spaceshipSkeleton.state, "statika2", activeSpeechBubblesObj.GetComponent<Scene1BubblesController>().StartShowBubble, 0);
    }

    /// <summary>
    /// Entry point for the crash sequence. It hides the home bubble in case it is still visible,
    /// then runs the guarded final problem.
    /// </summary>
    public void StartCrash()
    {
        informationBubbleHome.gameObj_Cached.SetActive(false);
        ShowFinalProblem();
    }

    void ShowFinalProblem()
    {
        if (!isNeedShowFinalProblem)
        {
            return;
        }
        isNeedShowFinalProblem = false;

        // Stops the idle drift so it does not fight the move toward POINT_TO_CRASH in Update.
        canIdle = false;

        shipPartsToOffset.StartFollowing();
        // Played on the nose track. Its completion brings up the skull bubble.
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_spaceshipSkeleton.state, "super_problem", FinalProblemAnimationSuccess, _NOSE_ANIMATION_ID);

        // From now on Update moves the ship toward POINT_TO_CRASH each frame.
        moveToCrashPoint = true;

        shipFire.state.SetAnimation(0, "menshe", false);
        shipFire.state.Complete += HideShipFire;
    }

    /// <summary>
    /// Shows the oval and the skull bubble. The bubble's events drive the trapdoor and the oval
    /// fade-out.
    /// </summary>
    void FinalProblemAnimationSuccess()
    {
        ovalGameObject.SetActive(true);
        _ovalSkeleton.state.SetAnimation(0, "fade_in", false);
        _ovalSkeleton.state.AddAnimation(0, "idle", true, 0);
        informationBubbleConfuse.gameObj_Cached.SetActive(true);
        SoundManager.instance.PlayStoryBubbleSound();
        informationBubbleConfuse.state.SetAnimation(0, "spi4_skull", false);
        informationBubbleConfuse.state.Event += BubbleSkullEvent;
        informationBubbleConfuse.state.Complete += InformationBubbleSkullAnimateComplete;
        
        
        // The same handler also listens to the ship's Complete, where any track-0 completion
        // passes its check.
        _spaceshipSkeleton.state.Complete += InformationBubbleSkullAnimateComplete;
    }

    /// <summary>
    /// Hides the skull bubble when "spi4_skull" completes or a track-0 completion arrives. It
    /// removes itself only from the bubble's state.
    /// </summary>
    void InformationBubbleSkullAnimateComplete(Spine.AnimationState state, int trackIndex, int loop)
    {
        if (state.GetCurrent(trackIndex) == null || !(state.GetCurrent(trackIndex).Animation.Name.Equals("spi4_skull") || trackIndex == 0))
        {
            return;
        }
        informationBubbleConfuse.state.Complete -= InformationBubbleSkullAnimateComplete;
        informationBubbleConfuse.gameObj_Cached.SetActive(false);
    }

    /// <summary>
    /// "luk" starts the trapdoor and the chapter ending. "oval" fades the oval out.
    /// </summary>
    void BubbleSkullEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (e.Data.Name.Equals("luk"))
        {
            CloseTrapdoor();
        }

        if (e.Data.Name.Equals("oval"))
        {
            _ovalSkeleton.state.SetAnimation(0, "fade_out", false);
            _ovalSkeleton.state.Complete += OvalFadeOutCompleteOnLeaveScene;
        }
    }

    /// <summary>
    /// Removes BubbleSkullEvent once the oval fade-out completes, so a "luk" event fired after that
    /// point would not reach CloseTrapdoor.
    /// </summary>
    void OvalFadeOutCompleteOnLeaveScene(Spine.AnimationState state, int trackIndex, int loop)
    {
        _ovalSkeleton.state.Complete -= OvalFadeOutCompleteOnLeaveScene;
        ovalGameObject.SetActive(false);
        informationBubbleConfuse.state.Event -= BubbleSkullEvent;
    }

    void CloseTrapdoor()
    {
        trapdoorSkeleton.gameObj_Cached.SetActive(true);
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(trapdoorSkeleton.state, "luk_poyavlenie", NextChapter, 0);
    }

    /// <summary>
    /// Reports the chapter complete, destroys this ship and objectToDestroy, and activates the next
    /// chapter object.
    /// </summary>
    void NextChapter()
    {
        ChaptersManager.ChapterComplete(false);

        Destroy(gameObject);
        Destroy(objectToDestroy);
        nextChapterObject.SetActive(true);
    }

    #region touch logic

    /// <summary>
    /// Maps a collider's GameObject name to a one-shot animation on its own track. The animation
    /// starts only when that track has no current entry, so taps during a playing reaction are
    /// ignored. Names that match nothing do nothing.
    /// </summary>
    void DoTouch(GameObject obj)
    {
        if (obj.name.Equals("Nose"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_NOSE_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_NOSE_ANIMATION_ID,
                                                       "nos",
                                                       false);
            }
        }
        if (obj.name.Equals("Truba4"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_PIPE4_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_PIPE4_ANIMATION_ID,
                                                       "truba4",
                                                       false);
            }
        }
        if (obj.name.Equals("Truba5"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_PIPE5_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_PIPE5_ANIMATION_ID,
                                                       "truba5",
                                                       false);
            }
        }
        if (obj.name.Equals("Truba6"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_PIPE6_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_PIPE6_ANIMATION_ID,
                                                       "truba6",
                                                       false);
            }
        }
        if (obj.name.Equals("Truba3"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_PIPE3_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_PIPE3_ANIMATION_ID,
                                                       "truba3",
                                                       false);
            }
        }
        if (obj.name.Equals("Truba2"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_PIPE2_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_PIPE2_ANIMATION_ID,
                                                       "truba2",
                                                       false);
            }
        }

        if (obj.name.Equals("Truba1"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_PIPE1_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_PIPE1_ANIMATION_ID,
                                                       "truba1",
                                                       false);
            }
        }

        if (obj.name.Equals("EarDown"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_EAR_DOWN_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_EAR_DOWN_ANIMATION_ID,
                                                       "uxo_niz",
                                                       false);
            }
        }
        
        if (obj.name.Equals("EarUp"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_EAR_UP_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_EAR_UP_ANIMATION_ID,
                                                       "uxo_verx",
                                                       false);
            }
        }
        

        // Jalbenor's tap reaction is blocked while track 9 is busy.
        if (_spaceshipSkeleton.state.GetCurrent(Scene1BubblesController.SHIP_ANIMATION_TRACK_ID) == null)
        {
            if (obj.name.Equals("JalbenorInteractive"))
            {
                if (_spaceshipSkeleton.state.GetCurrent(_JALBENOR_ANIMATION_ID) == null)
                {
                    _spaceshipSkeleton.state.SetAnimation(_JALBENOR_ANIMATION_ID,
                                                          "reakziya_na_kasanie",
                                                          false);
                }
            }
        }

        if (obj.name.Equals("Nozzle"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_NOZZLE_ANIMATION_ID) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_NOZZLE_ANIMATION_ID, 
                                                      "soplo", 
                                                      false);
                // The nozzle also plays "soplo" on the fire skeleton, on track 20 rather than
                // track 0, so HideShipFire is not triggered by it.
                shipFire.GetComponent<SkeletonAnimation>().state.SetAnimation(_NOZZLE_ANIMATION_ID, 
                                                                              "soplo",
                                                                              false);
            }
        }

        if (obj.name.Equals("lever_triangle"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_LEVER_TRIANGLE) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_LEVER_TRIANGLE,
                                                      "ri4ag_treug",
                                                      false);
            }
        }
        if (obj.name.Equals("lever_circle"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_LEVER_CIRCLE) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_LEVER_CIRCLE,
                                                      "ri4ag_krug",
                                                      false);
            }
        }
        if (obj.name.Equals("lever_cross"))
        {
            if (_spaceshipSkeleton.state.GetCurrent(_LEVER_CROSS) == null)
            {
                _spaceshipSkeleton.state.SetAnimation(_LEVER_CROSS,
                                                      "ri4ag_krestik",
                                                      false);
            }
        }

    }

    /// <summary>
    /// Mouse clicks hit-test on button-down and return early on a hit. Touches use only the first
    /// touch and act when it ends, raycasting from its world point.
    /// </summary>
    void ProcessTouches()
    {
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit2D hit = JalbenorUtils.Raycast2D();
            if (hit)
            {
                DoTouch(hit.transform.gameObject);
                return;
            }
        }

        GameObject touchedObj = null;
        if (Input.touchCount > 0)
        {
            var touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Ended)
            {
                
                RaycastHit2D hit = JalbenorUtils.Raycast2D((Vector2)JalbenorUtils.mainCamera.ScreenToWorldPoint(touch.position));
                if (hit)
                {
                    touchedObj = hit.transform.gameObject;
							needProcessTouch = true;
                }
            }
        }

        // needProcessTouch is reset every time, so a hit is handled at most once.
        if (needProcessTouch) {
            if (touchedObj != null) {
                DoTouch(touchedObj);
            }
            needProcessTouch = false;
        }
    }

    #endregion

    /// <summary>
    /// Does nothing until the intro ends and start is set. Then it handles taps, the crash movement
    /// and the idle drift every frame.
    /// </summary>
    void Update()
    {
        if (!start)
        {
            return;
        }

        ProcessTouches();

        if (moveToCrashPoint)
        {
            // MoveTowards moves at most speed × dt units per frame. At speed 2.5 that is 2.5 units
            // per second toward POINT_TO_CRASH, stopping exactly on it.
            transformCach.localPosition = Vector3.MoveTowards(transformCach.localPosition, POINT_TO_CRASH, Time.deltaTime * speed);
            // Scale is held at 1 during the crash move.
            transformCach.localScale = new Vector3(1, 1, 1);
        }
        IdleSpacing();
    }
}
