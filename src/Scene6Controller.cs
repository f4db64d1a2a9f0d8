/*
 * Runs one interactive scene as a state machine over SCENE_STATES. In order, _jalbenorSkeleton
 * looks around, detaches parts on each side, optionally assembles a treasure from dragged details
 * and solves a final drag bubble, and then gameController changes the scene. Each Update runs a
 * countdown, then input, then ProcessGameLogic, which calls a state's start method only once,
 * after ChangeState flags a change. Start methods begin Spine animations and subscribe handlers to
 * Complete or custom events. Each handler checks the animation or event name, unsubscribes and
 * calls ChangeState, so most progress happens in these callbacks rather than in Update.
 */
using System;
using UnityEngine;
using Spine;
using Spine.Unity;
using UnityEngine.UI;

public class Scene6Controller : SceneObjectBase
{
    /// <summary>
    /// ProcessGameLogic gives most states a start method that runs on entry. DoTouch reacts to taps
    /// only in the idle states it lists. UNKNOWN is the default value, so _sceneState starts there
    /// and nothing happens until ChangeState is first called.
    /// </summary>
    private enum SCENE_STATES
    {
        UNKNOWN,
        START_SCENE,
        JALBENOR_EYE_IDLE_LEFT,
        JALBENOR_EYE_MOVE_RIGHT,
        JALBENOR_EYE_PLAY_DO_NOT_FOUND_LEFT,
        JALBENOR_EYE_IDLE_RIGHT,
        JALBENOR_EYE_MOVE_LEFT,
        JALBENOR_EYE_PLAY_DO_NOT_FOUND_RIGHT,
        JALBENOR_HAND_IDLE_LEFT,
        JALBENOR_HAND_MOVE_RIGHT,
        JALBENOR_PART_1,
        JALBENOR_PART_2,
        JALBENOR_PART_3,
        JALBENOR_HAND_IDLE_RIGHT,
        JALBENOR_HAND_MOVE_LEFT,
        JALBENOR_PART_4,
        JALBENOR_PART_5,
        JALBENOR_PART_6,
        JALBENOR_GOTO_SUN_IDLE_LEFT,
        JALBENOR_GOTO_SUN_MOVE_RIGHT,
        JALBENOR_GOTO_SUN_IDLE_RIGHT,
        JALBENOR_GOTO_SUN_MOVE_LEFT,
        JALBENOR_WANT_PLAY_WITH_DETAILS_START,
        JALBENOR_MAKE_TREASURE,
        JALBENOR_SHOW_FINAL_BUBBLE,
        JALBENOR_GOTO_SUN_START,
        JALBENOR_IDLE_LEFT_FOR_FINAL_LEAVE_SCENE,
        JALBENOR_IDLE_RIGHT_FOR_FINAL_LEAVE_SCENE,
        JALBENOR_MOVE_RIGHT_FINAL_LEAVE_SCENE,
        JALBENOR_MOVE_LEFT_FINAL_LEAVE_SCENE,
        JALBENOR_SHOW_HOME_BUBBLE_FINAL_LEAVE_SCENE,
        JALBENOR_MOVE_RIGHT_FOR_START_PLAY_WITH_DETAILS,
        JALBENOR_MOVE_TO_7_SCENE,
    };
    /// <summary>
    /// Holds UNKNOWN until Start or ActivateObject calls ChangeState; UNKNOWN has no case in
    /// ProcessGameLogic, DoTouch or JalbenorAnimations.
    /// </summary>
    private SCENE_STATES _sceneState;


    /// <summary>
    /// Starts true, so the first ProcessGameLogic pass runs whatever state Start or ActivateObject
    /// set. It is cleared at the end of every pass that gets past the early return.
    /// </summary>
    private bool _sceneWasChanged = true;
    /// <summary>
    /// Makes StartFinalBubble play the bubble sound on its first call only; the later calls from
    /// the sun and moon handlers skip it.
    /// </summary>
    private bool _playFinalBubbleSound = true;
    /// <summary>
    /// Local position the small treasure snaps back to on mouse release and after any accepted drop
    /// on the moon, sun or fish target.
    /// </summary>
    private Vector3 _smallTreasureDefPos = new Vector3(0,65,10);
    /// <summary>
    /// Gate for FinalBubbleTouch. It is cleared when a sun or moon sequence starts and set again by
    /// that sequence's negation handler, so drags are ignored while the sequence plays.
    /// </summary>
    private bool _isCanTouchFinalBubble = true;
    /// <summary>
    /// Body skeleton. Walks and part animations are played on it and on _rightHandJalbenorSkeleton
    /// together, mostly under the same animation name.
    /// </summary>
    public SkeletonAnimation _jalbenorSkeleton;
    public GameObject rightHandJalbenorGameObject;
    /// <summary>
    /// Cached from rightHandJalbenorGameObject in Start, or in ActivateObject if that finds it
    /// still null.
    /// </summary>
    private SkeletonAnimation _rightHandJalbenorSkeleton;

    //Arrows
    public SkeletonAnimation _rightArrowSkeleton;
    /// <summary>
    /// Both arrows are shown and hidden through gameObj_Cached. DoTouch recognises taps on them by
    /// the GameObject names "RightArrow" and "LeftArrow".
    /// </summary>
    public SkeletonAnimation _leftArrowSkeleton;

    //Eye Bubble
    public GameObject detailBubbleGameObject;
    /// <summary>
    /// One detail bubble serves the eye states and the go-to-sun right idle. It is moved between
    /// _detailLeftPosition and _detailRightPosition, and DoTouch matches taps on it by the name
    /// "DetailBubble".
    /// </summary>
    private SkeletonAnimation _detailBubbleSkeleton;


    //Oval Bubble For Not Fount action
    public GameObject ovalBubbleGameObject;
    /// <summary>
    /// The oval bubble backs the not-found animation, the treasure outlines and the final bubbles.
    /// _ovalFlipY records whether its Y rotation has already been set.
    /// </summary>
    private SkeletonAnimation _ovalBubbleSkeleton;

    //Do not found animation bubble
    public SkeletonAnimation _doNotFoundBubbleSkeleton;

    //Hand Bubble
    public GameObject handBubbleGameObject;
    /// <summary>
    /// Parts 3 and 6 have no PartData entry, so their completion lives in these two flags.
    /// AllPartsComplete does not read them; only Part3AnimationComplete and Part6AnimationComplete
    /// check them together with it.
    /// </summary>
    private bool _part3Complete = false, _part6Complete = false;

    /// <summary>
    /// Hand bubble, placed at _handLeftPosition or _handRightPosition. DoTouch matches taps on it
    /// by the name "HandBubble".
    /// </summary>
    private SkeletonAnimation _handBubbleSkeleton;

    //Parts data

    public PartData[] partsData;
    /// <summary>
    /// Seconds to wait in JALBENOR_WANT_PLAY_WITH_DETAILS_START before StartPlayWithDetails runs.
    /// It is set to -1 once it fires and never reset, so the idea sequence can start only once per
    /// component lifetime.
    /// </summary>
    float _timeToStartIdeaAnimation = 1.5f;

    /// <summary>
    /// Inspector-configured pair for one detachable part. partSkeleton plays the detach and
    /// assembly animations, and compareSkeleton is shown briefly when the body fires the compare
    /// event. completed is set by InteractWithPart when the part's own detach animation ends.
    /// partsData[0] and [1] serve the left side, [2] and [3] the right.
    /// </summary>
    [System.Serializable]
    public class PartData
    {
        [HideInInspector]
        public bool completed = false;
        public SkeletonAnimation partSkeleton;
        public SkeletonAnimation compareSkeleton;
    }

    //Down Arrow
    public GameObject downArrowGameObject;
    /// <summary>
    /// Down arrow, matched in DoTouch by the name "DownArrow". It is only ever placed at
    /// _downArrowLeftPosition.
    /// </summary>
    private SkeletonAnimation _downArrowSkeleton;

    /// <summary>
    /// Supplies isFromStation and Level5FullComplete for branching, and GotoScene5From6 and
    /// MoveTo7Scene for leaving the scene.
    /// </summary>
    public GameController5_9 gameController;
    //Outlines
    public GameObject outlineTreasure1GameObject;
    /// <summary>
    /// Three outline targets. MakeTreasureTouch pairs detail N (N from 1 to 3) with outline N by
    /// the last digit of the touched object's name.
    /// </summary>
    private SkeletonAnimation _outlineTreasure1Skeleton;
    public GameObject outlineTreasure2GameObject;
    private SkeletonAnimation _outlineTreasure2Skeleton;
    public GameObject outlineTreasure3GameObject;
    private SkeletonAnimation _outlineTreasure3Skeleton;

    //Details
    public GameObject detail1GameObject;
    /// <summary>
    /// Four draggable details. MakeTreasureTouch stores their starting local positions in
    /// _detailNDefaultPos on its first call, and a released detail snaps back to that position.
    /// </summary>
    private SkeletonAnimation _detail1Skeleton;
    public GameObject detail2GameObject;
    private SkeletonAnimation _detail2Skeleton;
    public GameObject detail3GameObject;
    private SkeletonAnimation _detail3Skeleton;
    public GameObject detail4GameObject;
    private SkeletonAnimation _detail4Skeleton;


    //Final Bubble

    public GameObject smallTreasureGameObject;
    /// <summary>
    /// Draggable piece of the final bubble. FinalBubbleTouch moves it and tests it through
    /// finalBubbleTreasureBC.
    /// </summary>
    private SkeletonAnimation _smallTreasureSkeleton;

    public GameObject moonSunGameObject;
    /// <summary>
    /// Moon and sun targets of the final bubble. On the fish path this skeleton also plays
    /// "sun_moon_in_fish".
    /// </summary>
    private SkeletonAnimation _moonSunSkeleton;

    public GameObject shipsGameObject;
    /// <summary>
    /// Ships piece of the final bubble; it plays "scene6_moe" near the end of the fish path.
    /// </summary>
    private SkeletonAnimation _shipsSkeleton;

    public GameObject exchangeGameObject;
    /// <summary>
    /// Plays "sun" or "moon" right after the treasure is dropped on that target.
    /// </summary>
    private SkeletonAnimation _exchangeSkeleton;

    public GameObject notFlyGameObject;
    /// <summary>
    /// Plays "kuth_fly_sun" or "kuth_fly_moon" after the exchange animation. StartFinalBubble hides
    /// it again.
    /// </summary>
    private SkeletonAnimation _notFlySkeleton;

    //Fish Small
    public GameObject fishSmallGameObject;
    /// <summary>
    /// Fish speech bubble. StartFinalBubble shows it only once both the sun and moon drops have
    /// played, and from then on it is the third drop target.
    /// </summary>
    private SpeechBubbleController _fishSmallSpeechBubble;
    public GameObject homeBubbleGameObject;
    /// <summary>
    /// Plays "dom2" at the end of the fish path and when the ship bubble is tapped. Its "oval"
    /// event fades the oval out.
    /// </summary>
    private SkeletonAnimation _homeBubbleSkeleton;    

    public GameObject shipBubbleGameObject;
    /// <summary>
    /// Tapped by the name "ShipBubble" in JALBENOR_IDLE_RIGHT_FOR_FINAL_LEAVE_SCENE; it is placed
    /// at _detailRightPosition.
    /// </summary>
    private SkeletonAnimation _shipBubbleSkeleton;

    //Final bubble
    public GameObject treasureRootObject;
    /// <summary>
    /// StartFinalBubble hides treasureRootObject and shows finalBubbleRootObject, swapping the
    /// assembly layout for the final bubble layout.
    /// </summary>
    public GameObject finalBubbleRootObject;
    /// <summary>
    /// True while the small treasure follows the pointer in FinalBubbleTouch.
    /// </summary>
    private bool _isTouchFinalBubbleTreasure = false;
    /// <summary>
    /// Record which of the sun and moon sequences have finished; the fish target appears only when
    /// both are true.
    /// </summary>
    bool _touchSunComplete = false, _touchMoonComplete = false;

    public BoxCollider2D finalBubbleMoonBC;
    public BoxCollider2D finalBubbleSunBC;
    public BoxCollider2D finalBubbleTreasureBC;
    /// <summary>
    /// Tested with bounds.Intersects against finalBubbleTreasureBC in FinalBubbleTouch, in the
    /// order moon, sun, fish.
    /// </summary>
    public BoxCollider2D finalBubbleFishBC;

    //Create Treasure
    private bool _ovalFlipY = false;
    /// <summary>
    /// Drag state for MakeTreasureTouch. _offset and _screenPoint keep the grab point under the
    /// pointer, and _selectedTreasure is the parent of the touched collider, which is the object
    /// actually moved.
    /// </summary>
    bool _isTouchTreasure = false;
    Vector3 _offset;
    Vector3 _screenPoint;
    GameObject _selectedTreasure;
    Vector3 _detail1DefaultPos, _detail2DefaultPos, _detail3DefaultPos, _detail4DefaultPos;
    /// <summary>
    /// Digit at the end of the touched object's name. It keeps its last value after release, so
    /// each later mouse-up snaps that same detail back again.
    /// </summary>
    int _selectedTreasureIndex;

    SkeletonAnimation _selectedOutLineObjectSkeleton;

    /// <summary>
    /// _selectedOutLineBC is null for detail 4, before the first press and after every release.
    /// When it is null the overlap test is skipped, so such a detail can be dragged but never
    /// placed.
    /// </summary>
    BoxCollider2D _selectedOutLineBC;
    BoxCollider2D _selectedTreasureBC;

    /// <summary>
    /// Counts details dropped onto outlines. Details 1 to 3 are each deactivated once placed, so
    /// none is counted twice, and the third placement runs ShowJalbenorOkForFinalBubble.
    /// </summary>
    int _counterOfCompletedDetailsInTreasure = 0;


    //For more animations

    private Vector3 _detailLeftPosition = new Vector3(-266, 20, 10);
    /// <summary>
    /// Local positions for the bubble when _jalbenorSkeleton stands on the left or right;
    /// _detailRightPosition is also used for the ship bubble.
    /// </summary>
    private Vector3 _detailRightPosition = new Vector3(175, 18, 10);

    private Vector3 _handLeftPosition = new Vector3(-261, 38, 10);
    private Vector3 _handRightPosition = new Vector3(181, 41, 10);

    private Vector3 _downArrowLeftPosition = new Vector3(-266, 16, 10);

    /// <summary>
    /// Makes MakeTreasureTouch capture the detail start positions on its first call only, before
    /// any drag has moved them.
    /// </summary>
    private bool _needInitializeDefaultPositions = true;

    /// <summary>
    /// Setting the state it already holds is ignored and leaves _sceneWasChanged as it was, so
    /// ChangeState cannot re-run a start method. That is why the sun and moon handlers, which
    /// finish inside JALBENOR_SHOW_FINAL_BUBBLE, call StartFinalBubble themselves. A change made
    /// during touch handling is picked up by ProcessGameLogic later in the same Update.
    /// </summary>
    void ChangeState(SCENE_STATES newState)
    {
        if (_sceneState == newState)
        {
            return;
        }
        _sceneState = newState;
        _sceneWasChanged = true;
        Debug.Log(newState);
    }

    /// <summary>
    /// Re-initialises the body and registers body and right hand with
    /// JalbenorInteractiveController. Interaction is turned off here, and each idle start method
    /// turns it back on. The camera is anchored at the origin with BOTTOM anchoring. Arriving from
    /// the station picks the entry state by Level5FullComplete; any other arrival keeps the state
    /// Start chose.
    /// </summary>
    public override void ActivateObject()
    {
        base.ActivateObject();
        _jalbenorSkeleton.Initialize(false);
        // This may run before Start has cached the right hand, so the component is fetched here
        // when the field is still null.
        if (_rightHandJalbenorSkeleton == null)
        {
            _rightHandJalbenorSkeleton = rightHandJalbenorGameObject.GetComponent<SkeletonAnimation>();
        }

        JalbenorInteractiveController.instance.SetCurrentJalbenorSkeleton(_jalbenorSkeleton, new SkeletonAnimation[] {_jalbenorSkeleton, _rightHandJalbenorSkeleton});
        JalbenorInteractiveController.instance.interactiveEnabled = false;
        CameraAnimation.instance.SetCameraAnchoredPosition(new Vector3(0, 0, 0), true, CameraAnimation.EAncorType.BOTTOM);

        // With level 5 not fully complete, play starts at the go-to-sun choice on the left.
        // Otherwise it walks straight into the treasure game through
        // JALBENOR_MOVE_RIGHT_FOR_START_PLAY_WITH_DETAILS.
        if (gameController.isFromStation() && !gameController.Level5FullComplete())
        {
            ChangeState(SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_LEFT);
        }
        else if (gameController.isFromStation() && gameController.Level5FullComplete())
        {
            ChangeState(SCENE_STATES.JALBENOR_MOVE_RIGHT_FOR_START_PLAY_WITH_DETAILS);
        }
    }

    /// <summary>
    /// Caches every SkeletonAnimation used later, initialises the skeletons referenced directly,
    /// hooks sound events and subscribes JalbenorAnimations. Entering from the station leaves the
    /// state choice to ActivateObject; any other entry starts the eye idle on the left.
    /// </summary>
    void Start () {
        //Initialize skeletons
        for (int i = 0; i < partsData.Length; i++)
        {
            // Each part and compare skeleton is initialised with Initialize(false) before
            // InteractWithPart or the assembly later sets animations on it.
            partsData[i].partSkeleton.Initialize(false);
            partsData[i].compareSkeleton.Initialize(false);
        }
        _jalbenorSkeleton.Initialize(false);
        // PlaySoundEvents hooks sound playback to this state's events. The same call is made for
        // the not-found bubble, the home bubble and the ships.
        SpineAnimationUtils.PlaySoundEvents(_jalbenorSkeleton.state);
        _rightHandJalbenorSkeleton = rightHandJalbenorGameObject.GetComponent<SkeletonAnimation>();
        

        _rightArrowSkeleton.Initialize(false);
        _leftArrowSkeleton.Initialize(false);

        _detailBubbleSkeleton = detailBubbleGameObject.GetComponent<SkeletonAnimation>();

        _ovalBubbleSkeleton = ovalBubbleGameObject.GetComponent<SkeletonAnimation>();

        _doNotFoundBubbleSkeleton.Initialize(false);
        SpineAnimationUtils.PlaySoundEvents(_doNotFoundBubbleSkeleton.state);

        _handBubbleSkeleton = handBubbleGameObject.GetComponent<SkeletonAnimation>();

        _downArrowSkeleton = downArrowGameObject.GetComponent<SkeletonAnimation>();

        _outlineTreasure1Skeleton = outlineTreasure1GameObject.GetComponent<SkeletonAnimation>();
        _outlineTreasure2Skeleton = outlineTreasure2GameObject.GetComponent<SkeletonAnimation>();
        _outlineTreasure3Skeleton = outlineTreasure3GameObject.GetComponent<SkeletonAnimation>();

        _detail1Skeleton = detail1GameObject.GetComponent<SkeletonAnimation>();
        _detail2Skeleton = detail2GameObject.GetComponent<SkeletonAnimation>();
        _detail3Skeleton = detail3GameObject.GetComponent<SkeletonAnimation>();
        _detail4Skeleton = detail4GameObject.GetComponent<SkeletonAnimation>();

        _smallTreasureSkeleton = smallTreasureGameObject.GetComponent<SkeletonAnimation>();
        _moonSunSkeleton = moonSunGameObject.GetComponent<SkeletonAnimation>();
        _shipsSkeleton = shipsGameObject.GetComponent<SkeletonAnimation>();
        _exchangeSkeleton = exchangeGameObject.GetComponent<SkeletonAnimation>();
        _notFlySkeleton = notFlyGameObject.GetComponent<SkeletonAnimation>();

        _fishSmallSpeechBubble = fishSmallGameObject.GetComponent<SpeechBubbleController>();
        _homeBubbleSkeleton = homeBubbleGameObject.GetComponent<SkeletonAnimation>();
        SpineAnimationUtils.PlaySoundEvents(_homeBubbleSkeleton.state);

        _shipBubbleSkeleton = shipBubbleGameObject.GetComponent<SkeletonAnimation>();

        // JalbenorAnimations receives the Complete event for every animation on the body. It acts
        // only on the walk animations "1-2" and "2-1", which hand control to the matching idle
        // state.
        _jalbenorSkeleton.state.Complete += JalbenorAnimations;
        SpineAnimationUtils.PlaySoundEvents(_shipsSkeleton.state);
        // Station arrivals are handled by ActivateObject. Any other entry begins with the eye
        // sequence on the left.
        if(!gameController.isFromStation())
        { 
            ChangeState(SCENE_STATES.JALBENOR_EYE_IDLE_LEFT);
        }
    }
	
	/// <summary>
	/// The order matters. The countdown may start the idea sequence, touch handling may call
	/// ChangeState, and ProcessGameLogic then runs the new state's start method in the same frame.
	/// </summary>
	void Update () 
	{
        PermanentUpdate();
        ProcessTouch();
        ProcessGameLogic();
    }

    /// <summary>
    /// Runs every frame, unlike ProcessGameLogic, which acts only after a change. It holds the
    /// countdown for JALBENOR_WANT_PLAY_WITH_DETAILS_START.
    /// </summary>
    private void PermanentUpdate()
    {
        switch (_sceneState)
        {
            case SCENE_STATES.JALBENOR_WANT_PLAY_WITH_DETAILS_START:
            {
                // -1 marks the countdown as used up. Example: starting at 1.5 with 0.02 s frames,
                // it reaches 0 after about 75 frames and StartPlayWithDetails runs; every later
                // frame in this state returns here.
                if (_timeToStartIdeaAnimation == -1)
                {
                    return;
                }
                _timeToStartIdeaAnimation -= Time.deltaTime;
                if (_timeToStartIdeaAnimation <= 0)
                {
                    _timeToStartIdeaAnimation = -1;
                    StartPlayWithDetails();
                }
                    break;
            }
        }
    }

    #region Touch Logic

    /// <summary>
    /// JALBENOR_MAKE_TREASURE and JALBENOR_SHOW_FINAL_BUBBLE take over input with per-frame drag
    /// handling, and all other states get tap handling. A mouse press that hits a 2D collider is
    /// dispatched at once; otherwise the first touch is dispatched in its Ended phase. A tap that
    /// misses every collider does nothing.
    /// </summary>
    public void ProcessTouch()
    {
        if (_sceneState == SCENE_STATES.JALBENOR_MAKE_TREASURE)
        {
           MakeTreasureTouch();
           return;
        }
        if (_sceneState == SCENE_STATES.JALBENOR_SHOW_FINAL_BUBBLE)
        {
           FinalBubbleTouch();
           return;
        }
        bool fingerDown = false;
        if (Input.GetMouseButtonDown(0))
        {
            // A zero-length raycast at the pointer's world XY returns the collider under the
            // pointer, if there is one.
            Vector2 mousePositionInWorldSpace = new Vector2(JalbenorUtils.mainCamera.ScreenToWorldPoint(Input.mousePosition).x,
                JalbenorUtils.mainCamera.ScreenToWorldPoint(Input.mousePosition).y);
            RaycastHit2D hit = Physics2D.Raycast(mousePositionInWorldSpace, Vector2.zero, 0f);
            if (hit)
            {
                DoTouch(hit.transform.gameObject);
                return;
            }
        }
        GameObject touchObject = null;
        if (Input.touchCount > 0)
        {
            // Only the first touch counts, and only in its Ended phase; touches in other phases
            // are not dispatched.
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Ended)
            {
                Vector2 mousePositionInWorldSpace = new Vector2(JalbenorUtils.mainCamera.ScreenToWorldPoint(touch.position).x,
                    JalbenorUtils.mainCamera.ScreenToWorldPoint(touch.position).y);
                RaycastHit2D hit = Physics2D.Raycast(mousePositionInWorldSpace, Vector2.zero, 0f);
                if (hit)
                {
                   touchObject = hit.transform.gameObject;
                   fingerDown = true;
                }
            }
        }

        // fingerDown is true only when the ended touch hit a collider, so touchObject is never
        // null inside this branch.
        if (fingerDown)
        {
            DoTouch(touchObject);
            fingerDown = false;
        }
        else
        {
            return;
        }
        
    }

    /// <summary>
    /// Maps the tapped object's name to a state change for the current idle state. Moving and
    /// animating states have no case, so taps during a sequence are ignored and cannot start a
    /// second one. In the go-to-sun right idle, "DetailBubble" reruns the right-side not-found
    /// sequence, which ends back in that idle once every partsData entry is complete.
    /// </summary>
    private void DoTouch(GameObject obj)
    {
        switch (_sceneState)
        {
            case SCENE_STATES.JALBENOR_EYE_IDLE_LEFT:
                {
                    if (obj.name.Equals("RightArrow"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_EYE_MOVE_RIGHT);
                    }
                    if (obj.name.Equals("DetailBubble"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_EYE_PLAY_DO_NOT_FOUND_LEFT);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_EYE_IDLE_RIGHT:
                {
                    if (obj.name.Equals("LeftArrow"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_EYE_MOVE_LEFT);
                    }
                    if (obj.name.Equals("DetailBubble"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_EYE_PLAY_DO_NOT_FOUND_RIGHT);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_HAND_IDLE_LEFT:
                {
                    if (obj.name.Equals("RightArrow"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_HAND_MOVE_RIGHT);
                    }
                    // StartGetPartLeft chooses which part state to enter; it does nothing once all
                    // left parts are done.
                    if (obj.name.Equals("HandBubble"))
                    {

                        StartGetPartLeft();
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_HAND_IDLE_RIGHT:
                {
                    if (obj.name.Equals("LeftArrow"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_HAND_MOVE_LEFT);
                    }
                    if (obj.name.Equals("HandBubble"))
                    {
                        StartGetPartRight();
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_LEFT:
                {
                    if (obj.name.Equals("RightArrow"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_GOTO_SUN_MOVE_RIGHT);
                    }
                    // The down arrow leaves the scene through StartGotoSun and
                    // gameController.GotoScene5From6.
                    if (obj.name.Equals("DownArrow"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_GOTO_SUN_START);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_RIGHT:
                {
                    if (obj.name.Equals("LeftArrow"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_GOTO_SUN_MOVE_LEFT);
                    }
                    if (obj.name.Equals("DetailBubble"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_EYE_PLAY_DO_NOT_FOUND_RIGHT);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_IDLE_LEFT_FOR_FINAL_LEAVE_SCENE:
                {
                    if (obj.name.Equals("RightArrow"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_MOVE_RIGHT_FINAL_LEAVE_SCENE);
                    }
                    if (obj.name.Equals("DownArrow"))
                    {
                        // Here the down arrow leads to StartMoveTo7Scene instead.
                        ChangeState(SCENE_STATES.JALBENOR_MOVE_TO_7_SCENE); 
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_IDLE_RIGHT_FOR_FINAL_LEAVE_SCENE:
                {
                    // The ship bubble plays the home bubble sequence, which then returns to this
                    // same idle.
                    if (obj.name.Equals("ShipBubble"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_SHOW_HOME_BUBBLE_FINAL_LEAVE_SCENE);
                    }
                    if (obj.name.Equals("LeftArrow"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_MOVE_LEFT_FINAL_LEAVE_SCENE);
                    }
                    break;
                }
        }
    }

    #endregion

    /// <summary>
    /// Runs a state's start method once, on the first Update after ChangeState. States with no work
    /// here, such as UNKNOWN, JALBENOR_MAKE_TREASURE and JALBENOR_WANT_PLAY_WITH_DETAILS_START,
    /// only clear the flag; their work is driven by ProcessTouch or PermanentUpdate.
    /// </summary>
    private void ProcessGameLogic()
    {
        if (!_sceneWasChanged)
        {
            return;
        }
        switch (_sceneState)
        {
            case SCENE_STATES.START_SCENE:
                {
                    StartScene();
                    break;
                }
            case SCENE_STATES.JALBENOR_EYE_IDLE_LEFT:
                {
                    StartEyeIdleLeft();
                    break;
                }
            case SCENE_STATES.JALBENOR_EYE_MOVE_RIGHT:
                {
                    EyeMoveRight();
                    break;
                }
            case SCENE_STATES.JALBENOR_EYE_IDLE_RIGHT:
                {
                    EyeIdleRight();
                    break;
                }
            case SCENE_STATES.JALBENOR_EYE_MOVE_LEFT:
                {
                    EyeMoveLeft();
                    break;
                }
            case SCENE_STATES.JALBENOR_EYE_PLAY_DO_NOT_FOUND_LEFT:
                {
                    StartDoNotFoundLeft();
                    break;
                }
            case SCENE_STATES.JALBENOR_EYE_PLAY_DO_NOT_FOUND_RIGHT:
                {
                    StartDoNotFoundRight();
                    break;
                }
            case SCENE_STATES.JALBENOR_HAND_IDLE_LEFT:
                {
                    StartIdleHandLeft();
                    break;
                }
            case SCENE_STATES.JALBENOR_HAND_IDLE_RIGHT:
                {
                    StartIdleHandRight();
                    break;
                }
            case SCENE_STATES.JALBENOR_HAND_MOVE_RIGHT:
                {
                    HandStartMoveRight();
                    break;
                }
            case SCENE_STATES.JALBENOR_HAND_MOVE_LEFT:
                {
                    HandStartMoveLeft();
                    break;
                }
            case SCENE_STATES.JALBENOR_PART_1:
                {
                    Part1Start();
                    break;
                }
            case SCENE_STATES.JALBENOR_PART_2:
                {
                    Part2Start();
                    break;
                }
            case SCENE_STATES.JALBENOR_PART_3:
                {
                    Part3Start();
                    break;
                }
            case SCENE_STATES.JALBENOR_PART_4:
                {
                    Part4Start();
                    break;
                }
            case SCENE_STATES.JALBENOR_PART_5:
                {
                    Part5Start();
                    break;
                }
            case SCENE_STATES.JALBENOR_PART_6:
                {
                    Part6Start();
                    break;
                }
            case SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_LEFT:
                {
                    StartGotoSunIdleLeft();
                    break;
                }
            case SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_RIGHT:
                {
                    StartGotoSunIdleRight();
                    break;
                }
            case SCENE_STATES.JALBENOR_GOTO_SUN_MOVE_RIGHT:
                {
                    StartGotoSunMoveRight();
                    break;
                }
            case SCENE_STATES.JALBENOR_GOTO_SUN_MOVE_LEFT:
                {
                    StartGotoSunMoveLeft();
                    break;
                }
            case SCENE_STATES.JALBENOR_GOTO_SUN_START:
                {
                    StartGotoSun();
                    break;
                }
            // No start method is called here; PermanentUpdate counts down in this state and then
            // calls StartPlayWithDetails.
            case SCENE_STATES.JALBENOR_WANT_PLAY_WITH_DETAILS_START:
            {
                    break;
                }
            case SCENE_STATES.JALBENOR_SHOW_FINAL_BUBBLE:
                {
                    StartFinalBubble();
                    break;
                }
            case SCENE_STATES.JALBENOR_IDLE_LEFT_FOR_FINAL_LEAVE_SCENE:
                {
                    StartIdleLeftForFinalLeaveScene();
                    break;
                }
            case SCENE_STATES.JALBENOR_MOVE_RIGHT_FINAL_LEAVE_SCENE:
                {
                    StartMoveRightForFinalLeaveScene();
                    break;
                }
            case SCENE_STATES.JALBENOR_IDLE_RIGHT_FOR_FINAL_LEAVE_SCENE:
                {
                    StartIdleRightForFinalLeaveScene();
                    break;
                }
            case SCENE_STATES.JALBENOR_SHOW_HOME_BUBBLE_FINAL_LEAVE_SCENE:
                {
                    FinalLeaveSceneShowHomeBubble();
                    break;
                }
            case SCENE_STATES.JALBENOR_MOVE_LEFT_FINAL_LEAVE_SCENE:
                {
                    StartMoveLeftForFinalLeaveScene();
                    break;
                }
            case SCENE_STATES.JALBENOR_MOVE_RIGHT_FOR_START_PLAY_WITH_DETAILS:
                {
                    StartMoveRightSideForPlayWithDetails();
                    break;
                }
            case SCENE_STATES.JALBENOR_MOVE_TO_7_SCENE:
                {
                    StartMoveTo7Scene();
                    break;
                }
        }
        // Cleared after the start method returns. A start method must therefore not call
        // ChangeState synchronously, or the new state's start method would never run; transitions
        // come from input or animation callbacks instead.
        _sceneWasChanged = false;
    }

    #region Jalbenor Animation Complete Callback

    /// <summary>
    /// Receives every Complete on the body state and turns the end of a walk into the matching
    /// idle. "1-2" ends in a right-side state and "2-1" in a left-side one, and the current state
    /// chooses which one. For example, "1-2" ending in JALBENOR_HAND_MOVE_RIGHT leads to
    /// JALBENOR_HAND_IDLE_RIGHT, and in JALBENOR_MOVE_RIGHT_FOR_START_PLAY_WITH_DETAILS it starts
    /// the wait before the treasure game. The name is checked because Complete fires for every body
    /// animation.
    /// </summary>
    void JalbenorAnimations(Spine.AnimationState state, int trackIndex, int loop)
    {
        switch (_sceneState)
        {
            case SCENE_STATES.START_SCENE:
                {
                    break;
                }
            case SCENE_STATES.JALBENOR_EYE_MOVE_RIGHT:
                {
                    if (state.GetCurrent(trackIndex).Animation.Name.Equals("1-2"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_EYE_IDLE_RIGHT);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_EYE_MOVE_LEFT:
                {
                    if (state.GetCurrent(trackIndex).Animation.Name.Equals("2-1"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_EYE_IDLE_LEFT);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_HAND_MOVE_RIGHT:
                {
                    if (state.GetCurrent(trackIndex).Animation.Name.Equals("1-2"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_HAND_IDLE_RIGHT);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_HAND_MOVE_LEFT:
                {
                    if (state.GetCurrent(trackIndex).Animation.Name.Equals("2-1"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_HAND_IDLE_LEFT);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_GOTO_SUN_MOVE_RIGHT:
                {
                    if (state.GetCurrent(trackIndex).Animation.Name.Equals("1-2"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_RIGHT);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_GOTO_SUN_MOVE_LEFT:
                {
                    if (state.GetCurrent(trackIndex).Animation.Name.Equals("2-1"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_LEFT);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_MOVE_RIGHT_FINAL_LEAVE_SCENE:
                {
                    if (state.GetCurrent(trackIndex).Animation.Name.Equals("1-2"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_IDLE_RIGHT_FOR_FINAL_LEAVE_SCENE);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_MOVE_LEFT_FINAL_LEAVE_SCENE:
                {
                    if (state.GetCurrent(trackIndex).Animation.Name.Equals("2-1"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_IDLE_LEFT_FOR_FINAL_LEAVE_SCENE);
                    }
                    break;
                }
            case SCENE_STATES.JALBENOR_MOVE_RIGHT_FOR_START_PLAY_WITH_DETAILS:
                {
                    if (state.GetCurrent(trackIndex).Animation.Name.Equals("1-2"))
                    {
                        ChangeState(SCENE_STATES.JALBENOR_WANT_PLAY_WITH_DETAILS_START);
                    }
                    break;
                }
        }
    }
    #endregion

    #region Scene Start

    private void StartScene()
    {
    }

    /// <summary>
    /// Passes the "1-2" walk on body and right hand to ExecuteActionAfterInteractiveAnimation as a
    /// deferred action. JalbenorAnimations catches its end in whichever move-right state is
    /// current.
    /// </summary>
    private void JalbenorMoveRightInsideBoat()
    { JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() =>
        {
            _rightHandJalbenorSkeleton.state.SetAnimation(0, "1-2", false);
            _jalbenorSkeleton.state.SetAnimation(0, "1-2", false);
        });
    }

    /// <summary>
    /// Mirror of JalbenorMoveRightInsideBoat, using "2-1". Its end is caught by JalbenorAnimations
    /// in the current move-left state.
    /// </summary>
    void JalbenorMoveLeftInsideBoat()
    {
        JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() => 
        {
            _rightHandJalbenorSkeleton.state.SetAnimation(0, "2-1", false);
            _jalbenorSkeleton.state.SetAnimation(0, "2-1", false);
        });
    }

    #endregion

    #region Eye Left

    /// <summary>
    /// Initialize new state, present eye idle on the left
    /// </summary>
    void StartEyeIdleLeft()
    {
        // Each idle start method enables interaction this way; ActivateObject is where it is
        // turned off.
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        _rightArrowSkeleton.gameObj_Cached.SetActive(true);
        _rightArrowSkeleton.state.SetAnimation(0, "fide_in", false);

        detailBubbleGameObject.SetActive(true);
        detailBubbleGameObject.transform.localPosition = _detailLeftPosition;
        _detailBubbleSkeleton.state.SetAnimation(0, "fide_in", false);
        // The arrow and bubble switch to their looping idles only when the bubble's "fide_in"
        // ends; the arrow's own "fide_in" is not waited for.
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_detailBubbleSkeleton.state, "fide_in", () =>
        {
            _rightArrowSkeleton.state.SetAnimation(0, "idle", true);
            _detailBubbleSkeleton.state.SetAnimation(0, "smotrit", true);
        }, 0);
    }

    /// <summary>
    /// Jalbenor moves right, complete state go to eye idle right
    /// </summary>
    void EyeMoveRight()
    {
        // Both fade out, but only the detail bubble's "fide_aut" is waited for before both are
        // hidden and the walk starts. The walk's end leads to EyeIdleRight.
        _rightArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_detailBubbleSkeleton.state, "fide_aut", () =>
        {
            _rightArrowSkeleton.gameObj_Cached.SetActive(false);
            detailBubbleGameObject.SetActive(false);
            JalbenorMoveRightInsideBoat();
        }, 0);
    }

    #endregion

    #region Eye Right

    /// <summary>
    /// Eye idle on the right
    /// </summary>
    void EyeIdleRight()
    {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        _leftArrowSkeleton.gameObj_Cached.SetActive(true);
        _leftArrowSkeleton.state.SetAnimation(0, "fide_in", false);

        detailBubbleGameObject.SetActive(true);
        // The same bubble object is moved to the right-side position rather than a second bubble
        // being shown.
        detailBubbleGameObject.transform.localPosition = _detailRightPosition;
        _detailBubbleSkeleton.state.SetAnimation(0, "fide_in", false);
        
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_detailBubbleSkeleton.state, "fide_in", () =>
        {
            _leftArrowSkeleton.state.SetAnimation(0, "idle", true);
            _detailBubbleSkeleton.state.SetAnimation(0, "smotrit", true);
        }, 0);
    }

    /// <summary>
    /// Jalbenor move left (complete on eyeidleleft)
    /// </summary>
    void EyeMoveLeft()
    {
        // Mirror of EyeMoveRight. The "2-1" walk's end returns to JALBENOR_EYE_IDLE_LEFT.
        _leftArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_detailBubbleSkeleton.state, "fide_aut", () =>
        {
            detailBubbleGameObject.SetActive(false);
            _leftArrowSkeleton.gameObj_Cached.SetActive(false);
            JalbenorMoveLeftInsideBoat();
        }, 0);
    }


    #endregion

    #region Do Not Found

    /// <summary>
    /// Starts the left not-found chain. The arrow and bubble fade, the body plays
    /// "oglyadelsya_verh", the oval and not-found bubble play, and the body plays
    /// "oglyadelsya_verh2" before the hand idle on the left. Each link is a handler that checks the
    /// animation or event name, removes itself and starts the next link.
    /// </summary>
    void StartDoNotFoundLeft()
    {
        _rightArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        _detailBubbleSkeleton.state.SetAnimation(0, "fide_aut", false);
        _detailBubbleSkeleton.state.Complete += DoNotFoundLeftFadeOutDetailComplete;
    }

    void DoNotFoundLeftFadeOutDetailComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("fide_aut"))
        {
            // Removed before anything else, so later "fide_aut" completions on the shared detail
            // bubble, such as in EyeMoveRight, do not restart this chain.
            _detailBubbleSkeleton.state.Complete -= DoNotFoundLeftFadeOutDetailComplete;
            _rightArrowSkeleton.gameObj_Cached.SetActive(false);
            detailBubbleGameObject.SetActive(false);

            JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() =>
            {
                _jalbenorSkeleton.state.SetAnimation(0, "oglyadelsya_verh", false);
                _rightHandJalbenorSkeleton.state.SetAnimation(0, "oglyadelsya_verh", false);
                // Subscribed inside the deferred action, so it is attached only once the
                // look-around has actually been started.
                _jalbenorSkeleton.state.Complete += DoNotFoundJalbenorLookAroundComplete;
            });
        }
    }

    void DoNotFoundJalbenorLookAroundComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("oglyadelsya_verh"))
        {
            return;
        }
        ovalBubbleGameObject.SetActive(true);
        _doNotFoundBubbleSkeleton.gameObj_Cached.SetActive(true);
        _jalbenorSkeleton.state.Complete -= DoNotFoundJalbenorLookAroundComplete;
        // Three handlers run side by side. The oval's "fade_in" leads to its idle, the "oval"
        // event fades the oval out, and the end of "fish_station2" moves the chain on.
        _ovalBubbleSkeleton.state.SetAnimation(0, "fade_in", false);
        _ovalBubbleSkeleton.state.Complete += OvalNotFoundLeftFadeInComplete;
        _doNotFoundBubbleSkeleton.state.SetAnimation(0, "fish_station2", false);
        _doNotFoundBubbleSkeleton.state.Event += OvalIdleEventForNotFoundLeft;
        _doNotFoundBubbleSkeleton.state.Complete += EyeIdleLeftDoNotFoundAnimateComplete;
    }

    void OvalNotFoundLeftFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("fade_in"))
        {
            _ovalBubbleSkeleton.state.Complete -= OvalNotFoundLeftFadeInComplete;
            _ovalBubbleSkeleton.state.SetAnimation(0, "idle", true);
        }    
    }

    void OvalIdleEventForNotFoundLeft(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (e.Data.name == "oval")
            {
                _doNotFoundBubbleSkeleton.state.Event -= OvalIdleEventForNotFoundLeft;
                // The oval is deactivated only after its "fade_out" has finished.
                JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_ovalBubbleSkeleton.state, "fade_out", () =>
                {
                    _ovalBubbleSkeleton.gameObj_Cached.SetActive(false);
                }, 0);
            }       
    }

    void EyeIdleLeftDoNotFoundAnimateComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("fish_station2"))
        {
            _doNotFoundBubbleSkeleton.state.Complete -= EyeIdleLeftDoNotFoundAnimateComplete;
            _doNotFoundBubbleSkeleton.gameObj_Cached.SetActive(false);
            // Only the body plays "oglyadelsya_verh2", and the next handler listens on the body
            // state for its end.
            _jalbenorSkeleton.state.SetAnimation(0, "oglyadelsya_verh2", false);
            _jalbenorSkeleton.state.Complete += EyeIdleLeftJalbenorLookAround2Complete;
        }
    }

    void EyeIdleLeftJalbenorLookAround2Complete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("oglyadelsya_verh2"))
        {
            return;
        }
        _jalbenorSkeleton.state.Complete -= EyeIdleLeftJalbenorLookAround2Complete;
        // After the not-found sequence on the left, play continues with detaching the left-side
        // parts.
        ChangeState(SCENE_STATES.JALBENOR_HAND_IDLE_LEFT);
    }



    /// <summary>
    /// Right-side version of the not-found chain. The first fade is awaited through a callback, the
    /// oval is mirrored, and the chain ends in either the go-to-sun right idle or the hand right
    /// idle.
    /// </summary>
    void StartDoNotFoundRight()
    {
        _leftArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        _detailBubbleSkeleton.state.SetAnimation(0, "fide_aut", false);
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_detailBubbleSkeleton.state, "fide_aut", () =>
        {
            _leftArrowSkeleton.gameObj_Cached.SetActive(false);
            detailBubbleGameObject.SetActive(false);


            JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() =>
            {
                _jalbenorSkeleton.state.SetAnimation(0, "oglyadelsya_verh", false);
                _jalbenorSkeleton.state.Complete += EyeIdleRightDoNotFoundLookAroundComplete;
                _rightHandJalbenorSkeleton.state.SetAnimation(0, "oglyadelsya_verh", false);
            });
        }, 0);
    }

    void EyeIdleRightDoNotFoundLookAroundComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("oglyadelsya_verh"))
        {
            return;
        }
        _jalbenorSkeleton.state.Complete -= EyeIdleRightDoNotFoundLookAroundComplete;
        ovalBubbleGameObject.SetActive(true);
        // A 180 degree Y rotation mirrors the oval for the right side. _ovalFlipY records this, so
        // StartPlayWithDetailsIdeaComplete does not rotate it again.
        ovalBubbleGameObject.transform.localEulerAngles = new Vector3(0, 180, 0);
        _ovalFlipY = true;
        _doNotFoundBubbleSkeleton.gameObj_Cached.SetActive(true);
        _ovalBubbleSkeleton.state.SetAnimation(0, "fade_in", false);
        _ovalBubbleSkeleton.state.Complete += OvalNotFoundRightFadeInComplete;
        _doNotFoundBubbleSkeleton.state.SetAnimation(0, "fish_station2", false);
        _doNotFoundBubbleSkeleton.state.Event += OvalIdleEventForNotFoundRight;
        _doNotFoundBubbleSkeleton.state.Complete += EyeIdleRightDoNotFoundAnimateComplete;

    }

    void OvalNotFoundRightFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("fade_in"))
        {
            _ovalBubbleSkeleton.state.Complete -= OvalNotFoundRightFadeInComplete;
            _ovalBubbleSkeleton.state.SetAnimation(0, "idle", true);
        }
    }

    void OvalIdleEventForNotFoundRight(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        // As on the left side, this keys on the "oval" event.
        if (e.Data.name == "oval")
        {
                _doNotFoundBubbleSkeleton.state.Event -= OvalIdleEventForNotFoundRight;
                // Unlike the left side, the oval is not deactivated here.
                // EyeIdleRightDoNotFoundAnimateComplete hides it when "fish_station2" ends.
                _ovalBubbleSkeleton.state.SetAnimation(0, "fade_out", false);
        }
    }

    void EyeIdleRightDoNotFoundAnimateComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("fish_station2"))
        {
            _doNotFoundBubbleSkeleton.state.Complete -= EyeIdleRightDoNotFoundAnimateComplete;
            _doNotFoundBubbleSkeleton.gameObj_Cached.SetActive(false);
            ovalBubbleGameObject.SetActive(false);
            _jalbenorSkeleton.state.SetAnimation(0, "oglyadelsya_verh2", false );
            _jalbenorSkeleton.state.Complete += EyeIdleRightDoNotFoundLookAround2Complete;

        }
    }

    void EyeIdleRightDoNotFoundLookAround2Complete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("oglyadelsya_verh2"))
        {
            return;
        }
        _jalbenorSkeleton.state.Complete -= EyeIdleRightDoNotFoundLookAround2Complete;
        // AllPartsComplete reads only partsData, so parts 3 and 6 do not affect this choice.
        // Example: with all four partsData entries completed, the right idle offers the go-to-sun
        // choice instead of the hand.
        ChangeState(AllPartsComplete() ? SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_RIGHT : SCENE_STATES.JALBENOR_HAND_IDLE_RIGHT);
    }

    #endregion

    #region Hand left


    /// <summary>
    /// Shows the hand bubble and right arrow. Their looping idles start when the hand bubble's
    /// "fide_in" ends, through IdleHandLeftFadeInBubblesComplete.
    /// </summary>
    void StartIdleHandLeft()
    {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        handBubbleGameObject.SetActive(true);
        handBubbleGameObject.transform.localPosition = _handLeftPosition;
        _handBubbleSkeleton.state.SetAnimation(0, "fide_in", false);
        _rightArrowSkeleton.gameObj_Cached.SetActive(true);
        _rightArrowSkeleton.state.SetAnimation(0, "fide_in", false);

        _handBubbleSkeleton.state.Complete += IdleHandLeftFadeInBubblesComplete;

    }

    void IdleHandLeftFadeInBubblesComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("fide_in"))
        {
            _handBubbleSkeleton.state.Complete -= IdleHandLeftFadeInBubblesComplete;
            _rightArrowSkeleton.state.SetAnimation(0, "idle", true);
            _handBubbleSkeleton.state.SetAnimation(0, "idle", true);
        }
    }
    /// <summary>
    /// Touch to hand
    /// </summary>
    void StartGetPartLeft()
    {
        // The left side hands out parts in a fixed order: partsData[0] (part 1), partsData[1]
        // (part 2), then part 3 tracked by _part3Complete. When all three are done, the tap
        // changes nothing. A PartData entry counts as done only when its own part animation ends,
        // separately from the body's animation.
        if (!partsData[0].completed)
        {
            ChangeState(SCENE_STATES.JALBENOR_PART_1);
        }
        else if (!partsData[1].completed)
        {
            ChangeState(SCENE_STATES.JALBENOR_PART_2);
        }
        else if (!_part3Complete)
        {
            ChangeState(SCENE_STATES.JALBENOR_PART_3);
        }
    }

    #endregion

    #region Hand right


    void StartIdleHandRight()
    {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        // The position is set before activation here and after it on the left; both place the
        // bubble before its "fide_in" starts.
        handBubbleGameObject.transform.localPosition = _handRightPosition;
        handBubbleGameObject.SetActive(true);
        _handBubbleSkeleton.state.SetAnimation(0, "fide_in", false);
        _leftArrowSkeleton.gameObj_Cached.SetActive(true);
        _leftArrowSkeleton.state.SetAnimation(0, "fide_in", false);

        _handBubbleSkeleton.state.Complete += IdleHandRightFadeInBubblesComplete;

    }

    void IdleHandRightFadeInBubblesComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("fide_in"))
        {
            _handBubbleSkeleton.state.Complete -= IdleHandRightFadeInBubblesComplete;
            _leftArrowSkeleton.state.SetAnimation(0, "idle", true);
            _handBubbleSkeleton.state.SetAnimation(0, "idle", true);
        }
    }

    void StartGetPartRight()
    {
        // The right side order is partsData[2] (part 4), partsData[3] (part 5), then part 6
        // tracked by _part6Complete.
        if (!partsData[2].completed)
        {
            ChangeState(SCENE_STATES.JALBENOR_PART_4);
        }
        else if (!partsData[3].completed)
        {
            ChangeState(SCENE_STATES.JALBENOR_PART_5);
        }
        else if (!_part6Complete)
        {
            ChangeState(SCENE_STATES.JALBENOR_PART_6);
        }
    }
    
    #endregion

    #region Hand move right
    /// <summary>
    /// Start scene move from idle left to idle right
    /// </summary>
    void HandStartMoveRight()
    {
        // Waits for the hand bubble's "fide_aut", then hides the bubble and arrow and starts the
        // "1-2" walk. JalbenorAnimations then enters JALBENOR_HAND_IDLE_RIGHT.
        _rightArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_handBubbleSkeleton.state, "fide_aut", () =>
        {
            _rightArrowSkeleton.gameObj_Cached.SetActive(false);
            handBubbleGameObject.SetActive(false);

            JalbenorMoveRightInsideBoat();
        }, 0);
    }

    /// <summary>
    /// Mirror of HandStartMoveRight. The "2-1" walk's end enters JALBENOR_HAND_IDLE_LEFT.
    /// </summary>
    void HandStartMoveLeft()
    {
        _leftArrowSkeleton.state.SetAnimation(0, "fide_aut", false);

        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_handBubbleSkeleton.state, "fide_aut", () =>
        {
            _leftArrowSkeleton.gameObj_Cached.SetActive(false);
            handBubbleGameObject.SetActive(false);

            JalbenorMoveLeftInsideBoat();
        }, 0);
    }



    #endregion

    #region Parts

    /// <summary>
    /// True when every partsData entry has completed set; an empty array gives true. Parts 3 and 6,
    /// which have no entry, are not included.
    /// </summary>
    bool AllPartsComplete()
    {
        for (int i = 0; i < partsData.Length; i++)
        {
            if (!partsData[i].completed)
            {
                return false;
            }
        }
        return true;        
    }

    /// <summary>
    /// Shared sequence for parts 1, 2, 4 and 5. After the hand bubble fades and the interactive
    /// controller runs the action, the right hand is shown and the body, right hand and part
    /// skeleton all play detachPartAnimationName. The body's end moves to newSceneState. The body's
    /// showCompareBubbleEventName event briefly shows the compare skeleton. The part's own end
    /// marks it completed.
    /// </summary>
    private void InteractWithPart(SkeletonAnimation arrowSkeleton, PartData partData, string detachPartAnimationName, string showCompareBubbleEventName, string soundEventName, SCENE_STATES newSceneState)
    {
        arrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        // Only the hand bubble's "fide_aut" is waited for. The arrow is a parameter because the
        // left side uses the right arrow and the right side the left arrow.
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_handBubbleSkeleton.state, "fide_aut", () =>
        {
            handBubbleGameObject.SetActive(false);
            arrowSkeleton.gameObj_Cached.SetActive(false);
            JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() =>
            {
                rightHandJalbenorGameObject.SetActive(true);
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, detachPartAnimationName, () =>
                {
                    ChangeState(newSceneState);
                }, 0);
                _rightHandJalbenorSkeleton.state.SetAnimation(0, detachPartAnimationName, false);
                SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, soundEventName, "Scene6/", true);

                // The compare skeleton is activated, plays "animation" once, and is deactivated
                // again by the Complete handler below.
                SpineAnimationUtils.RegisterAnimationEvent(_jalbenorSkeleton.state, showCompareBubbleEventName, () =>
                {
                    partData.compareSkeleton.gameObj_Cached.SetActive(true);
                    partData.compareSkeleton.state.SetAnimation(0, "animation", false);
                    partData.compareSkeleton.state.Complete += (state, trackIndex, loopCount) =>
                    {
                        partData.compareSkeleton.gameObj_Cached.SetActive(false);
                    };
                }, 1);

                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(partData.partSkeleton.state, detachPartAnimationName, () =>
                {
                    // Raises the detached part's sorting order to 5. The assembly later changes
                    // partsData[3]'s order to -10.
                    partData.partSkeleton.getMeshRenderer.sortingOrder = 5;
                    // This flag is what StartGetPartLeft, StartGetPartRight and AllPartsComplete
                    // read; the clip "upalo" plays at the same moment.
                    partData.completed = true;
                    SoundManager.instance.PlaySoundByClipName("upalo");
                }, 0);

            });

        }, 0);       
    }

    void Part1Start()
    {
        // Part 1 is partsData[0] with animation "scene6_part1", compare event "sravnenie1" and
        // sound "skrip3", and it returns to the left hand idle.
        InteractWithPart(_rightArrowSkeleton, partsData[0], "scene6_part1", "sravnenie1", "skrip3", SCENE_STATES.JALBENOR_HAND_IDLE_LEFT);
    }

    void Part2Start()
    {
        // Part 2 is partsData[1] with "scene6_part2", "sravnenie2" and "skrip2", and it also
        // returns to the left hand idle.
        InteractWithPart(_rightArrowSkeleton, partsData[1], "scene6_part2", "sravnenie2", "skrip2", SCENE_STATES.JALBENOR_HAND_IDLE_LEFT);
    }

    /// <summary>
    /// Part 3 plays "scene6_part5" on body and right hand only, with no part skeleton and no
    /// compare bubble. Its end is handled by Part3AnimationComplete, which sets _part3Complete.
    /// </summary>
    void Part3Start()
    {
        _rightArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_handBubbleSkeleton.state, "fide_aut", () =>
        {
            handBubbleGameObject.SetActive(false);
            _rightArrowSkeleton.gameObj_Cached.SetActive(false);
            JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() =>
            {

                rightHandJalbenorGameObject.SetActive(true);
                _jalbenorSkeleton.state.SetAnimation(0, "scene6_part5", false);
                _rightHandJalbenorSkeleton.state.SetAnimation(0, "scene6_part5", false);

                // Listens on the body state; the handler ignores other animations and removes
                // itself once "scene6_part5" ends.
                _jalbenorSkeleton.state.Complete += Part3AnimationComplete;
            });
        }, 0);

    }

    void Part3AnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_part5"))
        {
            return;
        }
        _jalbenorSkeleton.state.Complete -= Part3AnimationComplete;
        _part3Complete = true;
        // When all partsData entries and both flags are done, a fully complete level 5 walks right
        // into the treasure game; otherwise the go-to-sun idle on the left starts. If any part is
        // still missing, play returns to the left hand idle.
        if (AllPartsComplete() && _part3Complete && _part6Complete)
        {
            ChangeState(gameController.Level5FullComplete() ? SCENE_STATES.JALBENOR_MOVE_RIGHT_FOR_START_PLAY_WITH_DETAILS : SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_LEFT);
        }
        else
        {
            ChangeState(SCENE_STATES.JALBENOR_HAND_IDLE_LEFT);
        }
    }

    void Part4Start()
    {
        // Part 4 is partsData[2] with animation "scene6_part3", compare event "sravnenie3" and
        // sound "skrip2", and it returns to the right hand idle.
        InteractWithPart(_leftArrowSkeleton, partsData[2], "scene6_part3", "sravnenie3", "skrip2", SCENE_STATES.JALBENOR_HAND_IDLE_RIGHT);
    }

    void Part5Start()
    {
        // An extra "zvuk" sound from "Shared/" is registered on the body before the shared part
        // sequence starts.
        SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, "zvuk", "Shared/", true);
        InteractWithPart(_leftArrowSkeleton, partsData[3], "scene6_part4", "sravnenie4", "skrip1", SCENE_STATES.JALBENOR_HAND_IDLE_RIGHT);
    }

    /// <summary>
    /// Part 6 plays "scene6_part6" on body and right hand only. Part6AnimationComplete then sets
    /// _part6Complete and picks the next state.
    /// </summary>
    void Part6Start()
    {
        _leftArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_handBubbleSkeleton.state, "fide_aut", () =>
        {
            handBubbleGameObject.SetActive(false);
            _leftArrowSkeleton.gameObj_Cached.SetActive(false);
            JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() =>
            {

                rightHandJalbenorGameObject.SetActive(true);
                _jalbenorSkeleton.state.SetAnimation(0, "scene6_part6", false);
                // Three sound events from three folders are registered on the body before its
                // animation gets far enough to fire them.
                SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, "skrip5", "Scene6/", true);
                SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, "zvuk", "Shared/", true);
                SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, "vzdokh_kutkha", "СharactersSounds/", true);
                _rightHandJalbenorSkeleton.state.SetAnimation(0, "scene6_part6", false);

                _jalbenorSkeleton.state.Complete += Part6AnimationComplete;
            });
        }, 0);

    }

    void Part6AnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_part6"))
        {
            return;
        }
        _part6Complete = true;
        _jalbenorSkeleton.state.Complete -= Part6AnimationComplete;
        if (AllPartsComplete() && _part3Complete && _part6Complete)
        {
            // _jalbenorSkeleton is already on the right here, so with level 5 fully complete the
            // countdown state is entered directly instead of walking right first.
            ChangeState(gameController.Level5FullComplete() ? SCENE_STATES.JALBENOR_WANT_PLAY_WITH_DETAILS_START : SCENE_STATES.JALBENOR_GOTO_SUN_IDLE_RIGHT);
        }
        else
        {
            ChangeState(SCENE_STATES.JALBENOR_HAND_IDLE_RIGHT);
        }
    }

    #endregion

    #region go to sun

    /// <summary>
    /// Offers two choices on the left: the right arrow walks over, and the down arrow leaves
    /// through StartGotoSun. The idles loop once the right arrow's "fide_in" ends; the down arrow's
    /// "fade_in" is not waited for.
    /// </summary>
    void StartGotoSunIdleLeft()
    {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        downArrowGameObject.SetActive(true);
        downArrowGameObject.transform.localPosition = _downArrowLeftPosition;
        _downArrowSkeleton.state.SetAnimation(0, "fade_in", false);
        _rightArrowSkeleton.gameObj_Cached.SetActive(true);
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_rightArrowSkeleton.state, "fide_in", () =>
        {
            _downArrowSkeleton.state.SetAnimation(0, "idle", true);
            _rightArrowSkeleton.state.SetAnimation(0, "idle", true);
        }, 0);
    }

    /// <summary>
    /// Waits for the down arrow's "fade_out", then hides both arrows and starts the "1-2" walk into
    /// the go-to-sun right idle.
    /// </summary>
    void StartGotoSunMoveRight()
    {
        _rightArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        _downArrowSkeleton.state.SetAnimation(0, "fade_out", false);
        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_downArrowSkeleton.state, "fade_out", () =>
        {
            downArrowGameObject.SetActive(false);
            _rightArrowSkeleton.gameObj_Cached.SetActive(false);
            JalbenorMoveRightInsideBoat();
        }, 0);
    }

    /// <summary>
    /// Right idle of the go-to-sun phase. The left arrow walks back, and the detail bubble replays
    /// the right-side not-found chain.
    /// </summary>
    void StartGotoSunIdleRight()
    {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        _leftArrowSkeleton.gameObj_Cached.SetActive(true);
        _leftArrowSkeleton.state.SetAnimation(0, "fide_in", false);

        detailBubbleGameObject.SetActive(true);
        detailBubbleGameObject.transform.localPosition = _detailRightPosition;
        _detailBubbleSkeleton.state.SetAnimation(0, "fide_in", false);
        _detailBubbleSkeleton.state.Complete += GotoSunIdleRightFadeInComplete;
    }

    void GotoSunIdleRightFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fide_in"))
        {
            return;
        }
        _detailBubbleSkeleton.state.Complete -= GotoSunIdleRightFadeInComplete;
        _detailBubbleSkeleton.state.SetAnimation(0, "smotrit", true);
        _leftArrowSkeleton.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// When the detail bubble's "fide_aut" ends, GotoSunMoveLeftFadeOutComplete hides the bubble
    /// and arrow and starts the "2-1" walk back to the left idle.
    /// </summary>
    void StartGotoSunMoveLeft()
    {
        _leftArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        _detailBubbleSkeleton.state.SetAnimation(0, "fide_aut", false);
        _detailBubbleSkeleton.state.Complete += GotoSunMoveLeftFadeOutComplete;
    }

    void GotoSunMoveLeftActionComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("action_str1"))
        {
            return;
        }
        _leftArrowSkeleton.state.Complete -= GotoSunMoveLeftActionComplete;
        _leftArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        _detailBubbleSkeleton.state.SetAnimation(0, "fide_aut", false);
        _detailBubbleSkeleton.state.Complete += GotoSunMoveLeftFadeOutComplete;
    }

    void GotoSunMoveLeftFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fide_aut"))
        {
            return;
        }
        _detailBubbleSkeleton.state.Complete -= GotoSunMoveLeftFadeOutComplete;
        detailBubbleGameObject.SetActive(false);
        _leftArrowSkeleton.gameObj_Cached.SetActive(false);

        JalbenorMoveLeftInsideBoat();
    }

    /// <summary>
    /// Fades both arrows. When the down arrow's "fade_out" ends, StartGotoSunFadeOutComplete hides
    /// them and hands off to gameController.GotoScene5From6.
    /// </summary>
    void StartGotoSun()
    {
        _downArrowSkeleton.state.SetAnimation(0, "fade_out", false);
        _rightArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        _downArrowSkeleton.state.Complete += StartGotoSunFadeOutComplete;
    }

    void StartGotoSunFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_out"))
        {
            return;
        }

        _downArrowSkeleton.state.Complete -= StartGotoSunFadeOutComplete;
        downArrowGameObject.SetActive(false);
        _rightArrowSkeleton.gameObj_Cached.SetActive(false);
        gameController.GotoScene5From6();
    }

    #endregion

    #region Make Treasure

    /// <summary>
    /// Plays "scene6_idea" on body and right hand. The treasure layout appears when the body's
    /// animation ends.
    /// </summary>
    void StartPlayWithDetails()
    {
        _jalbenorSkeleton.state.SetAnimation(0, "scene6_idea", false);
        _rightHandJalbenorSkeleton.state.SetAnimation(0, "scene6_idea", false);
        _jalbenorSkeleton.state.Complete += StartPlayWithDetailsIdeaComplete;
    }

    void StartPlayWithDetailsIdeaComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        // Completions are ignored once the scene is no longer in
        // JALBENOR_WANT_PLAY_WITH_DETAILS_START.
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_idea") || _sceneState != SCENE_STATES.JALBENOR_WANT_PLAY_WITH_DETAILS_START)
        {
            return;
        }
        _jalbenorSkeleton.state.Complete -= StartPlayWithDetailsIdeaComplete;
        ovalBubbleGameObject.SetActive(true);
        // A -180 rotation here and the 180 on the right side give the same orientation, so the
        // oval ends up mirrored either way and is rotated only once.
        if (!_ovalFlipY)
        {
            ovalBubbleGameObject.transform.localEulerAngles = new Vector3(0, -180, 0);
            _ovalFlipY = true;
        }

        // The oval, three outlines and four details all start "fade_in" together in the lines
        // below.
        SoundManager.instance.PlayInteractiveBubblesSound_Complex();
        _ovalBubbleSkeleton.state.SetAnimation(0, "fade_in", false);
        //Outline 1
        outlineTreasure1GameObject.SetActive(true);
        _outlineTreasure1Skeleton.state.SetAnimation(0, "fade_in", false);
        //Outline 2
        outlineTreasure2GameObject.SetActive(true);
        _outlineTreasure2Skeleton.state.SetAnimation(0, "fade_in", false);
        //Outline 3
        outlineTreasure3GameObject.SetActive(true);
        _outlineTreasure3Skeleton.state.SetAnimation(0, "fade_in", false);
        //Detail 1
        detail1GameObject.SetActive(true);
        _detail1Skeleton.state.SetAnimation(0, "fade_in", false);
        //Detail 2
        detail2GameObject.SetActive(true);
        _detail2Skeleton.state.SetAnimation(0, "fade_in", false);
        //Detail 3
        detail3GameObject.SetActive(true);
        _detail3Skeleton.state.SetAnimation(0, "fade_in", false);
        //Detail 4
        detail4GameObject.SetActive(true);
        _detail4Skeleton.state.SetAnimation(0, "fade_in", false);

        // The oval's "fade_in" end is the single signal for all eight skeletons to start looping
        // and for input to switch to dragging.
        _ovalBubbleSkeleton.state.Complete += StartPlayWithDetailsOvalFadeInComplete;
    }

    void StartPlayWithDetailsOvalFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_in"))
        {
            return;
        }
        _ovalBubbleSkeleton.state.Complete -= StartPlayWithDetailsOvalFadeInComplete;
        _ovalBubbleSkeleton.state.SetAnimation(0, "idle", true);
        _outlineTreasure1Skeleton.state.SetAnimation(0, "idle40", true);
        _outlineTreasure2Skeleton.state.SetAnimation(0, "idle40", true);
        _outlineTreasure3Skeleton.state.SetAnimation(0, "idle40", true);
        _detail1Skeleton.state.SetAnimation(0, "idle", true);
        _detail2Skeleton.state.SetAnimation(0, "treasure_detal2", true);
        _detail3Skeleton.state.SetAnimation(0, "treasure_detal2", true);
        _detail4Skeleton.state.SetAnimation(0, "treasure_detal2", true);
        // From here ProcessTouch sends every frame to MakeTreasureTouch; ProcessGameLogic has no
        // case for this state.
        ChangeState(SCENE_STATES.JALBENOR_MAKE_TREASURE);
    }

    /// <summary>
    /// Mouse-driven drag of treasure details onto outlines, run every frame in
    /// JALBENOR_MAKE_TREASURE. A press on a collider tagged "Bubble" selects its parent and reads a
    /// number from the collider's name. Dragging moves the parent, and release snaps it back to its
    /// stored start position. A detail whose collider bounds meet its outline's bounds while
    /// dragging is hidden, its outline loops "idle", and the counter goes up.
    /// </summary>
    void MakeTreasureTouch()
    {
        if (_needInitializeDefaultPositions)
        {
            // Captured before the first press, so the stored positions are the ones the details
            // had when the game started.
            _detail1DefaultPos = detail1GameObject.transform.localPosition;
            _detail2DefaultPos = detail2GameObject.transform.localPosition;
            _detail3DefaultPos = detail3GameObject.transform.localPosition;
            _detail4DefaultPos = detail4GameObject.transform.localPosition;
            _needInitializeDefaultPositions = false;
        }
        // Touch down
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit2D hit = JalbenorUtils.Raycast2D();
            if (hit && hit.transform.CompareTag("Bubble"))
            {
                string objectName = hit.transform.gameObject.name;
                // Example: a name ending in "2" gives 2 and selects outline 2. A non-digit last
                // character gives -1 and selects no outline, and detail 4 has no outline case.
                _selectedTreasureIndex = (int)char.GetNumericValue(objectName[objectName.Length - 1]);
                _selectedTreasure = hit.transform.parent.gameObject;
                _selectedTreasureBC = _selectedTreasure.GetComponent<BoxCollider2D>();

                _isTouchTreasure = true;
                // Example of the offset: the object at world (10, 0) and the pointer at (8, 0)
                // give _offset (2, 0). Moving the pointer to (12, 0) then puts the object at (14,
                // 0), so the grab point stays under the pointer.
                _screenPoint = JalbenorUtils.mainCamera.WorldToScreenPoint(_selectedTreasure.transform.position);
                _offset = _selectedTreasure.transform.position - JalbenorUtils.mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPoint.z));
                switch (_selectedTreasureIndex)
                {
                    case 1:
                        _selectedOutLineObjectSkeleton = _outlineTreasure1Skeleton;
                        _selectedOutLineBC = _outlineTreasure1Skeleton.gameObject.GetComponent<BoxCollider2D>();
                        break;
                    case 2:
                        {
                            _selectedOutLineObjectSkeleton = _outlineTreasure2Skeleton;
                            _selectedOutLineBC = _outlineTreasure2Skeleton.gameObject.GetComponent<BoxCollider2D>();
                            break;
                        }
                    case 3:
                        {
                            _selectedOutLineObjectSkeleton = _outlineTreasure3Skeleton;
                            _selectedOutLineBC = _outlineTreasure3Skeleton.gameObject.GetComponent<BoxCollider2D>();
                            break;
                        }
                }
            }
        }

        // Touch up
        if (Input.GetMouseButtonUp(0))
        {
            // Release always ends the drag and snaps the last selected detail back. A detail
            // already placed is hidden, so moving it has no visible effect.
            _isTouchTreasure = false;
            switch (_selectedTreasureIndex)
            {
                case 1:
                    {
                        _selectedTreasure.transform.localPosition = _detail1DefaultPos;
                        break;
                    }
                case 2:
                    {
                        _selectedTreasure.transform.localPosition = _detail2DefaultPos;
                        break;
                    }
                case 3:
                    {
                        _selectedTreasure.transform.localPosition = _detail3DefaultPos;
                        break;
                    }
                case 4:
                    {
                        _selectedTreasure.transform.localPosition = _detail4DefaultPos;
                        break;
                    }
            }
            _selectedOutLineObjectSkeleton = null;
            _selectedOutLineBC = null;
        }

        if (_isTouchTreasure)
        {
            // Reusing the stored depth _screenPoint.z keeps the dragged detail on its original
            // plane while X and Y follow the pointer.
            var currentScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPoint.z);
            var currentPosition = JalbenorUtils.mainCamera.ScreenToWorldPoint(currentScreenPoint) + _offset;
            _selectedTreasure.transform.position = currentPosition;

            if (_selectedTreasureBC != null && _selectedOutLineBC != null)
            {
                // Bounds are tested on every drag frame, so a detail is accepted as soon as it
                // touches its outline, without waiting for release.
                if (_selectedTreasureBC.bounds.Intersects(_selectedOutLineBC.bounds))
                {
                    ++_counterOfCompletedDetailsInTreasure;
                    _selectedTreasure.SetActive(false);
                    _selectedOutLineObjectSkeleton.state.SetAnimation(0, "idle", true);
                    _isTouchTreasure = false;
                    // Three accepted details finish the treasure; detail 4 cannot be placed and is
                    // faded out next.
                    if (_counterOfCompletedDetailsInTreasure == 3)
                    {
                        ShowJalbenorOkForFinalBubble();
                    }

                    return;
                }                
            }
        }
    }

    /// <summary>
    /// Plays the sound from PlayComplexBubbleCorrectSolutionSound, "scene6_aga" on the body and
    /// "aga" on the right hand. It fades the oval, the outlines and the unplaced detail 4. The
    /// right hand's completion, not the body's, drives the next step.
    /// </summary>
    void ShowJalbenorOkForFinalBubble()
    {
        SoundManager.instance.PlayComplexBubbleCorrectSolutionSound();
        _jalbenorSkeleton.state.SetAnimation(0, "scene6_aga", false);
        _rightHandJalbenorSkeleton.state.SetAnimation(0, "aga", false);
        _rightHandJalbenorSkeleton.state.Complete += OkJalbenorForFinalBubbleComplete;
        _ovalBubbleSkeleton.state.SetAnimation(0, "fade_out", false);
        _outlineTreasure1Skeleton.state.SetAnimation(0, "fade_out", false);
        _outlineTreasure2Skeleton.state.SetAnimation(0, "fade_out", false);
        _outlineTreasure3Skeleton.state.SetAnimation(0, "fade_out", false);
        _detail4Skeleton.state.SetAnimation(0, "fade_out", false);
    }

    /// <summary>
    /// Plays the assembly "scene6_sborka" on body, right hand and every part skeleton, with the
    /// right hand at sorting order 6 while it runs. Its end on the right hand leads to
    /// JalbenorMakeForFinalBubbleComplete.
    /// </summary>
    void OkJalbenorForFinalBubbleComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("aga") && _sceneState == SCENE_STATES.JALBENOR_MAKE_TREASURE)
        {
            _rightHandJalbenorSkeleton.state.Complete -= OkJalbenorForFinalBubbleComplete;
            _jalbenorSkeleton.state.SetAnimation(0, "scene6_sborka", false);
            SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, "skrip5", "Scene6/", true);
            SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, "skrip1", "Scene6/", true);
            rightHandJalbenorGameObject.GetComponent<MeshRenderer>().sortingOrder = 6;
            _rightHandJalbenorSkeleton.state.SetAnimation(0, "scene6_sborka", false);
            for (int i = 0; i < partsData.Length; i++)
            {
                partsData[i].partSkeleton.state.SetAnimation(0, "scene6_sborka", false);
            }
            // Any event from partsData[3]'s skeleton sets that part's sorting order to -10.
            partsData[3].partSkeleton.state.Event += (statePart4, trackIndexPart4, e) =>
            {
                partsData[3].partSkeleton.getMeshRenderer.sortingOrder = -10;
            };

            _rightHandJalbenorSkeleton.state.Complete += JalbenorMakeForFinalBubbleComplete;
        }
    }

    /// <summary>
    /// After the assembly, the right hand goes back to sorting order 4 and both skeletons play
    /// "scene6_idea". Its end on the right hand switches to JALBENOR_SHOW_FINAL_BUBBLE.
    /// </summary>
    void JalbenorMakeForFinalBubbleComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_sborka") && _sceneState == SCENE_STATES.JALBENOR_MAKE_TREASURE)
        {
            _rightHandJalbenorSkeleton.state.Complete -= JalbenorMakeForFinalBubbleComplete;
            _jalbenorSkeleton.state.SetAnimation(0, "scene6_idea", false);
            rightHandJalbenorGameObject.GetComponent<MeshRenderer>().sortingOrder = 4;
            _rightHandJalbenorSkeleton.state.SetAnimation(0, "scene6_idea", false);
            _rightHandJalbenorSkeleton.state.Complete += JalbenorMakeForFinalBubbleIdeaComplete;
        }
    }
    void JalbenorMakeForFinalBubbleIdeaComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_idea") && _sceneState == SCENE_STATES.JALBENOR_MAKE_TREASURE)
        {
            _rightHandJalbenorSkeleton.state.Complete -= JalbenorMakeForFinalBubbleIdeaComplete;
            ChangeState(SCENE_STATES.JALBENOR_SHOW_FINAL_BUBBLE);
        }
    }

    /// <summary>
    /// Builds the final bubble. It is called on entering JALBENOR_SHOW_FINAL_BUBBLE and again
    /// directly after each sun or moon sequence, because ChangeState would ignore the same state.
    /// Each call starts all four pieces on "fade_in", and the small treasure's "fade_in" end
    /// switches them to their idles.
    /// </summary>
    void StartFinalBubble()
    {
        if (_playFinalBubbleSound)
        {
            _playFinalBubbleSound = false;
            SoundManager.instance.PlayInteractiveBubblesSound_Complex();
        }
        // The fish target is shown only after both the sun and moon sequences have run; otherwise
        // it stays hidden and FinalBubbleTouch ignores overlaps with it.
        if (_touchMoonComplete && _touchSunComplete)
        { 
            fishSmallGameObject.SetActive(true);
            _fishSmallSpeechBubble.PlayShowAnimation(null, false);
        }
        else
        {
            fishSmallGameObject.SetActive(false);
        }
        // The activeSelf checks mean repeat calls leave both roots as they already are.
        if (treasureRootObject.activeSelf)
        {
            treasureRootObject.SetActive(false);
        }
        if (!finalBubbleRootObject.activeSelf)
        {
            finalBubbleRootObject.SetActive(true);
        }
        ovalBubbleGameObject.SetActive(true);
        smallTreasureGameObject.SetActive(true);
        shipsGameObject.SetActive(true);
        moonSunGameObject.SetActive(true);
        notFlyGameObject.SetActive(false);
        _ovalBubbleSkeleton.state.SetAnimation(0, "fade_in", false);
        _smallTreasureSkeleton.state.SetAnimation(0, "fade_in", false);
        _shipsSkeleton.state.SetAnimation(0, "fade_in", false);
        _moonSunSkeleton.state.SetAnimation(0, "fade_in", false);

        _smallTreasureSkeleton.state.Complete += FinalBubbleFadeInComplete;
    }

    void FinalBubbleFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        // The state check ignores completions that arrive after the scene has left the final
        // bubble state.
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("fade_in") && _sceneState == SCENE_STATES.JALBENOR_SHOW_FINAL_BUBBLE)
        {
            _smallTreasureSkeleton.state.Complete -= FinalBubbleFadeInComplete;
            _ovalBubbleSkeleton.state.SetAnimation(0, "idle", true);
            _shipsSkeleton.state.SetAnimation(0, "idle", true);
            _moonSunSkeleton.state.SetAnimation(0, "idle", true);
            _smallTreasureSkeleton.state.SetAnimation(0, "idle", true);
            // The fish switches to its idle only when StartFinalBubble showed it this time.
            if (_touchSunComplete && _touchMoonComplete)
            {
                _fishSmallSpeechBubble.PlayIdleAnimation();
            }
        }
    }

    /// <summary>
    /// Drags the small treasure onto the moon, sun or fish with mouse input only. It runs every
    /// frame in JALBENOR_SHOW_FINAL_BUBBLE while _isCanTouchFinalBubble is set. A press on an
    /// object named "Treasure" starts the drag, but the object moved is smallTreasureGameObject and
    /// the overlap uses finalBubbleTreasureBC. Targets are checked as moon, sun, fish, so a
    /// treasure touching both moon and sun triggers the moon.
    /// </summary>
    void FinalBubbleTouch()
    {
        if (!_isCanTouchFinalBubble)
        {
            return;
        }
        if(Input.GetMouseButtonDown(0))
        {
            Vector2 mousePositionInWorldSpace = JalbenorUtils.mainCamera.ScreenToWorldPoint(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(mousePositionInWorldSpace, Vector2.zero, 0f);
            if (hit && hit.transform.gameObject.name.Equals("Treasure"))
            {
                _isTouchFinalBubbleTreasure = true;
                _screenPoint = JalbenorUtils.mainCamera.WorldToScreenPoint(hit.transform.gameObject.transform.position);
                _offset = hit.transform.gameObject.transform.position - JalbenorUtils.mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPoint.z));

            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            _isTouchFinalBubbleTreasure = false;
            smallTreasureGameObject.transform.localPosition = _smallTreasureDefPos;
        }

        if (_isTouchFinalBubbleTreasure)
        {
            var currentScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPoint.z);
            var currentPosition = JalbenorUtils.mainCamera.ScreenToWorldPoint(currentScreenPoint) + _offset;
            smallTreasureGameObject.transform.position = currentPosition;

            if (finalBubbleTreasureBC.bounds.Intersects(finalBubbleMoonBC.bounds))
            {
                _isTouchFinalBubbleTreasure = false;
                // Locks input until the sequence's negation handler sets it again; the fish path
                // does not set it back, since play moves on to leaving the scene.
                _isCanTouchFinalBubble = false;
                smallTreasureGameObject.transform.localPosition = _smallTreasureDefPos;
                FinalBubbleShowMoonAction();
                return;
            }
            if (finalBubbleTreasureBC.bounds.Intersects(finalBubbleSunBC.bounds))
            {
                _isTouchFinalBubbleTreasure = false;
                _isCanTouchFinalBubble = false;
                smallTreasureGameObject.transform.localPosition = _smallTreasureDefPos;
                FinalBubbleShowSunAction();
                return;
            }
            if (finalBubbleTreasureBC.bounds.Intersects(finalBubbleFishBC.bounds))
            {
                // Before both sun and moon are done the fish is inactive, so this overlap is
                // skipped and the drag continues.
                if ((!fishSmallGameObject.activeSelf))
                {
                    return;
                }
                _isTouchFinalBubbleTreasure = false;
                _isCanTouchFinalBubble = false;
                smallTreasureGameObject.transform.localPosition = _smallTreasureDefPos;
                FinalBubbleShowFishAction();
                return;
            }
        }
    }

    /// <summary>
    /// Hides the bubble pieces and plays "sun" on the exchange skeleton, then "kuth_fly_sun" on
    /// notFly, then "scene6_otrizanie" on body and right hand. The right hand's completion marks
    /// the sun done and rebuilds the bubble.
    /// </summary>
    void FinalBubbleShowSunAction()
    {
        smallTreasureGameObject.SetActive(false);
        shipsGameObject.SetActive(false);
        fishSmallGameObject.SetActive(false);
        moonSunGameObject.SetActive(false);
        if (!_touchSunComplete || !_touchMoonComplete)
        {
            fishSmallGameObject.SetActive(false);
        }
        exchangeGameObject.SetActive(true);
        _exchangeSkeleton.state.SetAnimation(0, "sun", false);
        _exchangeSkeleton.state.Complete += FinalBubbleShowSunActionComplete;
    }

    void FinalBubbleShowSunActionComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("sun"))
        {
            return;
        }

        _exchangeSkeleton.state.Complete -= FinalBubbleShowSunActionComplete;
        exchangeGameObject.SetActive(false);
        notFlyGameObject.SetActive(true);
        _notFlySkeleton.state.SetAnimation(0, "kuth_fly_sun", false);
        _notFlySkeleton.state.Complete += FinalBubbleJalbenorFlySunComplete;
    }

    void FinalBubbleJalbenorFlySunComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("kuth_fly_sun"))
        {
            return;
        }

        _notFlySkeleton.state.Complete -= FinalBubbleJalbenorFlySunComplete;

        _jalbenorSkeleton.state.SetAnimation(0, "scene6_otrizanie", false);
        _rightHandJalbenorSkeleton.state.SetAnimation(0, "scene6_otrizanie", false);
        _rightHandJalbenorSkeleton.state.Complete += JalbenorFinalBubbleSunNegationComplete;
    }

    void JalbenorFinalBubbleSunNegationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_otrizanie") || _sceneState != SCENE_STATES.JALBENOR_SHOW_FINAL_BUBBLE)
        {
            return;
        }
        // Setting _touchSunComplete before calling StartFinalBubble lets that rebuild show the
        // fish. Example: moon first, then sun; after the sun both flags are true and the fish
        // appears.
        _rightHandJalbenorSkeleton.state.Complete -= JalbenorFinalBubbleSunNegationComplete;
        _isCanTouchFinalBubble = true;
        _touchSunComplete = true;
        StartFinalBubble();
    }

    /// <summary>
    /// Mirror of the sun sequence using "moon" and "kuth_fly_moon"; its negation handler sets
    /// _touchMoonComplete and rebuilds the bubble.
    /// </summary>
    void FinalBubbleShowMoonAction()
    {
        smallTreasureGameObject.SetActive(false);
        shipsGameObject.SetActive(false);
        moonSunGameObject.SetActive(false);
        fishSmallGameObject.SetActive(false);
        if (!_touchSunComplete || !_touchMoonComplete)
        {
            fishSmallGameObject.SetActive(false);
        }
        exchangeGameObject.SetActive(true);
        _exchangeSkeleton.state.SetAnimation(0, "moon", false);
        _exchangeSkeleton.state.Complete += FinalBubbleShowMoonActionComplete;
    }

    void FinalBubbleShowMoonActionComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("moon"))
        {
            return;
        }

        _exchangeSkeleton.state.Complete -= FinalBubbleShowMoonActionComplete;
        exchangeGameObject.SetActive(false);
        notFlyGameObject.SetActive(true);
        _notFlySkeleton.state.SetAnimation(0, "kuth_fly_moon", false);
        _notFlySkeleton.state.Complete += FinalBubbleJalbenorFlyMoonComplete;
    }

    void FinalBubbleJalbenorFlyMoonComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("kuth_fly_moon"))
        {
            return;
        }

        _notFlySkeleton.state.Complete -= FinalBubbleJalbenorFlyMoonComplete;

        _jalbenorSkeleton.state.SetAnimation(0, "scene6_otrizanie", false);
        _rightHandJalbenorSkeleton.state.SetAnimation(0, "scene6_otrizanie", false);
        _rightHandJalbenorSkeleton.state.Complete += JalbenorFinalBubbleMoonNegationComplete;
    }


    void JalbenorFinalBubbleMoonNegationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_otrizanie") || _sceneState != SCENE_STATES.JALBENOR_SHOW_FINAL_BUBBLE)
        {
            return;
        }

        _rightHandJalbenorSkeleton.state.Complete -= JalbenorFinalBubbleMoonNegationComplete;
        _isCanTouchFinalBubble = true;
        _touchMoonComplete = true;
        StartFinalBubble();
    }


    /// <summary>
    /// The fish drop plays the sound from PlayComplexBubbleCorrectSolutionSound, hides the treasure
    /// and shows the fish with PlayShowThenIdleAnimations. It then chains "sun_moon_in_fish" on the
    /// moon-sun skeleton, "scene6_moe" on ships, the home bubble "dom2" and "scene6_aga-aga" on the
    /// body before the leave-scene idle on the right.
    /// </summary>
    void FinalBubbleShowFishAction()
    {
        SoundManager.instance.PlayComplexBubbleCorrectSolutionSound();
        smallTreasureGameObject.SetActive(false);
        moonSunGameObject.SetActive(false);
        exchangeGameObject.SetActive(true);
        fishSmallGameObject.SetActive(true);
        moonSunGameObject.SetActive(true);
        _fishSmallSpeechBubble.PlayShowThenIdleAnimations();
        _moonSunSkeleton.state.SetAnimation(0, "sun_moon_in_fish", false);
        _moonSunSkeleton.state.Complete += FinalBubbleSunMoonInFishComplete;
    }

    void FinalBubbleSunMoonInFishComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("sun_moon_in_fish"))
        {
            return;
        }
        // The fish hides as the ships animation starts.
        _moonSunSkeleton.state.Complete -= FinalBubbleSunMoonInFishComplete;
        _fishSmallSpeechBubble.PlayHideAnimation();
        _shipsSkeleton.state.SetAnimation(0, "scene6_moe", false);
        _shipsSkeleton.state.Complete += FinalBubbleShipAnimationComplete;
    }

    void FinalBubbleShipAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_moe"))
        {
            return;
        }
        _shipsSkeleton.state.Complete -= FinalBubbleShipAnimationComplete;
        homeBubbleGameObject.SetActive(true);
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(
            _homeBubbleSkeleton.state,
            "dom2",
            FinalBubbleHomeAnimationComplete,
            0);
        // The "oval" event in "dom2" fades the oval out while the home bubble is still playing;
        // FinalBubbleHomeAnimationComplete sets the same fade-out again at the end.
        SpineAnimationUtils.RegisterAnimationEvent(
            _homeBubbleSkeleton.state,
            "oval",
            () => { _ovalBubbleSkeleton.state.SetAnimation(0, "fade_out", false); },
            1);
    }


    /// <summary>
    /// Called as the completion callback of "dom2". The body's "scene6_aga-aga" end, checked in
    /// FinalBubbleOkOkComplete, leaves the final bubble state.
    /// </summary>
    void FinalBubbleHomeAnimationComplete()
    {
        _jalbenorSkeleton.state.SetAnimation(0, "scene6_aga-aga", false);
        _rightHandJalbenorSkeleton.state.SetAnimation(0, "scene6_aga-aga", false);
        _ovalBubbleSkeleton.state.SetAnimation(0, "fade_out", false);
        _jalbenorSkeleton.state.Complete += FinalBubbleOkOkComplete;
    }

    void FinalBubbleOkOkComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_aga-aga") || _sceneState != SCENE_STATES.JALBENOR_SHOW_FINAL_BUBBLE)
        {
            return;
        }
        _jalbenorSkeleton.state.Complete -= FinalBubbleOkOkComplete;
        // _jalbenorSkeleton is already on the right, so the leave-scene flow starts from its right
        // idle.
        ChangeState(SCENE_STATES.JALBENOR_IDLE_RIGHT_FOR_FINAL_LEAVE_SCENE);
    }

    #endregion


    #region go before last scene
    /// <summary>
    /// Left idle after the final bubble. The right arrow walks back to the right, and the down
    /// arrow leads to StartMoveTo7Scene. The idles loop once the down arrow's "fade_in" ends.
    /// </summary>
    void StartIdleLeftForFinalLeaveScene()
    {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        _rightArrowSkeleton.gameObj_Cached.SetActive(true);
        _rightArrowSkeleton.state.SetAnimation(0, "fide_in", false);
        downArrowGameObject.SetActive(true);
        downArrowGameObject.transform.localPosition = _downArrowLeftPosition;
        _downArrowSkeleton.state.SetAnimation(0, "fade_in", false);
        _downArrowSkeleton.state.Complete += FinalLeaveSceneIdleLeftFadeInComplete;
    }

    void FinalLeaveSceneIdleLeftFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_in"))
        {
            return;
        }
        _downArrowSkeleton.state.Complete -= FinalLeaveSceneIdleLeftFadeInComplete;
        _rightArrowSkeleton.state.SetAnimation(0, "idle", true);
        _downArrowSkeleton.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Waits for the right arrow's "fide_aut" and then walks right. JalbenorAnimations then enters
    /// the right leave-scene idle. The down arrow is faded but stays active.
    /// </summary>
    void StartMoveRightForFinalLeaveScene()
    {
        _downArrowSkeleton.state.SetAnimation(0, "fade_out", false);
        _rightArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        _rightArrowSkeleton.state.Complete += MoveRightForFinalLeaveFadeOutComplete;
    }

    void MoveRightForFinalLeaveFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fide_aut"))
        {
            return;
        }
        _rightArrowSkeleton.state.Complete -= MoveRightForFinalLeaveFadeOutComplete;
        JalbenorMoveRightInsideBoat();
    }

    /// <summary>
    /// The ship bubble uses the detail bubble's right-side position; the idles loop once its
    /// "fade_in" ends.
    /// </summary>
    void StartIdleRightForFinalLeaveScene()
    {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        shipBubbleGameObject.SetActive(true);
        shipBubbleGameObject.transform.localPosition = _detailRightPosition;
        _shipBubbleSkeleton.state.SetAnimation(0, "fade_in", false);
        _leftArrowSkeleton.gameObj_Cached.SetActive(true);
        _leftArrowSkeleton.state.SetAnimation(0, "fide_in", false);
        _shipBubbleSkeleton.state.Complete += FinalLeaveSceneIdleRightFadeInComplete;
    }

    void FinalLeaveSceneIdleRightFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_in"))
        {
            return;
        }
        _shipBubbleSkeleton.state.Complete -= FinalLeaveSceneIdleRightFadeInComplete;
        _shipBubbleSkeleton.state.SetAnimation(0, "idle", true);
        _leftArrowSkeleton.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Fades the ship bubble and left arrow. FinalLeaveSceneFadeOutComplete then plays "dom2" over
    /// the oval and returns to the right idle, which shows the ship bubble and arrow again.
    /// </summary>
    void FinalLeaveSceneShowHomeBubble()
    {
        _leftArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(
            _shipBubbleSkeleton.state,
            "fade_out",
            FinalLeaveSceneFadeOutComplete,
            0);       
    }

    void FinalLeaveSceneFadeOutComplete()
    {
        homeBubbleGameObject.SetActive(true);
        _homeBubbleSkeleton.state.SetAnimation(0, "dom2", false);
        SpineAnimationUtils.RegisterAnimationEvent(
            _homeBubbleSkeleton.state,
            "oval", 
            () =>
        {
            _ovalBubbleSkeleton.state.SetAnimation(0, "fade_out", false);
            _ovalBubbleSkeleton.state.Complete += FinalLeaveSceneOvalFadeOut;
        },
            1);
        // The oval fades in with a non-looping "idle" queued after it. The home bubble's "oval"
        // event fades it out, and FinalLeaveSceneOvalFadeOut then deactivates it.
        ovalBubbleGameObject.SetActive(true);
        _ovalBubbleSkeleton.state.SetAnimation(0, "fade_in", false);
        _ovalBubbleSkeleton.state.AddAnimation(0, "idle", false, 0.0f);
        _homeBubbleSkeleton.state.Complete += FinalLeaveSceneShowHomeBubbleComplete;
    }

    void FinalLeaveSceneShowHomeBubbleComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("dom2"))
        {
            return;
        }
        _homeBubbleSkeleton.state.Complete -= FinalLeaveSceneShowHomeBubbleComplete;
        // This is a change from the home bubble state back to the right idle, so
        // StartIdleRightForFinalLeaveScene runs again and the ship bubble can be tapped again.
        ChangeState(SCENE_STATES.JALBENOR_IDLE_RIGHT_FOR_FINAL_LEAVE_SCENE);
    }

    void FinalLeaveSceneOvalFadeOut(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_out"))
        {
            return;
        }
        _ovalBubbleSkeleton.state.Complete -= FinalLeaveSceneOvalFadeOut;
       
        ovalBubbleGameObject.SetActive(false);
    }


    /// <summary>
    /// Fades the ship bubble and left arrow but waits only for the arrow, then walks left. The end
    /// of "2-1" enters the left leave-scene idle.
    /// </summary>
    void StartMoveLeftForFinalLeaveScene()
    {
        _leftArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        _shipBubbleSkeleton.state.SetAnimation(0, "fade_out", false);
        _leftArrowSkeleton.state.Complete += StartMoveLeftForFinalLeaveFadeOutComplete;
    }

    void StartMoveLeftForFinalLeaveFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fide_aut"))
        {
            return;
        }
        _leftArrowSkeleton.state.Complete -= StartMoveLeftForFinalLeaveFadeOutComplete;
        JalbenorMoveLeftInsideBoat();
    }
    #endregion

    #region start play with details
    /// <summary>
    /// Starts the walk right directly, without ExecuteActionAfterInteractiveAnimation.
    /// JalbenorAnimations turns the end of "1-2" into JALBENOR_WANT_PLAY_WITH_DETAILS_START, where
    /// PermanentUpdate runs the countdown.
    /// </summary>
    void StartMoveRightSideForPlayWithDetails()
    {
        _jalbenorSkeleton.state.SetAnimation(0, "1-2", false);
        _rightHandJalbenorSkeleton.state.SetAnimation(0, "1-2", false);
    }

    /// <summary>
    /// gameController.MoveTo7Scene is passed as the completion callback of the down arrow's
    /// "fade_out", so the scene change waits for that fade to finish.
    /// </summary>
    void StartMoveTo7Scene()
    {
        _rightArrowSkeleton.state.SetAnimation(0, "fide_aut", false);
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(
            _downArrowSkeleton.state,
            "fade_out",
            gameController.MoveTo7Scene,
            0);
    }
    #endregion
}
