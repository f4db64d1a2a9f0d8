/*
 * Runs a scripted Unity scene as a state machine built on Spine animations. Update does nothing
 * until CameraAnimateComplete sets the first state. After that, each frame handles touches, runs
 * the one-off entry code of a newly entered state, and runs per-frame rotation for the walking
 * states. ChangeSceneState is the only writer of _sceneState; taps and animation callbacks call it
 * to move the story on. Most steps chain through Spine Complete and Event handlers that subscribe,
 * unsubscribe themselves and start the next step. The character walks by rotating centerOfEarth to
 * waypoint angles, carries three pieces one at a time back to the ship, and drags each onto its
 * slot in a repair bubble; once all three are fixed, the ship check, throw and jump lead to
 * ChaptersManager.ChapterComplete.
 */
using Spine;
using UnityEngine;
using Spine.Unity;
using System.Collections.Generic;
using System;
using AnimationState = Spine.AnimationState;

public class Scene2Controller : MonoBehaviour
{
    /// <summary>
    /// Handed to BackgroundInstances.mainInstance in Awake as this scene's background speed
    /// coefficient.
    /// </summary>
    [SerializeField]
    private float backgroundSpeed = 33.5f;

    /// <summary>
    /// Every transition goes through ChangeSceneState. UNKNOWN_STATE is only the default value of
    /// _sceneState, and Update never acts on it because it returns until CameraAnimateComplete has
    /// switched to JALBENOR_MOVE_OUT_FROM_SHIP.
    /// </summary>
    private enum SceneStates
    {
        UNKNOWN_STATE,

        JALBENOR_MOVE_OUT_FROM_SHIP,

        JALBENOR_LOOK_AROUND,
        JALBENOR_WANT_START_LOOK_AROUND,
        JALBENOR_MOVE_TO_DETAIL,
        JALBENOR_IDLE_BESIDE_DETAIL,
        JALBENOR_PICK_UP_DETAIL,
        JALBENOR_IDLE_WITH_DETAIL,


        JALBENOR_MOVE_TO_SHIP_WITH_DETAIL,
        JALBENOR_IDLE_WITH_DETAIL_BESIDE_SHIP,

        JALBENOR_IDLE,

        JALBENOR_LEAVE_SCENE
    }

    /// <summary>
    /// Gates the whole Update loop: no touch handling, state entry code or per-frame movement runs
    /// until CameraAnimateComplete sets it.
    /// </summary>
    private bool _cameraFirstAnimateComplete;
    private SceneStates _sceneState;
    /// <summary>
    /// Set by ChangeSceneState and cleared by ProcessGameLogic after it has run the entry code of
    /// _sceneState, so entry code runs once per transition, on the next Update. If several
    /// transitions happen before that Update, only the last state's entry code runs. A
    /// ChangeSceneState called synchronously from inside entry code loses its flag to the reset at
    /// the end of ProcessGameLogic.
    /// </summary>
    private bool _stateChanged;

    public GameObject jalbenorGameObject;
    /// <summary>
    /// The body and the left hand are separate Spine skeletons. Most steps play the same animation
    /// name on both so they stay in step, and their MeshRenderer sorting orders are changed during
    /// the scene to decide which one draws in front.
    /// </summary>
    private SkeletonAnimation _jalbenorSkeleton;

    public GameObject leftHandGameObject;
    private SkeletonAnimation _leftHandSkeleton;

    [Header("Bubbles")]
    public SpeechBubbleController bubbleEye;
    [SerializeField]
    private SpeechBubbleController arrrowLeftSkeleton;
    [SerializeField]
    private SpeechBubbleController arrowRightSkeleton;
    [SerializeField]
    private SpeechBubbleController arrowLeftWithTail;
    [SerializeField]
    private SpeechBubbleController arrowRightWithTail;
    [SerializeField]
    private SkeletonAnimation _shipBubbleSkeleton;
    /// <summary>
    /// ShowArrows moves this hub to a fixed local position for each waypoint index and keeps its z.
    /// </summary>
    public Transform activeBubblesHub;
    public GameObject bubbleJumpGameObject;
    private SkeletonAnimation _bubbleJumpToLabyrinth;


    /// <summary>
    /// Derived in ChangeSceneState: true only in JALBENOR_IDLE and JALBENOR_IDLE_BESIDE_DETAIL, so
    /// JalbenorInteractive plays its track 1 reaction only while the character is standing.
    /// </summary>
    [Header("")]
    private bool _jalbenorInteractiveEnabled;

    public GameObject piece0GameObject;
    public GameObject piece1GameObject;
    public GameObject piece2GameObject;

    public GameObject piece0InJalbenorHandGameObject;
    public GameObject piece1InJalbenorHandGameObject;
    public GameObject piece2InJalbenorHandGameObject;

    [SerializeField]
    private SkeletonAnimation _groundSkeleton;

    private bool _coverRemoved;

    /// <summary>
    /// The in-hand piece object chosen by PickUpPiece. MoveToShip, ShowBubbleRepair,
    /// PiecePutInRightPlace and OkJalbenorAnimationComplete animate or hide it, so those steps need
    /// a piece to have been picked up first.
    /// </summary>
    private GameObject _jalbenorPieceInHand;

    private bool _isInitJalbenorPiecesInHand;

    private Vector3 _targetPos;
    private Vector3 _targetRot;
    /// <summary>
    /// Makes InitMoving fill _wayPointsRot only on the first entry into JALBENOR_MOVE_TO_DETAIL.
    /// </summary>
    private bool _initMoving;
    /// <summary>
    /// Tracks the 180 degree y rotation of jalbenorGameObject. Every Rotate(0, 180, 0) in this
    /// class changes it at the same moment, so the flag and the transform must always change
    /// together. HideArrowComplete sets it for a right-arrow walk, toward a lower index, and clears
    /// it for a left-arrow walk.
    /// </summary>
    private bool _jalbenorFlipRight;
    /// <summary>
    /// Direction requested by JalbenorMoveLeft or JalbenorMoveRight. HideArrowComplete reads it
    /// once the arrow has faded, to turn the character before walking.
    /// </summary>
    private bool _moveRight;
    private bool _moveLeft;

    [Header("Audio")]
    public float fadeInTimeOnSecondScene;
    public float changeMusicTime;
    public AnimationCurve musicfadeOutCurve;
    [AudioResourcesFile]
    public string backgroundMusicAfterShipCrash;
    [AudioResourcesFile]
    public string spaceShipFallingSound;
    [AudioResourcesFile]
    public string spaceShipHitsGround;
    [AudioResourcesFile]
    public string scene2_vibiraetsya;
    [AudioResourcesFile]
    public string sound;
    [AudioResourcesFile]
    public string spaceShipCoverHitsGround_Sound;
    [AudioResourcesFile]
    public string cogwheel1_Sound;
    [AudioResourcesFile]
    public string cogwheel2_Sound;
    [AudioResourcesFile]
    public string cogwheel3_Sound;
    [AudioResourcesFile]
    public string treeCreakingSound;
    [AudioResourcesFile]
    public string jalbenorAgaSound;
    [AudioResourcesFile]
    public string jalbenorInteractiveSound;
    [AudioResourcesFile]
    public string shipInteractiveSound;
    [AudioResourcesFile]
    public string footStepsSound;



    /// <summary>
    /// Each tappable scenery object plays on its own track of _groundSkeleton, above track 0, which
    /// the ground's story animations use. The reactions therefore layer on top, and DoInteractive
    /// can check a track with GetCurrent to see whether that object is already reacting.
    /// </summary>
    private const int _INTERACTIVE_PIECE_ID = 10; //krishka_interaktiv
    private const int _INTERACTIVE_SHIP_ID = 11; //dumok
    private const int _INTERACTIVE_RIGHT_TREE_1_ID = 12; //derevo_right1
    private const int _INTERACTIVE_RIGHT_TREE_2_ID = 13; //derevo_right2
    private const int _INTERACTIVE_LEFT_TREE_1_ID = 14; //derevo_left1

    /// <summary>
    /// The current target waypoint: 0 to 2 index _wayPointsRot, and START_POS_INDEX means standing
    /// at the ship. _prevPosIndex holds the index before the last step and is read only in
    /// MovingJalbenorToDetail.
    /// </summary>
    private int _currentPosIndex = START_POS_INDEX;
    private int _prevPosIndex = START_POS_INDEX;

    /// <summary>
    /// Lies far outside 0 to 2, so it never equals a waypoint index.
    /// Repair2JalbenorAnimationComplete restores it after a partial repair.
    /// </summary>
    private const int START_POS_INDEX = -10;

    /// <summary>
    /// Played on track 1 of both skeletons, so it overlays whatever track 0 is playing.
    /// WaitForJalbenorInteractiveAntThenExecute waits for this name to complete.
    /// </summary>
    private const string JALBENOR_INTERACTIVE = "radost";


    /// <summary>
    /// Target Euler angles for centerOfEarth, filled by InitMoving with z = 176, 203.27 and 216.6
    /// for indices 0, 1 and 2. The ship angle 197 lies between indices 0 and 1, which is why the
    /// first left step from the ship goes to index 1 and the first right step to index 0.
    /// </summary>
    private List<Vector3> _wayPointsRot = new List<Vector3>();

    /// <summary>
    /// Walking is done by rotating this object's z angle; this class only flips jalbenorGameObject
    /// and never moves it.
    /// </summary>
    public GameObject centerOfEarth;

    public float _jalbenorRotateSpeed = 1f;
    private Vector3 _rotateTo;


    public GameObject handGameObject;
    private SkeletonAnimation _handBubbleSkeleton;


    //ship
    private bool _canMoveToShip;
    /// <summary>
    /// Target for centerOfEarth when carrying a piece back; the arrival test compares only z, which
    /// is 197.
    /// </summary>
    private Vector3 _shipPos = new Vector3(0f, 0f, 197f);
    public GameObject ovalGameObject;
    private SkeletonAnimation _ovalSkeleton;
    [SerializeField]
    private SkeletonAnimation _bubbleRepairSkeleton;

    /// <summary>
    /// The piece being carried, 0 to 2, set from _currentPosIndex by InclineComplete1; it is -1
    /// before the first pickup. ShowBubbleRepair, PiecePutInRightPlace and
    /// OkJalbenorAnimationComplete all branch on it.
    /// </summary>
    private int _selectedPiece = -1;
    public GameObject staticPiece0GameObject;
    public GameObject staticPiece1GameObject;
    public GameObject staticPiece2GameObject;


    /// <summary>
    /// The three slot skeletons of the repair bubble, fetched on first use in ShowBubbleRepair and
    /// kept for later visits.
    /// </summary>
    private SkeletonAnimation _staticPiece0Skeleton;
    private SkeletonAnimation _staticPiece1Skeleton;
    private SkeletonAnimation _staticPiece2Skeleton;

    public GameObject dynamicPiece0GameObject;
    public GameObject dynamicPiece1GameObject;
    public GameObject dynamicPiece2GameObject;

    private SkeletonAnimation _dynamicPiece0Skeleton;
    private SkeletonAnimation _dynamicPiece1Skeleton;
    private SkeletonAnimation _dynamicPiece2Skeleton;

    private GameObject _selectedDynamicPiece;
    private SkeletonAnimation _selectedDynamicPieceSkeleton;
    private SkeletonAnimation _selectedStaticPieceSkeleton;
    /// <summary>
    /// Local start position of the draggable piece. ShowBubbleRepair puts the piece here, and
    /// releasing the mouse snaps it back, so a piece dropped outside its slot returns.
    /// </summary>
    private Vector3 _dynamicPiecePos = new Vector3(-0.23f, 0.9f, 0f);

    /// <summary>
    /// The collider pair that CheckCollision compares for the currently selected piece.
    /// </summary>
    private Collider2D _selectedDynamicPieceCollider;
    private BoxCollider2D _selectedStaticPieceCollider;

    /// <summary>
    /// Set by PiecePutInRightPlace. Repair2JalbenorAnimationComplete leaves the repair loop only
    /// when all three are true.
    /// </summary>
    private bool _piece0Complete;
    private bool _piece1Complete;
    private bool _piece2Complete;

    /// <summary>
    /// Shown on the ship by events during the fixing animations, and hidden again by
    /// ChangeDetailsEvent.
    /// </summary>
    public GameObject shipPiece0GameObject;
    public GameObject shipPiece1GameObject;
    public GameObject shipPiece2GameObject;

    /// <summary>
    /// Hub position used at the ship, for START_POS_INDEX, and again when leaving the scene.
    /// </summary>
    private Vector3 BUBBLES_HUB_START_POSITION = new Vector3(-0.65f, -0.17f, -1f);

    /// <summary>
    /// Each piece can be taken once; PickUpPiece clears the flag of the piece it takes.
    /// </summary>
    private bool _canGetPiece0 = true;
    private bool _canGetPiece1 = true;
    private bool _canGetPiece2 = true;

    /// <summary>
    /// False while a pickup or cover-throw sequence is playing, so a second entry into
    /// JALBENOR_PICK_UP_DETAIL cannot start another one. InclineComplete2 and
    /// CoverOutAnimateComplete set it back.
    /// </summary>
    private bool _canGetNewDetail = true;

    /// <summary>
    /// Spine event names passed to RegisterSoundEvent for the ship check and for the final jump.
    /// </summary>
    private const string creakSoundEvent = "skrip4";
    private const string jumpInTheHoleSoundEvent = "start";

    /// <summary>
    /// InteractiveComplete is added to _groundSkeleton's Complete event on the first touch; this
    /// flag stops it from being added twice.
    /// </summary>
    private bool _needSetCompleteInteractiveEvent = true;
    /// <summary>
    /// The cover tap reaction has no GetCurrent guard. _canPieceInteractive blocks a retrigger
    /// until InteractiveComplete sees the reaction finish, and _pieceInteractiveIsAvailable turns
    /// the reaction off for good once PickUpPiece has thrown the cover away.
    /// </summary>
    private bool _canPieceInteractive = true;
    private bool _pieceInteractiveIsAvailable = true;
    /// <summary>
    /// Cleared by ThrowShip; after that, ship taps no longer react.
    /// </summary>
    private bool _canDoShipInteractive = true;
    /// <summary>
    /// Drag state for ProcessTouch: whether the piece is held, the world-space gap between piece
    /// and pointer, and the piece's screen position, whose z gives the depth for
    /// ScreenToWorldPoint.
    /// </summary>
    private bool _touchDynamicPiece;
    private Vector3 offset;
    private Vector3 screenPoint;

    /// <summary>
    /// Caches skeletons and wires sounds before Start plays anything. Initialize(false) on the ship
    /// bubble and ground skeletons makes their .state available for the registrations just below.
    /// </summary>
    private void Awake()
    {
        BackgroundInstances.mainInstance.SetSpeedCoefficient(backgroundSpeed);

        _jalbenorSkeleton = jalbenorGameObject.GetComponent<SkeletonAnimation>();
        _leftHandSkeleton = leftHandGameObject.GetComponent<SkeletonAnimation>();
        _shipBubbleSkeleton.Initialize(false);
        _groundSkeleton.Initialize(false);
        bubbleEye.InitializeSkeleton();

        // Sound events are hooked onto these animation states here, before any of their animations
        // play.
        SpineAnimationUtils.PlaySoundEvents(_jalbenorSkeleton.state);
        SpineAnimationUtils.PlaySoundEvents(_shipBubbleSkeleton.state);
        SpineAnimationUtils.PlaySoundEvents(_bubbleRepairSkeleton.state);

        // Both step event names use the same sound folder. footStepsSound is also tied to the
        // looping "idet" walk through SetCallbackAtAnimationCycleStart.
        SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, "schag1", "Footsteps/", false);
        SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, "schag2", "Footsteps/", false);
        SpineAnimationUtils.SetCallbackAtAnimationCycleStart(_jalbenorSkeleton.state, "idet", delegate 
        {
            SoundManager.instance.PlaySoundByClipPath(footStepsSound);
        }, false);
    }

    // Use this for initialization
    private void Start()
    {
        CameraAnimation.instance.PlayAnimation("Scene2_Camera_TopSetup", false, null);

        // The old music is faded out only when some is playing.
        if (SoundManager.instance.isAnyBackgroundMusicPlaying)
        {
            SoundManager.instance.FadeBackgroundMusicVolume(musicfadeOutCurve, changeMusicTime);
        }

        TimersManager.AddTimer(3.7f, PlayBackgroundMusicAfterCrash);
        TimersManager.AddTimer(4f, () => SoundManager.instance.PlaySoundByClipPath(spaceShipHitsGround));
    }

    /// <summary>
    /// Fades the post-crash music in along a straight 0 to 1 curve over fadeInTimeOnSecondScene
    /// seconds.
    /// </summary>
    public void PlayBackgroundMusicAfterCrash()
    {
        SoundManager.instance.SetNewBackgroundMusic(backgroundMusicAfterShipCrash, AnimationCurve.Linear(0f, 0f, 1f, 1f), fadeInTimeOnSecondScene);
    }

    /// <summary>
    /// Tap reaction on the character. It is ignored outside the two standing states and while track
    /// 1 still holds an entry, so repeated taps do not restart it. Playing on track 1 leaves the
    /// track 0 walk or stand animation running underneath.
    /// </summary>
    public void JalbenorInteractive()
    {
        if (!_jalbenorInteractiveEnabled || _jalbenorSkeleton.state.GetCurrent(1) != null)
            return;

        SoundManager.instance.PlaySoundByClipPath(jalbenorInteractiveSound);
        _jalbenorSkeleton.state.SetAnimation(1, JALBENOR_INTERACTIVE, false);
        _leftHandSkeleton.state.SetAnimation(1, JALBENOR_INTERACTIVE, false);
    }

    /// <summary>
    /// Runs the action at once when track 1 is empty. Otherwise it defers the action until
    /// JALBENOR_INTERACTIVE completes, so a look-around, pickup or walk start does not cut a tap
    /// reaction short.
    /// </summary>
    public void WaitForJalbenorInteractiveAntThenExecute(Action actionAfterInteractiveAnimation)
    {
        if (_jalbenorSkeleton.state.GetCurrent(1) == null)
        {
            actionAfterInteractiveAnimation();
        }
        else
        {
            JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(_jalbenorSkeleton.state, 
                JALBENOR_INTERACTIVE, actionAfterInteractiveAnimation);
        }
    }

    /// <summary>
    /// Logs the state after each run of entry code.
    /// </summary>
    private void PrintState()
    {
        Debug.Log("2.State: " + _sceneState);
    }

    /// <summary>
    /// Public entry point that starts the scene; until it runs, Update returns immediately.
    /// </summary>
    public void CameraAnimateComplete()
    {
        _cameraFirstAnimateComplete = true;
        ChangeSceneState(SceneStates.JALBENOR_MOVE_OUT_FROM_SHIP);
    }

    // Update is called once per frame
    private void Update()
    {
        if (!_cameraFirstAnimateComplete)
        {
            return;
        }
        ProcessTouch();
        ProcessGameLogic();

        PermanentUpdate();

    }


    /// <summary>
    /// Runs the one-off entry code for _sceneState, only on the first Update after a
    /// ChangeSceneState.
    /// </summary>
    private void ProcessGameLogic()
    {
        if (!_stateChanged)
            return;

        switch (_sceneState)
        {
            // Emerging from the ship: activates the character and plays the exit animation on both
            // skeletons. EndMoveOutAnimation treats the next Complete of the body skeleton as the
            // end of this animation and moves to JALBENOR_IDLE.
            case SceneStates.JALBENOR_MOVE_OUT_FROM_SHIP:
                jalbenorGameObject.SetActive(true);
                _jalbenorSkeleton.state.SetAnimation(0, // 0 - layer
                    "scene2_vibiraetsya",
                                  false); // loop

                _leftHandSkeleton.state.SetAnimation(0, "scene2_vibiraetsya", false);

                _jalbenorSkeleton.state.Complete += EndMoveOutAnimation;
                SpineAnimationUtils.RegisterAnimationEvent(_jalbenorSkeleton.state, "zvuk",
                    delegate { SoundManager.instance.PlaySoundByClipPath(sound); }, 1);

                 // On the "z" event the body gets sorting order 2 and the left hand 0, so from
                 // that moment the body draws above the hand.
                 SpineAnimationUtils.RegisterAnimationEvent(_jalbenorSkeleton.state,
                    "z", delegate {
                        jalbenorGameObject.GetComponent<MeshRenderer>().sortingOrder = 2;
                        leftHandGameObject.GetComponent<MeshRenderer>().sortingOrder = 0;
                    }, 1);
                break;
            // This state and JALBENOR_IDLE both show the eye bubble; a tap on "BubbleGlaz" then
            // starts the look-around.
            case SceneStates.JALBENOR_WANT_START_LOOK_AROUND:
                ShowEyeBubble();
                break;
            case SceneStates.JALBENOR_LOOK_AROUND:
                JalbenorLookAround();
                break;
            case SceneStates.JALBENOR_IDLE:
                ShowEyeBubble();
                ShowArrows();
                break;
            // Only prepares the waypoints here; the rotation itself runs every frame in
            // PermanentUpdate.
            case SceneStates.JALBENOR_MOVE_TO_DETAIL:
                InitMoving();
                break;
            case SceneStates.JALBENOR_IDLE_BESIDE_DETAIL:
                JalbenorIdleBesideDetail();
                break;
            // The pickup waits until any tap reaction on track 1 has finished.
            case SceneStates.JALBENOR_PICK_UP_DETAIL:
                WaitForJalbenorInteractiveAntThenExecute(delegate
                {
                    PickUpPiece();
                });
                break;
            case SceneStates.JALBENOR_IDLE_WITH_DETAIL:
                ShowArrowToShip();
                break;
            // ClearTracks empties every track of both skeletons, including a track 1 tap reaction,
            // before ShowBubbleRepair sets the carrying stand animation on track 0.
            case SceneStates.JALBENOR_IDLE_WITH_DETAIL_BESIDE_SHIP:
                    _jalbenorSkeleton.state.ClearTracks();
                    _leftHandSkeleton.state.ClearTracks();
                    ShowBubbleRepair();
                break;

            case SceneStates.JALBENOR_LEAVE_SCENE:
                JalbenorLeaveScene();
                break;
        }

        _stateChanged = false;

        PrintState();
    }

    /// <summary>
    /// Per-frame work that must repeat until a target is reached. In JALBENOR_MOVE_TO_DETAIL it
    /// rotates toward a waypoint. In JALBENOR_IDLE_WITH_DETAIL it rotates toward the ship, but only
    /// after MoveToShip has set _canMoveToShip.
    /// </summary>
    private void PermanentUpdate()
    {
        switch (_sceneState)
        {
            case SceneStates.JALBENOR_MOVE_TO_DETAIL:

                MovingJalbenorToDetail();

                break;
            case SceneStates.JALBENOR_PICK_UP_DETAIL:
                break;
            case SceneStates.JALBENOR_IDLE_WITH_DETAIL:
                UpdateMoveToShip();
                break;
        }
    }

    private void ShowEyeBubble()
    {
        bubbleEye.PlayShowThenIdleAnimations();
    }

    /// <summary>
    /// Unsubscribes first, so later Complete events on the body skeleton do not send the scene back
    /// to JALBENOR_IDLE.
    /// </summary>
    private void EndMoveOutAnimation(AnimationState state, int trackIndex, int loop)
    {
        _jalbenorSkeleton.state.Complete -= EndMoveOutAnimation;

        ChangeSceneState(SceneStates.JALBENOR_IDLE);
    }

    /// <summary>
    /// Looping stand animation on track 0 of the body and the left hand; used on arrival at a
    /// waypoint and after a partial repair.
    /// </summary>
    private void PlayJalbenorStayAnimation()
    {
        _jalbenorSkeleton.state.SetAnimation(0, "stoit", true);
        _leftHandSkeleton.state.SetAnimation(0, "stoit", true);
    }

    /// <summary>
    /// Hides any arrows and the eye bubble, then plays the look-around once any tap reaction has
    /// ended. The chain continues through JalbenorLookAroundComplete and
    /// ShipBubbleAnimationComplete and ends in JALBENOR_IDLE, even when it started from
    /// JALBENOR_IDLE_BESIDE_DETAIL. JALBENOR_IDLE then shows the eye bubble and the arrows for the
    /// current _currentPosIndex.
    /// </summary>
    private void JalbenorLookAround()
    {
        if (arrrowLeftSkeleton.isActive)
        {
            arrrowLeftSkeleton.PlayHideAnimation();
        }

        if (arrowRightSkeleton.isActive)
        {
            arrowRightSkeleton.PlayHideAnimation();
        }
        bubbleEye.PlayHideAnimationIfActive();

        WaitForJalbenorInteractiveAntThenExecute(delegate
        {
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "oglyadivaetsya", JalbenorLookAroundComplete, 0);

            _leftHandSkeleton.state.SetAnimation(0, "oglyadivaetsya", false);
        });
    }

    /// <summary>
    /// Shows the ship bubble only for the length of its "scene2" animation;
    /// ShipBubbleAnimationComplete hides it again.
    /// </summary>
    private void JalbenorLookAroundComplete()
    {
        SoundManager.instance.PlayStoryBubbleSound();
        _shipBubbleSkeleton.gameObj_Cached.SetActive(true);
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_shipBubbleSkeleton.state, "scene2", ShipBubbleAnimationComplete, 0);
    }

    private void ShipBubbleAnimationComplete()
    {
        _shipBubbleSkeleton.gameObj_Cached.SetActive(false);
        ChangeSceneState(SceneStates.JALBENOR_IDLE);
    }

    private void SetBubblesHubToStartPosition()
    {
        activeBubblesHub.localPosition = BUBBLES_HUB_START_POSITION;
    }


    /// <summary>
    /// Places the bubble hub for the current index and picks the arrows. At index 2 with piece 2
    /// fixed, only the right tail arrow appears; at index 0 with piece 0 fixed, only the left tail
    /// arrow. Otherwise the left arrow is left out at index 2 and the right arrow at index 0, the
    /// two ends of _wayPointsRot. Example: at START_POS_INDEX or index 1, both plain arrows show.
    /// </summary>
    private void ShowArrows()
    {
        SoundManager.instance.PlayInteractiveBubblesSound_Group();

        Debug.Log("--------Current pos: " + _currentPosIndex);

        // Each branch changes only x and y and keeps the hub's current z.
        if (_currentPosIndex == 2)
        {
            activeBubblesHub.localPosition = new Vector3(1.32f, 0.78f, activeBubblesHub.localPosition.z);
        }
        else if (_currentPosIndex == 1)
        {
            activeBubblesHub.localPosition = new Vector3(-0.2f, -0.09f, activeBubblesHub.localPosition.z);
        }
        else if (_currentPosIndex == 0)
        {
            activeBubblesHub.localPosition = new Vector3(-2.92f, -0.26f, activeBubblesHub.localPosition.z);
        }
        else if (_currentPosIndex == START_POS_INDEX)
        {
            activeBubblesHub.localPosition = BUBBLES_HUB_START_POSITION;
        }

        // The tail arrows are the same bubbles that later send a piece to the ship. In
        // JALBENOR_IDLE_BESIDE_DETAIL, DoTouch treats their names like the plain arrows.
        if (_currentPosIndex == 2 && _piece2Complete)
        {
            arrowRightWithTail.PlayShowThenIdleAnimations();
        }
        else if (_currentPosIndex == 0 && _piece0Complete)
        {
            arrowLeftWithTail.PlayShowThenIdleAnimations();
        }
        else
        {
            if (_currentPosIndex != 2)
            {
                arrrowLeftSkeleton.PlayShowThenIdleAnimations();
            }

            if (_currentPosIndex != 0)
            {
                arrowRightSkeleton.PlayShowThenIdleAnimations();
            }
        }
    }

    /// <summary>
    /// Without this guard, each entry into JALBENOR_MOVE_TO_DETAIL would append three more angles,
    /// and the clamp in JalbenorMoveLeft, which uses Count, would then allow indices past 2.
    /// </summary>
    private void InitMoving()
    {
        if (_initMoving)
            return;

        _wayPointsRot.Add(new Vector3(0, 0, 176));
        _wayPointsRot.Add(new Vector3(0, 0, 203.27f));
        _wayPointsRot.Add(new Vector3(0, 0, 216.6f));

        _initMoving = true;
    }

    /// <summary>
    /// Hides every active arrow and registers HideArrowComplete on the fade-out of the last one
    /// found, checking left, left tail, right tail, then right, so the follow-up is registered once
    /// per call. It also fades out the hand bubble and hides the eye bubble.
    /// </summary>
    private void HideArrow()
    {
        SpeechBubbleController bubble = null;

        if (arrrowLeftSkeleton.isActive)
        {
            bubble = arrrowLeftSkeleton;

            bubble.PlayHideAnimation();
        }

        if (arrowLeftWithTail.isActive)
        {
            bubble = arrowLeftWithTail;
            bubble.PlayHideAnimation();
        }

        if (arrowRightWithTail.isActive)
        {
            bubble = arrowRightWithTail;
            bubble.PlayHideAnimation();
        }

        if (arrowRightSkeleton.isActive)
        {
            bubble = arrowRightSkeleton;

            bubble.PlayHideAnimation();
        }

        SpineAnimationUtils.SetCallbackAfterAnimationComplete(
            bubble.animationState, bubble.fadeOutAnimation, HideArrowComplete);

        // The hand bubble skeleton is only fetched lazily in JalbenorIdleBesideDetail, so it can
        // still be null on the first walk from the ship.
        if (handGameObject != null && handGameObject.activeSelf && _handBubbleSkeleton != null)
        {
            _handBubbleSkeleton.state.SetAnimation(0, "fide_aut", false);
        }

        bubbleEye.PlayHideAnimationIfActive();
    }



    /// <summary>
    /// Runs once the arrow has faded: hides the hand object, turns the character toward the walk
    /// direction, starts the looping walk and, after any tap reaction, switches to
    /// JALBENOR_MOVE_TO_DETAIL. Example: with _jalbenorFlipRight false and a right-arrow walk, it
    /// rotates 180 degrees and sets the flag true; a second right step finds the flag already true
    /// and does not turn.
    /// </summary>
    private void HideArrowComplete()
    {
        if (handGameObject != null)
        {
            handGameObject.SetActive(false);
        }

        // The fade-out callback can land after the state has already moved on, for example after
        // tapping "Hand", which switches to JALBENOR_PICK_UP_DETAIL. The walk is started only from
        // the two idle states.
        if (_sceneState == SceneStates.JALBENOR_IDLE || _sceneState == SceneStates.JALBENOR_IDLE_BESIDE_DETAIL)
        {
            if (_moveLeft && _jalbenorFlipRight)
            {
                _jalbenorFlipRight = !_jalbenorFlipRight;
                jalbenorGameObject.transform.Rotate(new Vector3(0, 180, 0));
            }
            else if (_moveRight && !_jalbenorFlipRight)
            {
                _jalbenorFlipRight = !_jalbenorFlipRight;
                jalbenorGameObject.transform.Rotate(new Vector3(0, 180, 0));
            }

            // The walk animation starts at once on track 0; only the state change waits for track
            // 1.
            _jalbenorSkeleton.state.SetAnimation(0, "idet", true);
            _leftHandSkeleton.state.SetAnimation(0, "idet", true);

            WaitForJalbenorInteractiveAntThenExecute(delegate
            {
                ChangeSceneState(SceneStates.JALBENOR_MOVE_TO_DETAIL);
            });
        }
    }

    /// <summary>
    /// Left arrow: steps to the next higher index. From the ship it goes straight to index 1, the
    /// first waypoint above the ship angle. At index 2 the increment overshoots to 3, is clamped
    /// back, and the method returns without walking, though _prevPosIndex has already been set to
    /// 2.
    /// </summary>
    private void JalbenorMoveLeft()
    {
        if (_currentPosIndex == START_POS_INDEX)
        {
            _currentPosIndex = 1;
        }
        else
        {
            _prevPosIndex = _currentPosIndex;
            _currentPosIndex++;
            if (_currentPosIndex > _wayPointsRot.Count - 1)
            {
                _currentPosIndex = _wayPointsRot.Count - 1;
                return;
            }
        }

        _moveLeft = true;
        _moveRight = false;
        HideArrow();
    }

    /// <summary>
    /// Right arrow: steps to the next lower index, and from the ship straight to index 0. At index
    /// 0 the decrement to -1 is clamped back to 0, and the method returns without walking. Example:
    /// ship, then right, gives index 0, and centerOfEarth then turns toward 176.
    /// </summary>
    private void JalbenorMoveRight()
    {
        if (_currentPosIndex == START_POS_INDEX)
        {
            _currentPosIndex = 0;
        }
        else
        {
            _prevPosIndex = _currentPosIndex;
            _currentPosIndex--;
            if (_currentPosIndex < 0)
            {
                _currentPosIndex = 0;
                return;
            }
        }

        _moveLeft = false;
        _moveRight = true;
        HideArrow();
    }

    /// <summary>
    /// Rotates centerOfEarth toward the waypoint of _currentPosIndex each frame and snaps to it
    /// once within 0.1 degree, then switches to JALBENOR_IDLE_BESIDE_DETAIL. The test uses
    /// eulerAngles.z, which Unity reports in 0 to 360, so targets must stay in that range; 176 to
    /// 216.6 do, and no step crosses 0 or 360.
    /// </summary>
    private void MovingJalbenorToDetail()
    {
       
            _rotateTo = _wayPointsRot[_currentPosIndex];

            if (Mathf.Abs(centerOfEarth.transform.eulerAngles.z - _wayPointsRot[_currentPosIndex].z) > 0.1f)
            {
                // Speed is in degrees per second. For example, with _jalbenorRotateSpeed = 1, moving
                // from 197 to 216.6 takes about 19.6 s.
                centerOfEarth.transform.eulerAngles = Vector3.MoveTowards(centerOfEarth.transform.rotation.eulerAngles,
                    _rotateTo, Time.deltaTime * _jalbenorRotateSpeed);
            }
            else
            {
                centerOfEarth.transform.eulerAngles = _rotateTo;
                // After a right step from index 2 to index 1, the character is turned back, so it
                // arrives at index 1 with the flag cleared.
                if (_jalbenorFlipRight && _prevPosIndex == 2)
                {
                    _jalbenorFlipRight = !_jalbenorFlipRight;
                    jalbenorGameObject.transform.Rotate(new Vector3(0, 180, 0));
                }
                ChangeSceneState(SceneStates.JALBENOR_IDLE_BESIDE_DETAIL);

            }
            return;
    }

    /// <summary>
    /// Arrival at a waypoint, and return to the ship after a partial repair. Where the piece at
    /// this index is not yet fixed, the hand bubble offers a pickup. At the ship, or at index 1
    /// with piece 1 fixed, the eye bubble shows instead. At index 0 or 2 with that piece fixed,
    /// only the arrows appear.
    /// </summary>
    private void JalbenorIdleBesideDetail()
    {
        PlayJalbenorStayAnimation();
        if(_handBubbleSkeleton == null)
        {
            _handBubbleSkeleton = handGameObject.GetComponent<SkeletonAnimation>();
        }

        if ((_currentPosIndex == 0 && !_piece0Complete) || (_currentPosIndex == 1 && !_piece1Complete) ||
           (_currentPosIndex == 2 && !_piece2Complete))
        {
            ShowHandInsteadOfEye();
        }
        else if ((_currentPosIndex == START_POS_INDEX) || (_currentPosIndex == 1 && _piece1Complete))
        {
            handGameObject.SetActive(false);
            bubbleEye.PlayShowThenIdleAnimations();
        }

        ShowArrows();
    }

    /// <summary>
    /// Activates the hand object, then plays its fade-in with the looping "idle" queued to follow.
    /// </summary>
    private void ShowHandInsteadOfEye()
    {
        handGameObject.SetActive(true);
        _handBubbleSkeleton.state.SetAnimation(0, "fide_in", false);
        _handBubbleSkeleton.state.AddAnimation(0, "idle", true, 0);
    }

    private void InitJalbenorPiecesInHand()
    {
        if (_isInitJalbenorPiecesInHand)
            return;

        _isInitJalbenorPiecesInHand = true;
    }

    /// <summary>
    /// Tap on the hand. At index 2 the first tap throws the ship cover instead of taking a piece
    /// and returns before the piece branches, so piece 2 needs a second tap once
    /// CoverOutAnimateComplete has run. Otherwise the piece at the current index is shown in hand
    /// and the bend animation starts; at most one branch matches, because the index is a single
    /// value.
    /// </summary>
    private void PickUpPiece()
    {
        if (!_canGetNewDetail)
            return;

        InitJalbenorPiecesInHand();
        //сброс крышки
        if (_currentPosIndex == 2 && !_coverRemoved)
        {
            _jalbenorSkeleton.state.SetAnimation(0, "scene2_brosok", false);
            _leftHandSkeleton.state.SetAnimation(0, "scene2_brosok", false);

            // The cover sound plays when the ground's cover animation completes, not when the
            // body's throw does.
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_groundSkeleton.state, "brosok_krishki", delegate
            {
                SoundManager.instance.PlaySoundByClipPath(spaceShipCoverHitsGround_Sound);
            }, 0);

            // From here on, the cover tap reaction in DoInteractive no longer plays.
            _pieceInteractiveIsAvailable = false;
            _coverRemoved = true;
            // CoverOutAnimateComplete filters on the animation name, because the body skeleton's
            // Complete event fires for any completed entry.
            _jalbenorSkeleton.state.Complete += CoverOutAnimateComplete;
            _canGetNewDetail = false;
            return;
        }

        if (_currentPosIndex == 0 && _canGetPiece0)
        {
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, 
                "scene2_naklon", InclineComplete1, 0);
            _leftHandSkeleton.state.SetAnimation(0, "scene2_naklon", false);
            // The in-hand object starts the same bend animation at the same moment as the body, so
            // the two run in step.
            piece0InJalbenorHandGameObject.SetActive(true);
            _jalbenorPieceInHand = piece0InJalbenorHandGameObject;
            _jalbenorPieceInHand.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "scene2_naklon", false);
            _canGetPiece0 = false;
        }
        if (_currentPosIndex == 1 && _canGetPiece1)
        {
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, 
                "scene2_naklon", InclineComplete1, 0);
            _leftHandSkeleton.state.SetAnimation(0, "scene2_naklon", false);
            piece1InJalbenorHandGameObject.SetActive(true);
            _jalbenorPieceInHand = piece1InJalbenorHandGameObject;
            _jalbenorPieceInHand.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "scene2_naklon", false);
            _canGetPiece1 = false;
        }
        if (_currentPosIndex == 2 && _canGetPiece2 && _coverRemoved)
        {
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state,
                "scene2_naklon", InclineComplete1, 0);
            _leftHandSkeleton.state.SetAnimation(0, "scene2_naklon", false);
            piece2InJalbenorHandGameObject.SetActive(true);
            _jalbenorPieceInHand = piece2InJalbenorHandGameObject;
            _jalbenorPieceInHand.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "scene2_naklon", false);
            _canGetPiece2 = false;
        }

        // Cleared on every call that reaches here; InclineComplete2 restores it at the end of the
        // bend.
        _canGetNewDetail = false;
    }


    /// <summary>
    /// End of the first bend: chains the second bend, hides the piece lying on the ground, and
    /// records which piece is held, using the same index that chose the in-hand object.
    /// </summary>
    private void InclineComplete1()
    {
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "scene2_naklon2", InclineComplete2, 0);
        if (_currentPosIndex == 0)
        {
            piece0GameObject.SetActive(false);
            _selectedPiece = 0;
        }
        if (_currentPosIndex == 1)
        {
            piece1GameObject.SetActive(false);
            _selectedPiece = 1;
        }
        if (_currentPosIndex == 2)
        {
            piece2GameObject.SetActive(false);
            _selectedPiece = 2;
        }
    }

    /// <summary>
    /// Switches to JALBENOR_IDLE_WITH_DETAIL, whose entry shows the tail arrow toward the ship.
    /// </summary>
    private void InclineComplete2()
    {
        ChangeSceneState(SceneStates.JALBENOR_IDLE_WITH_DETAIL);
        _canGetNewDetail = true;
    }


    /// <summary>
    /// Ignores completions of other animations and unsubscribes only on the throw. It then returns
    /// to the waypoint idle, so the hand bubble is offered again for piece 2.
    /// </summary>
    private void CoverOutAnimateComplete(AnimationState state, int trackIndex, int loop)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("scene2_brosok"))
            return;

        _jalbenorSkeleton.state.Complete -= CoverOutAnimateComplete;

        ChangeSceneState(SceneStates.JALBENOR_IDLE_BESIDE_DETAIL);
        _canGetNewDetail = true;
    }


    /// <summary>
    /// Chooses the tail arrow that points toward the ship angle 197. At index 0 the flag is true,
    /// because that spot is only reached by a right step, so the left tail arrow shows. At indices
    /// 1 and 2 the flag is false, including after a right step from 2 to 1, which
    /// MovingJalbenorToDetail turns back, so the right tail arrow shows.
    /// </summary>
    private void ShowArrowToShip()
    {
        SoundManager.instance.PlayInteractiveBubblesSound_Single();

        if (_jalbenorFlipRight)
        {
            arrowLeftWithTail.PlayShowThenIdleAnimations();
        }
        else
        {
            arrowRightWithTail.PlayShowThenIdleAnimations();
        }
    }

    /// <summary>
    /// Starts the carrying walk on the body, the left hand and the held piece, enables
    /// UpdateMoveToShip, and turns the character toward the ship. Example: at index 1 (203.27) the
    /// flag is false and is set true, the same facing as a right step, because the ship at 197 lies
    /// at a lower angle; at index 0 (176) a set flag is cleared.
    /// </summary>
    private void MoveToShip()
    {
        _canMoveToShip = true;
        _jalbenorSkeleton.state.SetAnimation(0, "scene2_idet_s", true);
        _leftHandSkeleton.state.SetAnimation(0, "scene2_idet_s", true);
        _jalbenorPieceInHand.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "scene2_idet_s", true);
        if (!_jalbenorFlipRight && _currentPosIndex > 0)
        {
            _jalbenorFlipRight = true;
            jalbenorGameObject.transform.Rotate(new Vector3(0, 180, 0));
        }
        else if (_jalbenorFlipRight && _currentPosIndex <= 0)
        {
            _jalbenorFlipRight = false;
            jalbenorGameObject.transform.Rotate(new Vector3(0, 180, 0));
        }
    }

    /// <summary>
    /// Rotates toward the ship until within 0.1 degree. Coming from index 0, it then turns the
    /// character once more before switching to JALBENOR_IDLE_WITH_DETAIL_BESIDE_SHIP.
    /// </summary>
    private void UpdateMoveToShip()
    {
        if (!_canMoveToShip)
            return;


            // Same rotate-then-snap approach as MovingJalbenorToDetail, with the same 0.1 degree
            // tolerance.
            if (Mathf.Abs(centerOfEarth.transform.eulerAngles.z - _shipPos.z) > 0.1f)
            {
                centerOfEarth.transform.eulerAngles = Vector3.MoveTowards(centerOfEarth.transform.rotation.eulerAngles,
                    _shipPos, Time.deltaTime * _jalbenorRotateSpeed);
            }
            else
            {
                // Coming from index 0, the character walked with the flag cleared; the flag is set
                // again here on arrival.
                if (!_jalbenorFlipRight && _currentPosIndex <= 0)
                {
                    _jalbenorFlipRight = true;
                    jalbenorGameObject.transform.Rotate(new Vector3(0, 180, 0));
                }
                ChangeSceneState(SceneStates.JALBENOR_IDLE_WITH_DETAIL_BESIDE_SHIP);
                // Cleared so this method stops acting after the arrival frame.
                _canMoveToShip = false;
            }
            return;
    }

    /// <summary>
    /// Opens the repair bubble: the oval and all three slots fade in, unfixed slots with their
    /// "_40" variants, and only the selected piece's draggable copy is shown at _dynamicPiecePos.
    /// FadeInBubbleRepairComplete switches everything to looping idles when the bubble's fade-in
    /// completes.
    /// </summary>
    private void ShowBubbleRepair()
    {
        // Keeps a drag left over from an earlier visit from carrying into this one.
        _touchDynamicPiece = false;
        _jalbenorSkeleton.state.SetAnimation(0, "stoit_s", true);
        _leftHandSkeleton.state.SetAnimation(0, "stoit_s", true);
        _jalbenorPieceInHand.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "stoit_s", true);
        _bubbleRepairSkeleton.gameObj_Cached.SetActive(true);
        ovalGameObject.SetActive(true);
        if (_ovalSkeleton == null)
        {
            _ovalSkeleton = ovalGameObject.GetComponent<SkeletonAnimation>();
        }

        SoundManager.instance.PlayInteractiveBubblesSound_Complex();

        _ovalSkeleton.state.SetAnimation(0, "fade_in", false);
        _ovalSkeleton.state.AddAnimation(0, "idle", true, 0);
        _bubbleRepairSkeleton.state.SetAnimation(0, "fade_in", false);

        if (_staticPiece0Skeleton == null)
            _staticPiece0Skeleton = staticPiece0GameObject.GetComponent<SkeletonAnimation>();
        if (_staticPiece1Skeleton == null)
            _staticPiece1Skeleton = staticPiece1GameObject.GetComponent<SkeletonAnimation>();
        if (_staticPiece2Skeleton == null)
            _staticPiece2Skeleton = staticPiece2GameObject.GetComponent<SkeletonAnimation>();

        //static
        if (!_piece0Complete)
        {
            _staticPiece0Skeleton.state.SetAnimation(0, "fade_in_40", false);
        }
        else
        {
            _staticPiece0Skeleton.state.SetAnimation(0, "fade_in", false);
        }
        staticPiece0GameObject.SetActive(true);
        if (!_piece1Complete)
        {
            _staticPiece1Skeleton.state.SetAnimation(0, "fade_in_40", false);
        }
        else
        {
            _staticPiece1Skeleton.state.SetAnimation(0, "fade_in", false);
        }
        staticPiece1GameObject.SetActive(true);
        if (!_piece2Complete)
        {
            _staticPiece2Skeleton.state.SetAnimation(0, "fade_in_40", false);
        }
        else
        {
            _staticPiece2Skeleton.state.SetAnimation(0, "fade_in", false);
        }
        staticPiece2GameObject.SetActive(true);

        if (_dynamicPiece0Skeleton == null)
            _dynamicPiece0Skeleton = dynamicPiece0GameObject.GetComponent<SkeletonAnimation>();
        if (_dynamicPiece1Skeleton == null)
            _dynamicPiece1Skeleton = dynamicPiece1GameObject.GetComponent<SkeletonAnimation>();
        if (_dynamicPiece2Skeleton == null)
            _dynamicPiece2Skeleton = dynamicPiece2GameObject.GetComponent<SkeletonAnimation>();

        // _selectedPiece picks the draggable piece, skeleton and collider pair that ProcessTouch
        // and CheckCollision work on. The slot collider is a BoxCollider2D on the slot's own
        // object.
        if (_selectedPiece == 0)
        {
            _selectedDynamicPiece = dynamicPiece0GameObject;
            _selectedDynamicPieceSkeleton = _dynamicPiece0Skeleton;
            _selectedStaticPieceSkeleton = _staticPiece0Skeleton;

            _selectedDynamicPieceCollider = dynamicPiece0GameObject.GetComponent<Collider2D>();
            _selectedStaticPieceCollider = _staticPiece0Skeleton.gameObject.GetComponent<BoxCollider2D>();
        }
        else if (_selectedPiece == 1)
        {
            _selectedDynamicPiece = dynamicPiece1GameObject;
            _selectedDynamicPieceSkeleton = _dynamicPiece1Skeleton;
            _selectedStaticPieceSkeleton = _staticPiece1Skeleton;

            _selectedDynamicPieceCollider = dynamicPiece1GameObject.GetComponent<Collider2D>();
            _selectedStaticPieceCollider = _staticPiece1Skeleton.gameObject.GetComponent<BoxCollider2D>();
        }
        else if (_selectedPiece == 2)
        {
            _selectedDynamicPiece = dynamicPiece2GameObject;
            _selectedDynamicPieceSkeleton = _dynamicPiece2Skeleton;
            _selectedStaticPieceSkeleton = _staticPiece2Skeleton;

            _selectedDynamicPieceCollider = dynamicPiece2GameObject.GetComponent<Collider2D>();
            _selectedStaticPieceCollider = _staticPiece2Skeleton.gameObject.GetComponent<BoxCollider2D>();

        }

        _selectedDynamicPiece.SetActive(true);
        _selectedDynamicPiece.transform.localPosition = _dynamicPiecePos;
        _selectedDynamicPieceSkeleton.state.SetAnimation(0, "fade_in", false);
        _selectedDynamicPieceSkeleton.state.AddAnimation(0, "idle", true, 0);

        _bubbleRepairSkeleton.state.Complete += FadeInBubbleRepairComplete;
    }


    /// <summary>
    /// Unsubscribes at once, so the next completion on the bubble is not taken for the fade-in.
    /// Slots loop "idle" when fixed and "idle_40" otherwise.
    /// </summary>
    private void FadeInBubbleRepairComplete(AnimationState state, int trackIndex, int loop)
    {
        _bubbleRepairSkeleton.state.Complete -= FadeInBubbleRepairComplete;
        _bubbleRepairSkeleton.state.SetAnimation(0, "idle", true);
        _staticPiece0Skeleton.state.SetAnimation(0,_piece0Complete?"idle":"idle_40", true);
        _staticPiece1Skeleton.state.SetAnimation(0, _piece1Complete ? "idle" : "idle_40", true);
        _staticPiece2Skeleton.state.SetAnimation(0, _piece2Complete ? "idle" : "idle_40", true);
    }

    /// <summary>
    /// Marks the part fixed, then plays the nod. OkJalbenorAnimationComplete chains on to the fixing
    /// animation.
    /// </summary>
    private void PiecePutInRightPlace()
    {
        if (_selectedPiece == 0)
        {
            _piece0Complete = true;
        }
        else if (_selectedPiece == 1)
        {
            _piece1Complete = true;
        }
        else if (_selectedPiece == 2)
        {
            _piece2Complete = true;
        }

        // Track 1 adds the looping "rotation" on top of the slot's idle.
        _selectedStaticPieceSkeleton.state.SetAnimation(0, "idle", true);
        _selectedStaticPieceSkeleton.state.SetAnimation(1, "rotation", true);

        _jalbenorSkeleton.state.SetAnimation(0, "aga_s", false);
        _leftHandSkeleton.state.SetAnimation(0, "aga_s", false);
        // The held piece loops "aga_s", while the body and hand play it once;
        // OkJalbenorAnimationComplete waits for the body's completion.
        _jalbenorPieceInHand.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "aga_s", true);

        _jalbenorSkeleton.state.Complete += OkJalbenorAnimationComplete;

        SoundManager.instance.PlaySoundByClipPath(jalbenorAgaSound);
        SoundManager.instance.PlayComplexBubbleCorrectSolutionSound();

        // Deactivating the draggable piece makes CheckCollision's activeSelf test fail, so later
        // frames of the same drag cannot place it a second time.
        _selectedDynamicPiece.SetActive(false);
    }

    /// <summary>
    /// End path, entered when all three pieces are fixed. It waits for slot 2's fade-out, plays the
    /// bubble's closing animation and, on its "fade_out_spi4" event, fades the oval; the oval's
    /// completion leads to JALBENOR_LEAVE_SCENE.
    /// </summary>
    private void FadeOutStaticBubbleForLeaveScene(AnimationState state, int trackIndex, int loop)
    {
        _staticPiece2Skeleton.state.Complete -= FadeOutStaticBubbleForLeaveScene;
        _bubbleRepairSkeleton.state.ClearTracks();
        _bubbleRepairSkeleton.state.SetAnimation(0, "det4_iskat", false);
        SpineAnimationUtils.RegisterAnimationEvent(_bubbleRepairSkeleton.state, 
            "fade_out_spi4", delegate
        {
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_ovalSkeleton.state, "fade_out", FadeOutForLeaveSceneBubbleRepairComplete, 0);
        }, 1);
    }

    private void FadeOutForLeaveSceneBubbleRepairComplete()
    {
        _bubbleRepairSkeleton.gameObj_Cached.SetActive(false);
        _selectedDynamicPiece.SetActive(false);
        ovalGameObject.SetActive(false);
        ChangeSceneState(SceneStates.JALBENOR_LEAVE_SCENE);
    }

    /// <summary>
    /// Partial repair path: hides the three slots and the bubble and returns to
    /// JALBENOR_IDLE_BESIDE_DETAIL. Repair2JalbenorAnimationComplete has reset the index to
    /// START_POS_INDEX, so that entry shows the eye bubble and both plain arrows at the start hub
    /// position.
    /// </summary>
    private void FadeOutBubbleRepairComplete(AnimationState state, int trackIndex, int loop)
    {
        _bubbleRepairSkeleton.state.Complete -= FadeOutBubbleRepairComplete;
        staticPiece0GameObject.SetActive(false);
        staticPiece1GameObject.SetActive(false);
        staticPiece2GameObject.SetActive(false);
        _bubbleRepairSkeleton.gameObj_Cached.SetActive(false);
        ChangeSceneState(SceneStates.JALBENOR_IDLE_BESIDE_DETAIL);
    }

    /// <summary>
    /// After the nod: hides the held piece and plays the fixing animation for the selected piece.
    /// The ship piece appears on an event of the left hand's animation, det0, det1 or det2 to match
    /// the piece, and the body's completion leads to Repair1JalbenorAnimationComplete.
    /// </summary>
    private void OkJalbenorAnimationComplete(AnimationState state, int trackIndex, int loop)
    {
        _jalbenorSkeleton.state.Complete -= OkJalbenorAnimationComplete;
        _jalbenorPieceInHand.SetActive(false);
        if (_selectedPiece == 0)
        {
            _jalbenorSkeleton.state.SetAnimation(0, "scene2_po4inka_verh", false);
            _leftHandSkeleton.state.SetAnimation(0, "scene2_po4inka_verh_0", false);
            SpineAnimationUtils.RegisterAnimationEvent(_leftHandSkeleton.state, "det0", delegate
            {
                    shipPiece0GameObject.SetActive(true);
            }, 1);
        }
        else if (_selectedPiece == 1)
        {
            _jalbenorSkeleton.state.SetAnimation(0, "scene2_po4inka1", false);
            _leftHandSkeleton.state.SetAnimation(0, "scene2_po4inka", false); 
            SpineAnimationUtils.RegisterAnimationEvent(_leftHandSkeleton.state, "det1", delegate
            {
                    shipPiece1GameObject.SetActive(true);
            }, 1);
        }
        else if (_selectedPiece == 2)
        {
            _jalbenorSkeleton.state.SetAnimation(0, "scene2_po4inka_verh", false);
            _leftHandSkeleton.state.SetAnimation(0, "scene2_po4inka_verh", false);
            SpineAnimationUtils.RegisterAnimationEvent(_leftHandSkeleton.state, "det2", delegate
            {
                    shipPiece2GameObject.SetActive(true);
            }, 1);
        }
        _jalbenorSkeleton.state.Complete += Repair1JalbenorAnimationComplete;
    }
    /// <summary>
    /// Second fixing animation, on the body only. Its completion decides whether the repair loop
    /// continues or the scene moves toward its end.
    /// </summary>
    private void Repair1JalbenorAnimationComplete(AnimationState state, int trackIndex, int loop)
    {
        _jalbenorSkeleton.state.Complete -= Repair1JalbenorAnimationComplete;
        _jalbenorSkeleton.state.SetAnimation(0, "scene2_po4inka2", false);
        _jalbenorSkeleton.state.Complete += Repair2JalbenorAnimationComplete;
    }

    /// <summary>
    /// Branches on whether any piece is still missing. Example: with pieces 0 and 1 fixed and 2
    /// not, slot 2 plays "fade_out_40", the bubble closes, and the index returns to
    /// START_POS_INDEX. With all three fixed, the end path continues in
    /// FadeOutStaticBubbleForLeaveScene.
    /// </summary>
    private void Repair2JalbenorAnimationComplete(AnimationState state, int trackIndex, int loop)
    {
        _jalbenorSkeleton.state.Complete -= Repair2JalbenorAnimationComplete;
        if (!_piece0Complete || !_piece1Complete || !_piece2Complete)
        {
            PlayJalbenorStayAnimation();
            _bubbleRepairSkeleton.state.SetAnimation(0, "fade_out", false);
            _ovalSkeleton.state.SetAnimation(0, "fade_out", false);
            _staticPiece0Skeleton.state.SetAnimation(0, _piece0Complete ? "fade_out" : "fade_out_40", false);
            _staticPiece1Skeleton.state.SetAnimation(0, _piece1Complete ? "fade_out" : "fade_out_40", false);
            _staticPiece2Skeleton.state.SetAnimation(0, _piece2Complete ? "fade_out" : "fade_out_40", false);
            _bubbleRepairSkeleton.state.Complete += FadeOutBubbleRepairComplete;

            // Reset because the character is at the ship again; JalbenorMoveLeft and
            // JalbenorMoveRight treat START_POS_INDEX as the ship and step to 1 or 0 from there.
            _currentPosIndex = START_POS_INDEX;
            _prevPosIndex = START_POS_INDEX;
        }
        else
        {
            _staticPiece0Skeleton.state.SetAnimation(0, "fade_out", false);
            _staticPiece1Skeleton.state.SetAnimation(0, "fade_out", false);
            _staticPiece2Skeleton.state.SetAnimation(0,  "fade_out", false);
            _staticPiece2Skeleton.state.Complete += FadeOutStaticBubbleForLeaveScene;
        }
    }
    /// <summary>
    /// Any overlap of the two axis-aligned bounds counts as placed; the piece does not have to be
    /// centred on its slot.
    /// </summary>
    private void CheckCollision()
    {
        if (_selectedDynamicPiece.activeSelf)
        {
            if (_selectedDynamicPieceCollider.bounds.Intersects(_selectedStaticPieceCollider.bounds))
            {
                PiecePutInRightPlace();
            }
        }
    }
    /// <summary>
    /// Entry code of JALBENOR_LEAVE_SCENE: plays the first ship check, hides the slots and returns
    /// the bubble hub to its start position. Check1ShipComplete continues from the body's
    /// completion.
    /// </summary>
    private void JalbenorLeaveScene()
    {
        _jalbenorSkeleton.state.SetAnimation(0, "scene2_proverka1", false);
        _leftHandSkeleton.state.SetAnimation(0, "scene2_proverka1", false);
        staticPiece0GameObject.SetActive(false);
        staticPiece1GameObject.SetActive(false);
        staticPiece2GameObject.SetActive(false);
        _jalbenorSkeleton.state.Complete += Check1ShipComplete;
        SetBubblesHubToStartPosition();
    }

    /// <summary>
    /// Second ship check. The left hand's sorting order drops to -5, the ground plays its check
    /// animation, and ChangeDetailsEvent listens on the ground for the event that hides the ship
    /// pieces. ThrowShip follows the body's animation.
    /// </summary>
    private void Check1ShipComplete(AnimationState state, int trackIndex, int loop)
    {
        _jalbenorSkeleton.state.Complete -= Check1ShipComplete;
        leftHandGameObject.GetComponent<MeshRenderer>().sortingOrder = -5;
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "scene2_proverka2", ThrowShip, 0);
        SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, creakSoundEvent, "Shared/", true);
        _leftHandSkeleton.state.SetAnimation(0, "scene2_proverka2", false);
        _groundSkeleton.state.SetAnimation(0, "proverka_letalki", false);
        _groundSkeleton.state.Event += ChangeDetailsEvent; 
    }

    /// <summary>
    /// Every ground event arrives here. Only "detali_is4ezayut" hides the pieces and unsubscribes,
    /// so the hiding happens once.
    /// </summary>
    private void ChangeDetailsEvent(AnimationState state, int trackIndex, global::Spine.Event e)
    {
        if (e.Data.Name.Equals("detali_is4ezayut"))
        {
            _groundSkeleton.state.Event -= ChangeDetailsEvent;
            shipPiece0GameObject.SetActive(false);
            shipPiece1GameObject.SetActive(false);
            shipPiece2GameObject.SetActive(false);
        }
    }

    /// <summary>
    /// From here, ship taps are off, and CanDoInteractive blocks all scenery taps while the throw
    /// is on the body's track 0.
    /// </summary>
    private void ThrowShip()
    {
        _canDoShipInteractive = false;
        leftHandGameObject.GetComponent<MeshRenderer>().sortingOrder = -3;
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "scene2_brosok_letalki", JalbenorThrowShipComplete, 0);
        SpineAnimationUtils.PlaySoundByEventName(_jalbenorSkeleton.state, "crash", 1);
        _leftHandSkeleton.state.SetAnimation(0, "scene2_brosok_letalki", false);
        _groundSkeleton.state.SetAnimation(0, "brosok_letalki", false);
    }

    /// <summary>
    /// After the throw the eye bubble is shown; in JALBENOR_LEAVE_SCENE, DoTouch compares the
    /// tapped object with bubbleEye.gameobjCach rather than by name.
    /// </summary>
    private void JalbenorThrowShipComplete()
    {
        SoundManager.instance.PlayInteractiveBubblesSound_Single();
        bubbleEye.PlayShowAnimation(_sceneState.ToString(), true);
    }

    /// <summary>
    /// Body and ground animate the look into the hole; JalbenorLookInComlete follows the body's
    /// completion.
    /// </summary>
    private void JalbenorLooksIntoTheHole()
    {
        bubbleEye.PlayHideAnimation();
        _jalbenorSkeleton.state.SetAnimation(0, "scene2_zaglyanul", false);
        _groundSkeleton.state.SetAnimation(0, "hole", false);
        _jalbenorSkeleton.state.Complete += JalbenorLookInComlete;
    }
    /// <summary>
    /// Shows and fades in the jump bubble. Its skeleton is fetched here, so JalbenorJump depends on
    /// this having run first.
    /// </summary>
    private void JalbenorLookInComlete(AnimationState state, int trackIndex, int loop)
    {
        _jalbenorSkeleton.state.Complete -= JalbenorLookInComlete;
        bubbleJumpGameObject.SetActive(true);
        _bubbleJumpToLabyrinth = bubbleJumpGameObject.GetComponent<SkeletonAnimation>();

        SoundManager.instance.PlayInteractiveBubblesSound_Single();

        _bubbleJumpToLabyrinth.state.SetAnimation(0, "fade_in", false);
        _bubbleJumpToLabyrinth.state.Complete += BubbleJumpFadeInComplete;
    }

    /// <summary>
    /// Loops the jump bubble's idle once its fade-in has completed.
    /// </summary>
    private void BubbleJumpFadeInComplete(AnimationState state, int trackIndex, int loop)
    {
        _bubbleJumpToLabyrinth.state.Complete -= BubbleJumpFadeInComplete;
        _bubbleJumpToLabyrinth.state.SetAnimation(0, "idle", true);
    }

    /// <summary>
    /// Tap on the jump bubble: fades it out, and BubbleJumpFadeOutComplete starts the jump.
    /// </summary>
    private void JalbenorJump()
    {
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_bubbleJumpToLabyrinth.state, "fade_out", BubbleJumpFadeOutComplete, 0);
    }

    private void BubbleJumpFadeOutComplete()
    {
        _jalbenorSkeleton.state.SetAnimation(0, "scene2_prigok", false);
        _leftHandSkeleton.state.SetAnimation(0, "scene2_prigok", false);
        _jalbenorSkeleton.state.Complete += Jump1Complete;
    }

    /// <summary>
    /// Second half of the jump: the body's sorting order drops to -5, and when the animation
    /// completes the chapter is reported complete.
    /// </summary>
    private void Jump1Complete(AnimationState state, int trackIndex, int loop)
    {
        _jalbenorSkeleton.state.Complete -= Jump1Complete;
        jalbenorGameObject.GetComponent<MeshRenderer>().sortingOrder = -5;
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "scene2_prigok2", delegate
        {
            ChaptersManager.ChapterComplete(true);
        }, 0);
        SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, jumpInTheHoleSoundEvent, "Fly_Scene1/", true);
        _leftHandSkeleton.state.SetAnimation(0, "scene2_prigok2", false);
    }
    /// <summary>
    /// Also recomputes _jalbenorInteractiveEnabled, so the character's tap reaction is available
    /// only in the two standing states.
    /// </summary>
    private void ChangeSceneState(SceneStates state)
    {
        _sceneState = state;
        _stateChanged = true;
        _jalbenorInteractiveEnabled = state == SceneStates.JALBENOR_IDLE || state == SceneStates.JALBENOR_IDLE_BESIDE_DETAIL;
    }

    /// <summary>
    /// Blocks scenery taps only while the body's track 0 holds the ship-throw animation. With no
    /// skeleton or an empty track 0, taps are allowed.
    /// </summary>
    private bool CanDoInteractive()
    {
        if (_jalbenorSkeleton != null)
        {
            TrackEntry trackEntry = _jalbenorSkeleton.state.GetCurrent(0);
            if (trackEntry != null && trackEntry.Animation.Name.Equals("scene2_brosok_letalki"))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs for every ordinary tap before DoTouch's state handling. The Complete handler is added
    /// before the CanDoInteractive check, so it is in place even when the first tap is blocked. The
    /// trees and the ship each use their own ground track and react only when that track is empty.
    /// </summary>
    private void DoInteractive(GameObject obj)
    {
        if (_needSetCompleteInteractiveEvent)
        {
            _groundSkeleton.state.Complete += InteractiveComplete;
            _needSetCompleteInteractiveEvent = false;
        }

        if (!CanDoInteractive())
            return;

        // The cover reaction is gated by flags rather than by its track.
        if (obj.name.Equals("PieceCollider") && _canPieceInteractive && _pieceInteractiveIsAvailable)
        {
            _groundSkeleton.state.SetAnimation(_INTERACTIVE_PIECE_ID, "krishka_interaktiv", false);
            _canPieceInteractive = false;
        }

        if (_canDoShipInteractive && obj.name.Equals("ShipCollider") && _groundSkeleton.state.GetCurrent(_INTERACTIVE_SHIP_ID) == null)
        {
            SoundManager.instance.PlaySoundByClipPath(shipInteractiveSound);
            _groundSkeleton.state.SetAnimation(_INTERACTIVE_SHIP_ID, "dumok", false);
        }

        if (obj.name.Equals("TreeRight1") && _groundSkeleton.state.GetCurrent(_INTERACTIVE_RIGHT_TREE_1_ID) == null)
        {
            SoundManager.instance.PlaySoundByClipPath(treeCreakingSound);
            _groundSkeleton.state.SetAnimation(_INTERACTIVE_RIGHT_TREE_1_ID, "derevo_right1", false);
        }

        if (obj.name.Equals("TreeRight2") && _groundSkeleton.state.GetCurrent(_INTERACTIVE_RIGHT_TREE_2_ID) == null)
        {
            SoundManager.instance.PlaySoundByClipPath(treeCreakingSound);
            _groundSkeleton.state.SetAnimation(_INTERACTIVE_RIGHT_TREE_2_ID, "derevo_right2", false);
        }

        if (obj.name.Equals("TreeLeft1") && _groundSkeleton.state.GetCurrent(_INTERACTIVE_LEFT_TREE_1_ID) == null)
        {
            SoundManager.instance.PlaySoundByClipPath(treeCreakingSound);
            _groundSkeleton.state.SetAnimation(_INTERACTIVE_LEFT_TREE_1_ID, "derevo_left1", false);
        }
    }

    /// <summary>
    /// Re-arms the cover reaction when its animation on its own track completes; other completions
    /// on the ground skeleton are ignored.
    /// </summary>
    private void InteractiveComplete(AnimationState state, int trackIndex, int loop)
    {
        if (state.GetCurrent(trackIndex).Animation.Name.Equals("krishka_interaktiv") && 
            trackIndex == _INTERACTIVE_PIECE_ID)
        {
            _canPieceInteractive = true;
        }
    }

    /// <summary>
    /// Routes a tapped collider by _sceneState. Names must match the scene objects exactly as
    /// written here, for example "ArrowRigthTail". An object whose name fits no case of the current
    /// state only gets the scenery reaction from DoInteractive.
    /// </summary>
    private void DoTouch(GameObject obj)
    {
        DoInteractive(obj);

        switch (_sceneState)
        {
            case SceneStates.JALBENOR_WANT_START_LOOK_AROUND:

                if (obj.name.Equals("BubbleGlaz"))
                {
                    ChangeSceneState(SceneStates.JALBENOR_LOOK_AROUND);
                }

                break;
            case SceneStates.JALBENOR_IDLE:

                if (obj.name.Equals("ArrowRight"))
                {
                    JalbenorMoveRight();
                }
                if (obj.name.Equals("ArrowLeft"))
                {
                    JalbenorMoveLeft();
                }
                if (obj.name.Equals("BubbleGlaz"))
                {
                    ChangeSceneState(SceneStates.JALBENOR_LOOK_AROUND);
                }
                break;
            case SceneStates.JALBENOR_IDLE_BESIDE_DETAIL:

                if (obj.name.Equals("ArrowRight") || obj.name.Equals("ArrowRigthTail"))
                {
                    JalbenorMoveRight();
                }
                if (obj.name.Equals("ArrowLeft") || obj.name.Equals("ArrowLeftTail"))
                {
                    JalbenorMoveLeft();
                }
                if (obj.name.Equals("Hand"))
                {
                    HideArrow();
                    ChangeSceneState(SceneStates.JALBENOR_PICK_UP_DETAIL);
                }
                if (obj.name.Equals("BubbleGlaz"))
                {
                    ChangeSceneState(SceneStates.JALBENOR_LOOK_AROUND);
                }
                break;
            case SceneStates.JALBENOR_IDLE_WITH_DETAIL:
                // The walk to the ship starts only after the tail arrow has faded; MoveToShip then
                // sets _canMoveToShip for UpdateMoveToShip.
                if (obj.name.Equals("ArrowRigthTail"))
                {
                    arrowRightWithTail.PlayHideAnimation();
                    JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(arrowRightWithTail.animationState,
                        arrowRightWithTail.fadeOutAnimation, MoveToShip);
                }
                if (obj.name.Equals("ArrowLeftTail"))
                {
                    arrowLeftWithTail.PlayHideAnimation();
                    JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(arrowLeftWithTail.animationState,
                        arrowLeftWithTail.fadeOutAnimation, MoveToShip);
                }
                break;


            case SceneStates.JALBENOR_LEAVE_SCENE:
                if (obj == bubbleEye.gameobjCach)
                {
                    JalbenorLooksIntoTheHole();
                }
                else if (obj.name.Equals("BubbleJump"))
                {
                    JalbenorJump();
                }
                break;
        }
    }

    /// <summary>
    /// Works in two modes. Beside the ship with a piece, it handles only dragging and returns, so
    /// arrows and scenery cannot be tapped during the repair. In every other state, a press
    /// raycasts and passes the hit object to DoTouch.
    /// </summary>
    public void ProcessTouch()
    {
        //ТАЩИМ
        if (_sceneState == SceneStates.JALBENOR_IDLE_WITH_DETAIL_BESIDE_SHIP)
        {
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit2D hit = JalbenorUtils.Raycast2D();
                // The hit counts only when the hit object's parent has the draggable piece's name.
                if (hit && hit.transform.parent.name.Equals(_selectedDynamicPiece.name))
                {
                    _touchDynamicPiece = true;
                    // screenPoint keeps the piece's screen depth. offset is the world gap between
                    // piece and pointer: a piece at x 1.0 with the pointer at x 0.8 gives offset
                    // 0.2, so the piece does not jump to the pointer when the drag starts.
                    screenPoint = JalbenorUtils.mainCamera.WorldToScreenPoint(_selectedDynamicPiece.transform.position);
                    offset = _selectedDynamicPiece.transform.position -
                             JalbenorUtils.mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
                }
            }
            // Releasing anywhere returns the piece to its start position; a correct drop has
            // already been handled by CheckCollision during the drag.
            if (Input.GetMouseButtonUp(0))
            {
                _touchDynamicPiece = false;
                _selectedDynamicPiece.transform.localPosition = _dynamicPiecePos;
            }
            // Each frame the piece follows the pointer at its original depth and is tested against
            // its slot.
            if (_touchDynamicPiece)
            {
                Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
                Vector3 curPosition = JalbenorUtils.mainCamera.ScreenToWorldPoint(curScreenPoint) + offset;
                _selectedDynamicPiece.transform.position = curPosition;
                CheckCollision();
            }

            return;
        }

        //А всё остальное
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit2D hit = JalbenorUtils.Raycast2D();
            if (hit)
            {
                DoTouch(hit.transform.gameObject);
            }
        }
    }
}
