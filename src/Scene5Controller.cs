/*
 * Runs a state-driven Spine cutscene around a tree: the scene 5 moves between branch positions,
 * the scene 7 sun and moon treasure deliveries, and the scene 8 flight. One SCENE_STATES value
 * holds the phase. ChangeSceneState only records a new value and raises a flag. Each LateUpdate
 * first routes a tap through DoTouch, then runs the entry action of a changed state once in
 * ProcessGameLogic, then moves the camera frame by frame in PermanentUpdate. Most later
 * transitions arrive asynchronously from Spine Complete and Event callbacks, bubble hide callbacks
 * and camera animation callbacks, which call ChangeSceneState again. Several enum member names are
 * also used as animation and bubble keys through ToString, so renaming a member changes what gets
 * looked up.
 */
using System;
using UnityEngine;
using Spine;
using Spine.Unity;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;

/// <summary>
/// Exposes the SCENE_STATES names through getEnumValues to satisfy IContainStringValuesList. The
/// serialized and public references used in Awake and Start are dereferenced without null checks,
/// so they must be assigned in the inspector.
/// </summary>
public class Scene5Controller : SceneObjectBase, IContainStringValuesList {
    /// <summary>
    /// The controller is asked which scene is active and whether Jalbenor came from the station. It
    /// is also told about moon and sun sightings, and about the end of scene 5, the end of scene 7
    /// and the start of the scene 8 flight.
    /// </summary>
    public GameController5_9 gameController;

    /// <summary>
    /// wasNearMoon and wasNearSun are set to true when the moon or sun bubble is played from the
    /// right or left edge, and nothing in this class resets them. Together with isFromStation they
    /// switch the edge bubble from the eye to the action fish hint through canShowActionFishBubble.
    /// </summary>
    private bool wasNearMoon;
    private bool wasNearSun;

    // State variables
    private SCENE_STATES _sceneState = SCENE_STATES.SCENE_JALBENOR_MOVE_OUT_FROM_HOLLOW;
    /// <summary>
    /// Starts as true so that the first ProcessGameLogic runs the entry action of the initial
    /// state. ActivateObject relies on this when it assigns SCENE_JALBENOR_MOVE_OUT_FROM_HOLLOW
    /// directly instead of calling ChangeSceneState.
    /// </summary>
    private bool _sceneWasChanged = true;

    // Jalbenor
    [SerializeField]
    private SkeletonAnimation _jalbenorSkeleton;

    /// <summary>
    /// Initialised in Awake. It receives the return value of each camera animation played during a
    /// branch move, is switched on or off when entering or leaving through the station, and fades
    /// out the sun or moon when that body enters the station.
    /// </summary>
    [SerializeField]
    private MoonAndSunAudio moonAndSunAudio;

    // Positions
    private Vector3 _leftArrowIdle1Position = new Vector3(104, -83, 0);
    private Vector3 _rightArrowIdle1Position = new Vector3(226, -66, 0);
    /// <summary>
    /// This point is reused: the eye bubble uses it at the right edge, and
    /// Scene7MoonTreasureCompleteShowHomeStory places the home bubble here.
    /// </summary>
    private Vector3 _eyeIdleRightPosition = new Vector3(682, 232, 0);
    /// <summary>
    /// Left-edge counterpart of the right eye position. The eye bubble uses it in
    /// StartIdleInLeftPosition, and Scene7SunTreasureCompleteShowHomeHistoryFadeOutComplete places
    /// the home bubble here.
    /// </summary>
    private Vector3 _eyeBubbleInLeftPos = new Vector3(-672, 233, 0);
    /// <summary>
    /// The action fish hint is moved to one of these two points before it is shown. They sit close
    /// to the matching eye bubble positions, because the hint takes the eye bubble's place.
    /// </summary>
    private Vector3 _hintTreasureLeftPos = new Vector3(-680, 258, 0);
    private Vector3 _hintTreasureRightPos = new Vector3(677, 254, 0);
    /// <summary>
    /// Both the scene 5 arrowLeftBubble and the scene 7 leftArrowScene7Bubble use this point at the
    /// right edge. _rightArrowInLeftPos below serves the same role for the right arrows at the left
    /// edge.
    /// </summary>
    private Vector3 _leftArrowIdleRightPosition = new Vector3(553f, 258f, 0f);
    private Vector3 _rightArrowInLeftPos = new Vector3(-550, 253, 0);
    /// <summary>
    /// A Y rotation of 180 mirrors the eye bubble at the right edge. StartIdleInLeftPosition sets
    /// the rotation back to zero for the left edge.
    /// </summary>
    private Vector3 _eyeIdleRightRotate = new Vector3(0, 180, 0);
    /// <summary>
    /// The position 2 arrow points are shared by scene 5 (StartIdlePosition2) and scene 7
    /// (Scene7Idle2).
    /// </summary>
    private Vector3 _idle2LeftArrowPos = new Vector3(-288, -54, 0);
    private Vector3 _idle2RightArrowPos = new Vector3(-56, -58, 0);
    /// <summary>
    /// Used as is on the left side. On the right side it is mirrored by negating only x, so (-668,
    /// 285, 0) becomes (668, 285, 0) for the moon-side treasure and detail animations.
    /// </summary>
    private Vector3 _tresuareInShipBubble_left = new Vector3(-668, 285, 0);
    /// <summary>
    /// The fish station bubble is moved here each time ShowFishStationBubble runs.
    /// </summary>
    private Vector3 _fishStatePosition1 = new Vector3(157, 27, 0);

    // Bubbles
    [Header("Bubbles")]
    public SpeechBubbleController arrowLeftBubble;
    public SpeechBubbleController arrowRightBubble;
    public SpeechBubbleController eyeBubble;
    /// <summary>
    /// A raw skeleton rather than a SpeechBubbleController. It is switched on, played once and
    /// switched off again in FishStationBubbleComplete.
    /// </summary>
    public SkeletonAnimation fishStationBubbleSkeleton;
    /// <summary>
    /// Plays the moon, sun and trophy animations through PlayAnimationAndDisable. Each call passes
    /// the current state name as its second argument.
    /// </summary>
    public SpeechBubbleController sunAndMoonBubbleSkeleton;
    public SpeechBubbleController upArrowBubble;
    [SerializeField]
    private SpeechBubbleController shipBubble;
    
    [SerializeField]
    private SkeletonAnimation _homeBubbleSkeleton;

    [SerializeField]
    private SpeechBubbleController treasureBubble;

    [SerializeField]
    private SkeletonAnimation _fishTreasureSkeleton;

    public SpeechBubbleController cloudBubble;

    private const string JALBENOR_INTERACTIVE_ANIMATION = "radost";
    /// <summary>
    /// FlipBoneX mirrors this bone on the action fish skeleton: it is left unflipped at the right
    /// edge and flipped at the left edge, so the bubble's oval points the matching way.
    /// </summary>
    private const string BUBBLE_OVAL_BONE = "oval";

    /// <summary>
    /// Spine track indices on the moon skeleton for touch reactions. Each body part has its own
    /// track, so its one-shot reaction plays over the looping tracks 0 to 3 set in Start without
    /// replacing them, and reactions on different parts can overlap.
    /// </summary>
    private const int MOON_LEFT_HAND = 10;
    private const int MOON_LEFT_WIRST = 11;
    private const int MOON_RIGHT_HAND = 12;
    private const int MOON_RIGHT_WIRST = 13;
    private const int MOON_FACE = 14;
    private const int MOON_LEFT_SHIP = 15;
    private const int MOON_RIGHT_SHIP = 16;

    /// <summary>
    /// This hint bubble replaces the eye bubble at either edge when canShowActionFishBubble is
    /// true. Taps on it are matched by comparing the hit object with gameobjCach, not by name.
    /// </summary>
    public SpeechBubbleController actionFish;
    // Moon and Sun

    public GameObject moonGameObject;
    /// <summary>
    /// The four skeleton fields below are fetched with GetComponent in Start from the matching
    /// GameObjects, so they are null until Start has run.
    /// </summary>
    private SkeletonAnimation _moonSkeleton;
    public GameObject moonShipGameObject;
    private SkeletonAnimation _moonShipSkeleton;
    public GameObject sunGameObject;
    private SkeletonAnimation _sunSkeleton;
    public GameObject sunShipGameObject;
    private SkeletonAnimation _sunShipSkeleton;
    /// <summary>
    /// These flags record which treasure delivery has begun in scene 7. They select the in_fish or
    /// in_fish2 variants, the tree and station patterns and the camera animations for the edge
    /// moves, and they decide whether the camera-back step ends scene 7 through Goto7_5Scene.
    /// </summary>
    private bool _sunInStation = false;
    private bool _moonInStation = false;

    /// <summary>
    /// Switched off when the sun starts its flight to the station.
    /// </summary>
    public GameObject sunInteractives;

    /// <summary>
    /// Starts false. Only the vetka_levo-2 arrival sets it to true; the other arrivals at position
    /// 2 reset it to false.
    /// </summary>
    private bool jalbenorLookingRight;

    // Tree
    public SkeletonAnimation treeSkeleton;
    /// <summary>
    /// Hidden as soon as the sun enters the station, in SunInShip.
    /// </summary>
    public GameObject treeBackgroundGameObject;

    // Station
    public GameObject windowsBlack;
    public GameObject windowsSun;
    public GameObject windowMoon;
    public SkeletonAnimation stationSkeleton;

    //Scene 7
    [Header("Scene 7")]
    [SerializeField]
    private SpeechBubbleController leftArrowScene7Bubble;
    [SerializeField]
    private SpeechBubbleController rightArrowScene7Bubble;
    public SpeechBubbleController leftArrowWithTailBubble;
    /// <summary>
    /// These tailed arrows are shown in the completed-treasure idle states. DoTouch accepts them by
    /// gameobjCach in addition to the plain arrow names.
    /// </summary>
    public SpeechBubbleController leftArrowWithTail7Scene;
    public SpeechBubbleController rightArrowWithTail7Scene;

    /// <summary>
    /// Applied with a bottom anchor by Scene8Start as the camera's starting point for scene 8.
    /// </summary>
    private Vector3 cameraPositionAt8SceneStart = new Vector3(-775, 245, 0);
    /// <summary>
    /// This field and _scene8RightCameraPos hold raw values. Scene8Start overwrites both with their
    /// bottom-anchored equivalents, and PermanentUpdate then uses them as MoveTowards targets for
    /// the two scene 8 camera phases.
    /// </summary>
    private Vector3 _moveFromLeftTo2CameraPos = new Vector3(0, 0, 0);
    private Vector3 _scene8RightCameraPos = new Vector3(851, 226.511f, 0);
    /// <summary>
    /// Only PermanentUpdate reads this flag, and only while the state is one of the two scene 8
    /// camera states. The scene 8 animation events raise and clear it.
    /// </summary>
    private bool _isNeedMoveCameraToJalbenor = false;
    /// <summary>
    /// Position of the ship bubble at scene 7 position 2.
    /// </summary>
    private Vector3 _shipBubble2Pos = new Vector3(-173, -92.5f, 0);

    /// <summary>
    /// Returns the names in declaration order, so adding or reordering members changes this list.
    /// </summary>
    public string[] getEnumValues {
        get { return Enum.GetNames(typeof(SCENE_STATES)); }
    }

    /// <summary>
    /// Evaluated afresh on every read. Example: Jalbenor came from the station and has already seen
    /// the sun. He taps the eye at the right edge, which sets wasNearMoon, and
    /// StartIdlePositionRight then shows the action fish instead of the eye.
    /// </summary>
    public bool canShowActionFishBubble {
    	get {
    		return wasNearMoon && wasNearSun && gameController.isFromStation();
    	}
    }

    /// <summary>
    /// The member names double as data: ToString of a member is passed as a camera animation name
    /// or bubble key in several places. Keep the names in step with those assets.
    /// </summary>
    private enum SCENE_STATES {
        SCENE_JALBENOR_MOVE_OUT_FROM_STATION,

        SCENE_JALBENOR_MOVE_OUT_FROM_HOLLOW,

        SCENE_JALBENOR_IDLE_POSITION_1,
        SCENE_JALBENOR_LOOK_AROUND_POSITION_1,

        SCENE_JALBENOR_MOVE_1_RIGHT,                        // move from position 1 to position right
        SCENE_JALBENOR_MOVE_1_2,                            // move from position 1 to position 2

        SCENE_JALBENOR_IDLE_POSITION_RIGHT,                 // right position
        SCENE_JALBENOR_LOOK_AROUND_POSITION_RIGHT,          // right position, look around action

        SCENE_JALBENOR_MOVE_RIGHT_1,                        // move from position right to position 1
        SCENE_JALBENOR_IDLE_POSITION_2,                     // idle position 2
        SCENE_JALBENOR_MOVE_2_1,                            // move from position 2 to position 1
        SCENE_JALBENOR_MOVE_2_LEFT,                         // move from position 2 to position left
        SCENE_JALBENOR_IDLE_POSITION_LEFT,                  // idle position left
        SCENE_JALBENOR_LOOK_AROUND_POSITION_LEFT,           // left position, look around
        SCENE_JALBENOR_MOVE_LEFT_2,                         // move from position left to position 2

        SCENE_EXIT_SCENE,                                // exit one scene. all done

        // ---------------------- Scene 7 State ------------
        START_7_SCENE,
        SCENE_7_IDLE_2,
		SCENE_7_IDLE_2_SHOW_HOME_BUBBLE,
        SCENE_7_MOVE_2_LEFT,
        SCENE_7_IDLE_LEFT,
        SCENE_7_MOVE_LEFT_TO_RIGHT,
        SCENE_7_MOVE_RIGHT_TO_LEFT,
        SCENE_7_MOVE_2_RIGHT,
        SCENE_7_IDLE_RIGHT,

        //---------------SUN---------------
        SCENE_7_SUN_TREASURE,
        SCENE_7_SUN_TREASURE_MAIN_PHASE,
        SCENE_7_SUN_TREASURE_MAIN_PHASE_SUN_MOVE_TO_STATION,
        SCENE_7_SUN_TREASURE_MAIN_PHASE_MOVE_CAMERA_BACK,
        SCENE_7_SUN_TREASURE_COMPLETE_IDLE_LEFT,
        SCENE_7_SUN_TREASURE_COMPLETE_SHOW_HOME_STORY,
        SCENE_7_SUN_TREASURE_COMPLETE_MOVE_RIGHT,

        //------------Moon--------------
        SCENE_7_MOON_TREASURE,
        SCENE_7_MOON_TREASURE_MAIN_PHASE,
        SCENE_7_MOON_TREASURE_MAIN_PHASE_MOON_MOVE_TO_STATION,
        SCENE_7_MOON_TREASURE_MAIN_PHASE_MOVE_CAMERA_BACK,
        SCENE_7_MOON_TREASURE_COMPLETE_IDLE_RIGHT,
        SCENE_7_MOON_TREASURE_COMPLETE_SHOW_HOME_STORY,
        SCENE_7_MOON_TREASURE_COMPLETE_MOVE_LEFT,
        //------------------------------------------------------
        // ---------------------- Scene 8 State ------------
        SCENE_8_START,
        SCENE_8_MOVE_CAMERA_PART1,
        SCENE_8_MOVE_CAMERA_PART2,
        SCENE_8_JALBENOR_FLY_AWAY,
        SCENE_8_JALBENOR_FLY_AWAY_FIRST_PHASE_COMPLETE,
        //------------------------------------------------------
    }

    /// <summary>
    /// Repeating the current state is ignored, so its entry action does not run again. Code that
    /// must reshow a state's bubbles calls the entry method directly instead.
    /// </summary>
    private void ChangeSceneState(SCENE_STATES newState) {
        if (_sceneState == newState) {
            return;
        }

        _sceneState = newState;
        Debug.Log("Change scene state -> " + _sceneState);
        _sceneWasChanged = true;
    }

    /// <summary>
    /// Runs only the entry action of a newly set state, once. States with no case here, such as the
    /// move states, SCENE_EXIT_SCENE, the scene 8 camera parts and
    /// SCENE_8_JALBENOR_FLY_AWAY_FIRST_PHASE_COMPLETE, only clear the flag. Their progress comes
    /// from callbacks or from PermanentUpdate.
    /// </summary>
    private void ProcessGameLogic() {
        if (!_sceneWasChanged) {
            return;
        }

        switch(_sceneState) {
            case SCENE_STATES.SCENE_JALBENOR_MOVE_OUT_FROM_HOLLOW: {
                JalbenorMoveOutFromHollow();
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_1: {
                StartIdlePosition1();
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_LOOK_AROUND_POSITION_1: {
                StartLookAroundPosition1();
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_RIGHT: {
                StartIdlePositionRight();
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_LOOK_AROUND_POSITION_RIGHT: {
                StartLookAroundPositionRight();
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_2: {
                StartIdlePosition2();
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_LEFT: {
                StartIdleInLeftPosition();
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_LOOK_AROUND_POSITION_LEFT: {
                StartLookAroundPositionLeft();
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_MOVE_OUT_FROM_STATION: {
                StartMoveOutFromStation();
                break;
            }

            // The scene 7 entries mostly hide bubbles and hand the next step to a callback, and
            // that callback later sets the following state.
            case SCENE_STATES.START_7_SCENE:
                Start7Scene();
                break;

            case SCENE_STATES.SCENE_7_IDLE_2:
                Scene7Idle2();
                break;

            case SCENE_STATES.SCENE_7_IDLE_2_SHOW_HOME_BUBBLE:
                Scene7Idle2ShowHomeBubble();
                break;

            case SCENE_STATES.SCENE_7_MOVE_2_LEFT:
                Scene7Move2Left();
                break;
            case SCENE_STATES.SCENE_7_MOVE_2_RIGHT:
                Scene7Move2toRight();
                break;
            case SCENE_STATES.SCENE_7_IDLE_LEFT:
                Scene7IdleLeft();
                break;
            case SCENE_STATES.SCENE_7_IDLE_RIGHT:
                Scene7IdleRight();
                break;
            
            case SCENE_STATES.SCENE_7_MOVE_LEFT_TO_RIGHT:
                Scene7MoveLeftToRight();
                break;
            case SCENE_STATES.SCENE_7_MOVE_RIGHT_TO_LEFT:
                Scene7MoveRightToLeft();
                break;

            case SCENE_STATES.SCENE_7_SUN_TREASURE:
                Scene7SunTreasureStart();
                break;
            case SCENE_STATES.SCENE_7_SUN_TREASURE_MAIN_PHASE:
                Scene7SunMainPhaseStart();
                break;
            case SCENE_STATES.SCENE_7_SUN_TREASURE_MAIN_PHASE_SUN_MOVE_TO_STATION:
                Scene7SunMainPhaseSunMoveToStation();
                break;
            case SCENE_STATES.SCENE_7_SUN_TREASURE_MAIN_PHASE_MOVE_CAMERA_BACK:
                Scene7SunMainPhaseMoveCameraBack();
                break;
            case SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_IDLE_LEFT:
                Scene7SunTreasureCompleteIdleLeft();
                break;
            case SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_SHOW_HOME_STORY:
                Scene7SunTreasureCompleteShowHomeStory();
                break;
            case SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_MOVE_RIGHT:
                Scene7SunCompleteMoveRight();
                break;

            case SCENE_STATES.SCENE_7_MOON_TREASURE:
                Scene7MoonTreasureStart();
                break;
            case SCENE_STATES.SCENE_7_MOON_TREASURE_MAIN_PHASE:
                Scene7MoonTreasureMainPhase();
                break;
            case SCENE_STATES.SCENE_7_MOON_TREASURE_MAIN_PHASE_MOON_MOVE_TO_STATION:
                Scene7MoonTreasureMainPhaseMoveToStation();
                break;
            case SCENE_STATES.SCENE_7_MOON_TREASURE_MAIN_PHASE_MOVE_CAMERA_BACK:
                Scene7MoonMainPhaseCameraBack();
                break;

            case SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_IDLE_RIGHT:
                Scene7MoonCompleteIdleRight();
                break;
            case SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_SHOW_HOME_STORY:
                Scene7MoonTreasureCompleteShowHomeStory();
                break;
            case SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_MOVE_LEFT:
                Scene7MoonTreasureCompleteMoveLeftStart();
                break;
            //-----------------------------------------------------------

            //------------------------------------------------------
            // ---------------------- Scene 8 State ------------
            case SCENE_STATES.SCENE_8_START:
                // The two scene 8 camera states have no entry action here. Their per-frame work
                // happens in PermanentUpdate.
                Scene8Start();
                break;
            case SCENE_STATES.SCENE_8_JALBENOR_FLY_AWAY:
                Scene8FlyAway();
                break;

                //------------------------------------------------------
        }

        // The flag is cleared after the entry action has run. If an entry action called
        // ChangeSceneState synchronously, this line would clear that request and the new state's
        // entry would be skipped. New states therefore have to be reached from a later callback or
        // touch.
        _sceneWasChanged = false;
    }

    /// <summary>
    /// Prepares the audio helper and Jalbenor's skeleton before ActivateObject or Start use them,
    /// and hooks the skeleton's animation events to sound playback.
    /// </summary>
    void Awake() {
        moonAndSunAudio.Init();
        _jalbenorSkeleton.Initialize(false);
        SpineAnimationUtils.PlaySoundEvents(_jalbenorSkeleton.state);
    }

    /// <summary>
    /// Picks the opening branch. Scene 7 applies only when scene 8 is not also reported, and scene
    /// 8 takes priority over the station check. The hollow exit is assigned directly, which works
    /// because _sceneWasChanged starts out true.
    /// </summary>
    public override void ActivateObject() {
        base.ActivateObject();
        if (gameController.IsThis7Scene() && !gameController.IsThis8Scene()) {
            ChangeSceneState(SCENE_STATES.START_7_SCENE);
        } else if (gameController.IsThis8Scene()) {
            ChangeSceneState(SCENE_STATES.SCENE_8_START);
        } else if (gameController.isFromStation()) {
            ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_MOVE_OUT_FROM_STATION);
        } else {
            _sceneState = SCENE_STATES.SCENE_JALBENOR_MOVE_OUT_FROM_HOLLOW;
        }
    }

    /// <summary>
    /// Start runs before this object's first LateUpdate, so any entry action run by
    /// ProcessGameLogic sets Jalbenor's track 0 after this method. The handlers subscribed here are
    /// added once and dispatch on _sceneState at call time.
    /// </summary>
    void Start() {
        if (_sceneState != SCENE_STATES.SCENE_JALBENOR_MOVE_OUT_FROM_STATION) {
            // Every start state except the station exit gets the hollow exit animation first. The
            // scene 7 and scene 8 entry actions replace it on track 0, and the hollow entry sets
            // the same animation again.
            _jalbenorSkeleton.state.SetAnimation(0, "scene4_get_out3", false);
        }

        _jalbenorSkeleton.state.Complete += JalbenorAnimations;
        _jalbenorSkeleton.state.Event += JalbenorEvents;

        fishStationBubbleSkeleton.Initialize(false);
        SpineAnimationUtils.PlaySoundEvents(fishStationBubbleSkeleton.state);

        // The moon, sun and ship skeletons are looked up here rather than in Awake, so they are
        // only available from Start onward.
        _moonSkeleton = moonGameObject.GetComponent<SkeletonAnimation>();
        _moonShipSkeleton = moonShipGameObject.GetComponent<SkeletonAnimation>();
        sunAndMoonBubbleSkeleton.InitializeSkeleton();
        SpineAnimationUtils.PlaySoundEvents(sunAndMoonBubbleSkeleton.animationState);
        _sunSkeleton = sunGameObject.GetComponent<SkeletonAnimation>();
        _sunShipSkeleton = sunShipGameObject.GetComponent<SkeletonAnimation>();

        _homeBubbleSkeleton.Initialize(false);
        SpineAnimationUtils.PlaySoundEvents(_homeBubbleSkeleton.state);
        _fishTreasureSkeleton.Initialize(false);
        SpineAnimationUtils.PlaySoundEvents(_fishTreasureSkeleton.state);

        SpineAnimationUtils.PlaySoundEvents(_sunSkeleton.state);
        SpineAnimationUtils.PlaySoundEvents(_moonSkeleton.state);
        SpineAnimationUtils.PlaySoundEvents(_sunShipSkeleton.state);
        SpineAnimationUtils.PlaySoundEvents(_moonShipSkeleton.state);

        // The moon loops run on tracks 0 to 3: idle, idle_vrashenie, polet_pravo and smotrit. The
        // moon treasure phase later clears tracks 0 and 3 and swaps track 2, so these numbers must
        // stay in step with that code.
        _moonSkeleton.state.SetAnimation(0, "idle", true);
        _moonSkeleton.state.SetAnimation(1, "idle_vrashenie", true);
        _moonSkeleton.state.SetAnimation(2, "polet_pravo", true);
        _moonSkeleton.state.SetAnimation(3, "smotrit", true);

        // The sun uses a different track order: smotrit is on track 2 and polet on track 3. That
        // is why the sun's listening event clears track 2 and the in-station step clears track 3.
        _sunSkeleton.state.SetAnimation(0, "idle", true);
        _sunSkeleton.state.SetAnimation(1, "idle_vrashenie", true);
        _sunSkeleton.state.SetAnimation(2, "smotrit", true);
        _sunSkeleton.state.SetAnimation(3, "polet", true);

        _moonShipSkeleton.state.SetAnimation(0, "idle", true);
        _moonShipSkeleton.state.SetAnimation(1, "polet_pravo", true);

        _sunShipSkeleton.state.SetAnimation(0, "idle", true);
        _sunShipSkeleton.state.SetAnimation(1, "polet", true);
        treeSkeleton.state.SetAnimation(0, "uzor_derevo_brown", true);
    }

    /// <summary>
    /// Handles one tap per frame. A mouse press is resolved at once and returns. Otherwise only the
    /// first touch is used, and only when its phase is Ended, so a finger registers on release.
    /// </summary>
    public void ProcessTouch() {
        bool hasTouch = false;

        if (Input.GetMouseButtonDown(0)) {
            Vector2 screenToWorldPoint = JalbenorUtils.mainCamera.ScreenToWorldPoint(Input.mousePosition);
            // A zero direction and zero distance turn the 2D raycast into a point test: it hits
            // whatever collider lies under the world point.
            var rayCastPoint = Physics2D.Raycast(screenToWorldPoint, Vector2.zero, 0f);
            if (rayCastPoint) {
                DoTouch(rayCastPoint.transform.gameObject);
                return;
            }
        }

        GameObject touchObject = null;

        if (Input.touchCount > 0) {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Ended) {
                Vector2 worldPoint = new Vector2(JalbenorUtils.mainCamera.ScreenToWorldPoint(touch.position).x, JalbenorUtils.mainCamera.ScreenToWorldPoint(touch.position).y);
                var rayCastPoint = Physics2D.Raycast(worldPoint, Vector2.zero, 0f);

                if (rayCastPoint) {
                    touchObject = rayCastPoint.transform.gameObject;
                    hasTouch = true;
                }
            }
        }

        if (hasTouch) {
            DoTouch(touchObject);
            hasTouch = false;
            return;
        }
    }

    /// <summary>
    /// Matches the hit object by name and plays the moon's touch reactions. It is called before the
    /// state switch in DoTouch, so the moon responds in every state.
    /// </summary>
    private void DoInteractive(GameObject obj) {
        if (obj.name.Equals("MoonHandLeft")) {
            _moonSkeleton.state.SetAnimation(MOON_LEFT_HAND, "kasanie_ruka_lev", false);
        }
        if (obj.name.Equals("MoonWristLeft")) {
            _moonSkeleton.state.SetAnimation(MOON_LEFT_WIRST, "kasanie_kist_lev", false);
        }
        if (obj.name.Equals("MoonHandRight")) {
            _moonSkeleton.state.SetAnimation(MOON_RIGHT_HAND, "kasanie_ruka_pr", false);
        }
        if (obj.name.Equals("MoonWristRight")) {
            _moonSkeleton.state.SetAnimation(MOON_RIGHT_WIRST, "kasanie_kist_pr", false);
        }
        if (obj.name.Equals("MoonFace")) {
            _moonSkeleton.state.SetAnimation(MOON_FACE, "kasanie_lizo", false);
        }
    }

    /// <summary>
    /// Transitions depend on both the current state and the tapped object. Most branches only call
    /// ChangeSceneState, so the new state's entry action runs later in the same LateUpdate, when
    /// ProcessGameLogic follows ProcessTouch.
    /// </summary>
    private void DoTouch(GameObject obj) {
        DoInteractive(obj);
        switch (_sceneState) {
            // Each check here breaks on its first match, so one tap triggers at most one action at
            // position 1.
            case SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_1: {
                if (obj.name.Equals("RightArrow")) {
                    JalbenorMoveToRightPosition();
                    break;
                }

                if (obj.name.Equals("LeftArrowTail")) {
                    JalbenorMoveTo2Position();
                    break;
                }

                if (obj.name.Equals("EyeBubble")) {
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_LOOK_AROUND_POSITION_1);
                    break;
                }

                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_RIGHT: {
                if (obj.name.Equals("EyeBubble")) {
                    // The eye tap moves to the look-around state, whose entry plays the moon
                    // bubble. The game controller is told about the sighting at the same moment.
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_LOOK_AROUND_POSITION_RIGHT);
                    gameController.SeeTheMoon();
                }

                if (obj.name.Equals("LeftArrow")) {
                    JalbenorMoveRightTo1Position();
                }

                // This branch runs while the state stays SCENE_JALBENOR_IDLE_POSITION_RIGHT.
                // ActionBubbleNearMoonClicked later reshows the edge bubbles by calling
                // StartIdlePositionRight directly.
                if (obj == actionFish.gameobjCach) {
                    ActionBubbleNearMoonClicked();
                }
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_2: {
                if (obj.name.Equals("RightArrow")) {
                    JalbenorMoveFrom2To1Position();
                }

                if (obj.name.Equals("LeftArrow")) {
                    JalbenorMoveFrom2ToLeftPosition();
                }

                // The up arrow leaves position 2 for scene 6 through the station entry animation.
                if (obj.name.Equals("UpArrow")) {
                    JalbenorMoveTo6Scene();
                }
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_LEFT: {
                if (obj.name.Equals("EyeBubble")) {
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_LOOK_AROUND_POSITION_LEFT);
                    gameController.SeeTheSun();
                }

                if (obj.name.Equals("RightArrow")) {
                    StartMoveFromLeftTo2();
                }

                // As at the right edge, the fish hint replays the detail animation without a state
                // change. StartLookAroundPositionLeft then reshows the left-edge bubbles itself.
                if (obj == actionFish.gameobjCach) {
                    StartLookAroundPositionLeft();
                }
                break;
            }

            // Scene 7 position 2 has three choices: the ship bubble tells the home story, and the
            // arrows move left or right.
            case SCENE_STATES.SCENE_7_IDLE_2: {
                if (obj.name.Equals("ShipBubble")) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_IDLE_2_SHOW_HOME_BUBBLE);
                    break;
                }
                if (obj.name.Equals("LeftArrow")) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_MOVE_2_LEFT);
                    break;
                }
                if (obj.name.Equals("RightArrow")) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_MOVE_2_RIGHT);
                    break;
                }
                break;
            }

            case SCENE_STATES.SCENE_7_IDLE_LEFT: {
                if (obj.name.Equals("RightArrow")) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_MOVE_LEFT_TO_RIGHT);
                    break;
                }
                if (obj.name.Equals("BubbleTreasure")) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_SUN_TREASURE);
                    break;
                }
                break;
            }

            case SCENE_STATES.SCENE_7_IDLE_RIGHT:
                if (obj.name.Equals("LeftArrow")) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_MOVE_RIGHT_TO_LEFT);
                }
                if (obj.name.Equals("BubbleTreasure")) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_MOON_TREASURE);
                }
                break;

            // After a treasure has been delivered, the edge offers only the move back. Either the
            // plain arrow name or the tailed arrow object triggers it.
            case SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_IDLE_LEFT: {
                if (obj.name.Equals("RightArrow") || obj == rightArrowWithTail7Scene.gameobjCach) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_MOVE_RIGHT);
                }
                break;
            }

            case SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_IDLE_RIGHT: {
                if (obj.name.Equals("LeftArrow") || obj == leftArrowWithTail7Scene.gameobjCach) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_MOVE_LEFT);
                }
            	break;
            }
        }
    }

    /// <summary>
    /// The order is tap handling, then entry actions for any state set this frame, then per-frame
    /// camera movement for the current state.
    /// </summary>
    void LateUpdate() {
        ProcessTouch();
        ProcessGameLogic();
        PermanentUpdate();
    }

    /// <summary>
    /// MoveTowards moves the camera's local position by at most speed × deltaTime per frame and
    /// stops exactly on the target. At 60 fps, part 2 moves about 180 × 0.0167 ≈ 3 units per frame,
    /// and part 1 about 2.7.
    /// </summary>
    private void PermanentUpdate() {
        switch (_sceneState) {
            case SCENE_STATES.SCENE_8_MOVE_CAMERA_PART2: {
                if (_isNeedMoveCameraToJalbenor) {
                    JalbenorUtils.mainCamera.transform.localPosition = Vector3.MoveTowards(JalbenorUtils.mainCamera.transform.localPosition, _scene8RightCameraPos, Time.deltaTime * 180f);
                }
                break;
            }
            case SCENE_STATES.SCENE_8_MOVE_CAMERA_PART1: {
                if (_isNeedMoveCameraToJalbenor) {
                    JalbenorUtils.mainCamera.transform.localPosition = Vector3.MoveTowards(JalbenorUtils.mainCamera.transform.localPosition, _moveFromLeftTo2CameraPos, Time.deltaTime * 160f);
                }
                break;
            }
        }
    }

    // --------------- JALBENOR Behaviour -------------
    private void JalbenorAnimations(Spine.AnimationState state, int trackIndex, int loop) {
        // Complete handler for Jalbenor's skeleton. Each branch checks the finished animation's
        // name, because Complete also fires for other animations played on the same state, such as
        // the chained scene 7 moves.
        switch (_sceneState) {
            case SCENE_STATES.SCENE_JALBENOR_MOVE_OUT_FROM_HOLLOW: {
                // The hollow exit has finished, so position 1 becomes idle and its bubbles appear.
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("scene4_get_out3")) {
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_1);
                }
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_LOOK_AROUND_POSITION_1: {
                // The look-around has ended but the state stays at
                // SCENE_JALBENOR_LOOK_AROUND_POSITION_1. FishStationBubbleComplete returns to
                // position 1 once the fish bubble has played.
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("oglyadelsya_verh")) {
                    ShowFishStationBubble();
                }
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_MOVE_1_RIGHT: {
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("vetka_1-pravo")) {
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_RIGHT);
                }
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_MOVE_RIGHT_1: {
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("vetka_pravo-1")) {
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_1);
                }
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_MOVE_1_2: {
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("vetka_1-2")) {
                    // Records the facing after the branch move. JalbenorMoveTo6Scene uses it to pick
                    // "scene5_in_fish" when true and "scene5_in_fish2" when false.
                    jalbenorLookingRight = false;
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_2);
                }
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_MOVE_2_1: {
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("vetka_2-1")) {
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_1);
                }
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_MOVE_2_LEFT: {
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("vetka_2-levo")) {
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_LEFT);
                }
                break;
            }

            case SCENE_STATES.SCENE_JALBENOR_MOVE_LEFT_2: {
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("vetka_levo-2")) {
                    jalbenorLookingRight = true;
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_2);
                }
                break;
            }

            // "scene6_get_out_fish" ends both the station exit and the scene 7 start. The current
            // state decides whether position 2 leads to scene 5 or scene 7 idling.
            case SCENE_STATES.SCENE_JALBENOR_MOVE_OUT_FROM_STATION: {
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_get_out_fish")) {
                    jalbenorLookingRight = false;
                    ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_2);
                }
                break;
            }

            case SCENE_STATES.START_7_SCENE: {
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("scene6_get_out_fish")) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_IDLE_2);
                }
                break;
            }
            // Only this scene 7 move completes through this handler. The other scene 7 moves chain
            // their animations with completion callbacks.
            case SCENE_STATES.SCENE_7_MOVE_2_LEFT: {
                if (state.GetCurrent(trackIndex).Animation.Name.Equals("vetka_2-levo")) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_IDLE_LEFT);
                }
                break;
            }
        }
    }

    /// <summary>
    /// During the hollow exit, the "perexod" event raises Jalbenor's sorting order to 4, so he
    /// draws in front once he is out of the hollow.
    /// </summary>
    private void JalbenorEvents(Spine.AnimationState state, int trackIndex, Spine.Event e) {
        switch (_sceneState) {
            case SCENE_STATES.SCENE_JALBENOR_MOVE_OUT_FROM_HOLLOW:
                if (e.Data.Name.Equals("perexod")) {
                    _jalbenorSkeleton.getMeshRenderer.sortingOrder = 4;
                }
                break;
        }
    }

    // ----------------------- SCENE 5 logic ----------------------
    private void JalbenorMoveOutFromHollow() {
        // Activates Jalbenor and registers his skeleton with the interactive controller.
        // Interactivity stays off until StartIdlePosition1 turns it on after the exit.
        _jalbenorSkeleton.gameObj_Cached.SetActive(true);
        _jalbenorSkeleton.state.SetAnimation(0, "scene4_get_out3", false);

        JalbenorInteractiveController.instance.SetCurrentJalbenorSkeleton(_jalbenorSkeleton, new SkeletonAnimation[] { _jalbenorSkeleton });
        JalbenorInteractiveController.instance.interactiveEnabled = false;
    }

    /// <summary>
    /// Places the two position 1 arrows and shows them, and re-enables taps on Jalbenor.
    /// </summary>
    private void StartIdlePosition1() {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        leftArrowWithTailBubble.SetLocalXYPosition(_leftArrowIdle1Position);
        arrowRightBubble.SetLocalXYPosition(_rightArrowIdle1Position);

        leftArrowWithTailBubble.PlayShowThenIdleAnimations();
        arrowRightBubble.PlayShowThenIdleAnimations();
    }

    /// <summary>
    /// Hides the position 1 arrows and then starts the branch move to the right edge. The state
    /// changes only inside the callback, so the move state begins once the bubbles are hidden.
    /// </summary>
    private void JalbenorMoveToRightPosition() {
        HideBubblesAtPosition1AndExecuteAction(() => {
            _jalbenorSkeleton.state.SetAnimation(0, "vetka_1-pravo", false);

            // The camera animation uses the same name as Jalbenor's move, so the two stay in step.
            // Its return value goes to the audio helper, which tracks the approach to the moon.
            moonAndSunAudio.MovingToMoon(CameraAnimation.instance.PlayAnimation("vetka_1-pravo"));

            ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_MOVE_1_RIGHT);
        });
    }

    private void JalbenorMoveTo2Position() {
        HideBubblesAtPosition1AndExecuteAction(() => {
            _jalbenorSkeleton.state.SetAnimation(0, "vetka_1-2", false);
            ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_MOVE_1_2);
        });
    }

    /// <summary>
    /// Only the tailed left arrow's hide callback gates the action, while the right arrow hides in
    /// parallel. The action is then handed to the interactive controller's
    /// ExecuteActionAfterInteractiveAnimation instead of being run directly.
    /// </summary>
    private void HideBubblesAtPosition1AndExecuteAction(Action action) {
        arrowRightBubble.PlayHideAnimation();
        leftArrowWithTailBubble.PlayHideAnimation(() => {
            JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(action);
        });
    }

    /// <summary>
    /// Hides all three position 1 bubbles. When the eye bubble's fade-out completes, the
    /// look-around animation is queued through the interactive controller.
    /// </summary>
    private void StartLookAroundPosition1() {
        arrowRightBubble.PlayHideAnimation();
        leftArrowWithTailBubble.PlayHideAnimation();
        eyeBubble.PlayHideAnimation();

        JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(eyeBubble.animationState, eyeBubble.fadeOutAnimation, () => {
            JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() => {
                _jalbenorSkeleton.state.SetAnimation(0, "oglyadelsya_verh", false);
            });
        });
    }

    /// <summary>
    /// Handler subscriptions on this skeleton stack up. FishStationBubbleComplete removes itself
    /// first, so each show produces exactly one return to position 1.
    /// </summary>
    private void ShowFishStationBubble() {
        fishStationBubbleSkeleton.gameObj_Cached.SetActive(true);
        fishStationBubbleSkeleton.transform.localPosition = _fishStatePosition1;
        fishStationBubbleSkeleton.state.SetAnimation(0, "fish_station2", false);
        fishStationBubbleSkeleton.state.Complete += FishStationBubbleComplete;
    }

    private void FishStationBubbleComplete(AnimationState state, int trackIndex, int loop) {
        fishStationBubbleSkeleton.state.Complete -= FishStationBubbleComplete;
        fishStationBubbleSkeleton.gameObj_Cached.SetActive(false);
        ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_1);
    }

    /// <summary>
    /// Puts the left arrow and either the fish hint or the eye at the right edge. It serves both as
    /// the state entry and as the direct redisplay after the fish detail animation.
    /// </summary>
    private void StartIdlePositionRight() {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        arrowLeftBubble.SetLocalXYPosition(_leftArrowIdleRightPosition);

        // Either the fish hint or the eye bubble is shown at this position, never both. The same
        // choice in JalbenorMoveRightTo1Position decides which fade-out gates the move.
        if (canShowActionFishBubble) {
            actionFish.transform.localPosition = _hintTreasureRightPos;
            actionFish.InitializeSkeleton();
            JalbenorUtils.FlipBoneX(actionFish.skeleton, BUBBLE_OVAL_BONE, false);
            actionFish.PlayShowThenIdleAnimations();
        } else {
            eyeBubble.SetLocalXYPosition(_eyeIdleRightPosition);
            eyeBubble.SetLocalEularAngles(_eyeIdleRightRotate);
            eyeBubble.PlayShowThenIdleAnimations();
        }
        arrowLeftBubble.PlayShowThenIdleAnimations();
    }

    /// <summary>
    /// Waits for the fade-out of whichever edge bubble StartIdlePositionRight showed, then moves
    /// back. Both branches must match that method's choice, or the callback would wait on a bubble
    /// that is not playing.
    /// </summary>
    private void JalbenorMoveRightTo1Position() {
        if (canShowActionFishBubble) {
            actionFish.PlayHideAnimation();
            JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(actionFish.animationState, actionFish.fadeOutAnimation, FadeOutForMoveFromRightTo1Complete);
        } else {
            eyeBubble.PlayHideAnimation();
            JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(eyeBubble.animationState, eyeBubble.fadeOutAnimation, FadeOutForMoveFromRightTo1Complete);
        }

        arrowLeftBubble.PlayHideAnimation();
    }

    private void FadeOutForMoveFromRightTo1Complete() {
        JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() => {
            _jalbenorSkeleton.state.SetAnimation(0, "vetka_pravo-1", false);
            
            // The camera reuses the outward animation name "vetka_1-pravo" with the second
            // argument set to true, while Jalbenor plays vetka_pravo-1.
            moonAndSunAudio.MoveFromTreeEdgeToCenter(CameraAnimation.instance.PlayAnimation("vetka_1-pravo", true));
            ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_MOVE_RIGHT_1);
        });
    }

    private void StartLookAroundPositionRight() {
        ActionBubbleNearMoonClicked();
    }

    /// <summary>
    /// Called from the right-edge fish tap and from the look-around entry action. The fish branch
    /// stays in the current state and plays the moon-side detail. The eye branch records the moon
    /// sighting, then hides the eye and plays the moon bubble.
    /// </summary>
    private void ActionBubbleNearMoonClicked() {
        arrowLeftBubble.PlayHideAnimation();
        if (canShowActionFishBubble) {
            actionFish.PlayHideAnimation();
            // The treasure skeleton is mirrored to the right side by negating x of the left-side
            // point.
            _fishTreasureSkeleton.transform.localPosition = new Vector3(-_tresuareInShipBubble_left.x, _tresuareInShipBubble_left.y, _tresuareInShipBubble_left.z);
            _fishTreasureSkeleton.gameObj_Cached.SetActive(true);
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_fishTreasureSkeleton.state, "fish_detali", () => {
                // The state is still SCENE_JALBENOR_IDLE_POSITION_RIGHT here, so ChangeSceneState to
                // it would be a no-op. The entry action is therefore called directly to show the
                // bubbles again.
                StartIdlePositionRight();
            });
        } else {
            // wasNearMoon is set before the hide, so the redisplay that follows the moon bubble
            // can already offer the fish hint.
            wasNearMoon = true;
            eyeBubble.PlayHideAnimation(StartMoonBubbleAnimation);
        }
    }

    /// <summary>
    /// Passes the current state name, for example "SCENE_JALBENOR_LOOK_AROUND_POSITION_RIGHT", as
    /// the second argument. It then waits for the bubble's completion.
    /// </summary>
    private void StartMoonBubbleAnimation() {
        sunAndMoonBubbleSkeleton.PlayAnimationAndDisable("moon", _sceneState.ToString(), false);
        sunAndMoonBubbleSkeleton.animationState.Complete += MoonBubbleAnimationComplete;
    }

    /// <summary>
    /// The first Complete after subscribing ends the moon bubble without a name check. The handler
    /// unsubscribes itself and returns to the right-edge idle state, which re-enters because the
    /// state was the look-around.
    /// </summary>
    private void MoonBubbleAnimationComplete(AnimationState state, int trackIndex, int loop) {
        sunAndMoonBubbleSkeleton.animationState.Complete -= MoonBubbleAnimationComplete;
        ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_RIGHT);
    }

    /// <summary>
    /// Shows the two arrows at their position 2 points and the up arrow, then re-enables Jalbenor's
    /// interactivity.
    /// </summary>
    private void StartIdlePosition2() {
        arrowLeftBubble.PlayShowAnimation(_idle2LeftArrowPos);
        arrowRightBubble.PlayShowAnimation(_idle2RightArrowPos);
        upArrowBubble.PlayShowThenIdleAnimations();

        JalbenorInteractiveController.instance.interactiveEnabled = true;
    }

    private void JalbenorMoveFrom2To1Position() {
        HideBubblesAtPosition2AndExecute(() => {
            _jalbenorSkeleton.state.SetAnimation(0, "vetka_2-1", false);
            ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_MOVE_2_1);
        });
    }

    private void JalbenorMoveFrom2ToLeftPosition() {
        HideBubblesAtPosition2AndExecute(() => {
            _jalbenorSkeleton.state.SetAnimation(0, "vetka_2-levo", false);

            moonAndSunAudio.MovingToSun(CameraAnimation.instance.PlayAnimation("vetka_2-levo"));
            ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_MOVE_2_LEFT);
        });
    }

    /// <summary>
    /// All three bubbles hide only if they are active. The right arrow's fade-out alone gates the
    /// action, so the right arrow must be showing at position 2 for the callback to run.
    /// </summary>
    private void HideBubblesAtPosition2AndExecute(Action actionAfterBubblesHidden) {
        arrowLeftBubble.PlayHideAnimationIfActive();
        arrowRightBubble.PlayHideAnimationIfActive();
        upArrowBubble.PlayHideAnimationIfActive();

        JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(arrowRightBubble.animationState, arrowRightBubble.fadeOutAnimation, () => {
            JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(actionAfterBubblesHidden);
        });
    }

    /// <summary>
    /// Switches the moon and sun audio off and plays the entry into the fish, choosing the variant
    /// from jalbenorLookingRight. When it completes, gameController.Scene5Complete is called.
    /// </summary>
    private void JalbenorMoveTo6Scene() {
        HideBubblesAtPosition2AndExecute(() => {
            moonAndSunAudio.ToogleMoonAndSunAudio(false);
            JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, jalbenorLookingRight ? "scene5_in_fish" : "scene5_in_fish2", gameController.Scene5Complete);
        });
    }

    /// <summary>
    /// Mirror of StartIdlePositionRight for the left edge. The right arrow goes to its left-edge
    /// point, and the fish hint is shown with the oval bone flipped, or else the eye is shown with
    /// zero rotation.
    /// </summary>
    private void StartIdleInLeftPosition() {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        arrowRightBubble.SetLocalXYPosition(_rightArrowInLeftPos);

        if (canShowActionFishBubble) {
            actionFish.transform.localPosition = _hintTreasureLeftPos;
            actionFish.InitializeSkeleton();
            JalbenorUtils.FlipBoneX(actionFish.skeleton, BUBBLE_OVAL_BONE, true);
            actionFish.PlayShowThenIdleAnimations();
        } else {
            eyeBubble.SetLocalXYPosition(_eyeBubbleInLeftPos);
            eyeBubble.SetLocalEularAngles(new Vector3(0, 0, 0));
            eyeBubble.PlayShowThenIdleAnimations();
        }

        arrowRightBubble.PlayShowThenIdleAnimations();
    }

    /// <summary>
    /// The fish branch plays "fish_detali_sun" at the left treasure point and redisplays the left
    /// bubbles directly when it ends. The eye branch marks the sun as seen and plays the sun bubble
    /// after the eye hides.
    /// </summary>
    private void StartLookAroundPositionLeft() {
        arrowRightBubble.PlayHideAnimation();
        if (canShowActionFishBubble) {
            actionFish.PlayHideAnimation();
            _fishTreasureSkeleton.transform.localPosition = _tresuareInShipBubble_left;
            _fishTreasureSkeleton.gameObj_Cached.gameObject.SetActive(true);
            _fishTreasureSkeleton.state.SetAnimation(0, "fish_detali_sun", false);
            JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(_fishTreasureSkeleton.state, "fish_detali_sun", () => {
                StartIdleInLeftPosition();
            });
        } else {
            eyeBubble.PlayHideAnimation(FadeOutLookAroundInPosLeftComplete);
            wasNearSun = true;
        }
    }

    /// <summary>
    /// Plays the sun bubble, keyed by the current state name, and waits for it to complete.
    /// </summary>
    private void FadeOutLookAroundInPosLeftComplete() {
        sunAndMoonBubbleSkeleton.PlayAnimationAndDisable("sun", _sceneState.ToString(), false);
        sunAndMoonBubbleSkeleton.animationState.Complete += SunBubbleInLeftPosComplete;
    }

    /// <summary>
    /// Ignores completions of other animations on the bubble's state and reacts only to "sun". It
    /// then unsubscribes and returns to the left idle state.
    /// </summary>
    private void SunBubbleInLeftPosComplete(AnimationState state, int trackIndex, int loop) {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("sun")) {
            return;
        }
        sunAndMoonBubbleSkeleton.animationState.Complete -= SunBubbleInLeftPosComplete;
        _isNeedMoveCameraToJalbenor = false;
        ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_IDLE_POSITION_LEFT);
    }

    /// <summary>
    /// Waits on the fade-out of whichever left-edge bubble is showing, then starts the move back to
    /// position 2.
    /// </summary>
    private void StartMoveFromLeftTo2() {
        if (canShowActionFishBubble) {
            actionFish.PlayHideAnimation();
            JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(actionFish.animationState, actionFish.fadeOutAnimation, MoveFromLeftTo2FadeOutComplete);
        } else {
            eyeBubble.PlayHideAnimation(MoveFromLeftTo2FadeOutComplete);
        }
        arrowRightBubble.PlayHideAnimation();
    }

    private void MoveFromLeftTo2FadeOutComplete() {
        JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() => {
            _jalbenorSkeleton.state.SetAnimation(0, "vetka_levo-2", false);

            // As on the right side, the camera plays the outward name "vetka_2-levo" with the
            // second argument set to true.
            moonAndSunAudio.MoveFromTreeEdgeToCenter(CameraAnimation.instance.PlayAnimation("vetka_2-levo", true));
            ChangeSceneState(SCENE_STATES.SCENE_JALBENOR_MOVE_LEFT_2);
        });        
    }

    /// <summary>
    /// Switches the moon and sun audio back on, which mirrors JalbenorMoveTo6Scene. It then plays
    /// the exit from the fish with interactivity off until position 2 is idle.
    /// </summary>
    private void StartMoveOutFromStation() {
        moonAndSunAudio.ToogleMoonAndSunAudio(true);
        _jalbenorSkeleton.state.SetAnimation(0, "scene6_get_out_fish", false);
        JalbenorInteractiveController.instance.SetCurrentJalbenorSkeleton(_jalbenorSkeleton, new SkeletonAnimation[] { _jalbenorSkeleton });
        JalbenorInteractiveController.instance.interactiveEnabled = false;        
    }

    /// <summary>
    /// Places the camera at the scene 8 start and converts both camera targets to bottom-anchored
    /// positions. It hides the moon, sun and both ships, then plays "scene8_ukral". Progress
    /// follows from that animation's events and its completion.
    /// </summary>
    private void Scene8Start() {
        CameraAnimation.instance.SetCameraAnchoredPosition(cameraPositionAt8SceneStart, true, CameraAnimation.EAncorType.BOTTOM);
        _moveFromLeftTo2CameraPos = CameraAnimation.instance.GetAnchoredCameraPosition(_moveFromLeftTo2CameraPos, CameraAnimation.EAncorType.BOTTOM);
        _scene8RightCameraPos = CameraAnimation.instance.GetAnchoredCameraPosition(_scene8RightCameraPos, CameraAnimation.EAncorType.BOTTOM);

        sunGameObject.SetActive(false);
        moonGameObject.SetActive(false);
        moonShipGameObject.SetActive(false);
        sunShipGameObject.SetActive(false);
        // Sorting order 10 draws Jalbenor above everything else in the flight.
        _jalbenorSkeleton.getMeshRenderer.sortingOrder = 10;
        _jalbenorSkeleton.state.Event += Scene8JalbenorEvents;

        _jalbenorSkeleton.state.SetAnimation(0, "scene8_ukral", false);
        _jalbenorSkeleton.state.Complete += Scene8JalbenorCanFlyAway;
    }

    /// <summary>
    /// "kamera" starts the first camera glide, "seredina" switches to the second, and "kamera2"
    /// stops the glide and removes this handler. Between events, PermanentUpdate does the movement.
    /// </summary>
    private void Scene8JalbenorEvents(AnimationState state, int trackIndex, Event e) {
        if (e.Data.Name.Equals("kamera")) {
            _isNeedMoveCameraToJalbenor = true;
            ChangeSceneState(SCENE_STATES.SCENE_8_MOVE_CAMERA_PART1);
        } else if (e.Data.Name.Equals("seredina")) {
            _isNeedMoveCameraToJalbenor = true;
            ChangeSceneState(SCENE_STATES.SCENE_8_MOVE_CAMERA_PART2);
        } else if (e.Data.Name.Equals("kamera2")) {
            _isNeedMoveCameraToJalbenor = false;
            _jalbenorSkeleton.state.Event -= Scene8JalbenorEvents;
        }
    }

    /// <summary>
    /// Filters by name because other animations also complete on Jalbenor's state. It unsubscribes
    /// before entering the fly-away state, whose entry calls StartScene8_5.
    /// </summary>
    private void Scene8JalbenorCanFlyAway(AnimationState state, int trackIndex, int loop) {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("scene8_ukral")) {
            return;
        }

        _jalbenorSkeleton.state.Complete -= Scene8JalbenorCanFlyAway;
        ChangeSceneState(SCENE_STATES.SCENE_8_JALBENOR_FLY_AWAY);
    }

    private void Scene8FlyAway() {
        gameController.StartScene8_5();
    }

    /// <summary>
    /// Uses the same exit animation as the scene 5 station start. JalbenorAnimations moves on to
    /// SCENE_7_IDLE_2 when it completes.
    /// </summary>
    private void Start7Scene() {
        _jalbenorSkeleton.state.SetAnimation(0, "scene6_get_out_fish", false);
        JalbenorInteractiveController.instance.SetCurrentJalbenorSkeleton(_jalbenorSkeleton, new SkeletonAnimation[] { _jalbenorSkeleton });
        JalbenorInteractiveController.instance.interactiveEnabled = false;
    }

    /// <summary>
    /// Sorting order 4 matches what the hollow exit sets in scene 5, since the scene 7 start skips
    /// that exit.
    /// </summary>
    private void Scene7Idle2() {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        _jalbenorSkeleton.getMeshRenderer.sortingOrder = 4;

        leftArrowScene7Bubble.PlayShowAnimation(_idle2LeftArrowPos);
        rightArrowScene7Bubble.PlayShowAnimation(_idle2RightArrowPos);
        shipBubble.PlayShowAnimation(_shipBubble2Pos);
    }

    /// <summary>
    /// The arrows hide without waiting. The ship bubble's fade-out starts the home story.
    /// </summary>
    private void Scene7Idle2ShowHomeBubble() {
        leftArrowScene7Bubble.PlayHideAnimation();
        rightArrowScene7Bubble.PlayHideAnimation();

        shipBubble.PlayHideAnimation(Scene7Idle2ShowHomeBubbleFadeOutComplete);
    }

    /// <summary>
    /// Shows the home bubble with "dom2" and the cloud bubble together. The completion handler
    /// below hides the cloud again.
    /// </summary>
    private void Scene7Idle2ShowHomeBubbleFadeOutComplete() {
        _homeBubbleSkeleton.gameObj_Cached.SetActive(true);
        _homeBubbleSkeleton.state.SetAnimation(0, "dom2", false);
        cloudBubble.PlayShowThenIdleAnimations();        
        _homeBubbleSkeleton.state.Complete += Scene7Idle2ShowHomeBubbleComplete;
    }

    /// <summary>
    /// Returns to SCENE_7_IDLE_2. That is a real change from the show-home state, so the position 2
    /// bubbles reappear.
    /// </summary>
    private void Scene7Idle2ShowHomeBubbleComplete(AnimationState state, int trackIndex, int loop) {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("dom2")) {
            return;
        }
        cloudBubble.PlayHideAnimation();
        _homeBubbleSkeleton.state.Complete -= Scene7Idle2ShowHomeBubbleComplete;
        ChangeSceneState(SCENE_STATES.SCENE_7_IDLE_2);
    }

    /// <summary>
    /// Scene 7 version of the position 2 hide. The ship bubble's hide callback gates the action,
    /// and the arrows hide in parallel.
    /// </summary>
    private void HideBubblesAtScene7Idle2PositionAndExecute(Action afterBubblesHidden) {
        leftArrowScene7Bubble.PlayHideAnimation();
        rightArrowScene7Bubble.PlayHideAnimation();

        shipBubble.PlayHideAnimation(() => {
            JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(afterBubblesHidden);
        });
    }

    /// <summary>
    /// Leaves the state at SCENE_7_MOVE_2_LEFT. The "vetka_2-levo" completion in JalbenorAnimations
    /// moves on to SCENE_7_IDLE_LEFT.
    /// </summary>
    private void Scene7Move2Left() {
        _isNeedMoveCameraToJalbenor = false;
        HideBubblesAtScene7Idle2PositionAndExecute(() => {
            _jalbenorSkeleton.state.SetAnimation(0, "vetka_2-levo", false);
            moonAndSunAudio.MovingToSun(CameraAnimation.instance.PlayAnimation("vetka_2-levo"));
        });
    }

    /// <summary>
    /// The treasure bubble gets the state name "SCENE_7_IDLE_LEFT" as its key. At the right edge it
    /// gets "SCENE_7_IDLE_RIGHT".
    /// </summary>
    private void Scene7IdleLeft() {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        _isNeedMoveCameraToJalbenor = false;

        rightArrowScene7Bubble.PlayShowAnimation(_rightArrowInLeftPos);
        treasureBubble.PlayShowAnimation(_sceneState.ToString());
    }

    /// <summary>
    /// Goes from position 2 to the right edge in two legs through position 1. The camera and moon
    /// audio start only with the second leg, and the final completion sets SCENE_7_IDLE_RIGHT.
    /// </summary>
    private void Scene7Move2toRight() {
        HideBubblesAtScene7Idle2PositionAndExecute(() => {
            JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "vetka_2-1", () => {
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "vetka_1-pravo", Scene7Move2ToRightMoveToRightComplete);
                moonAndSunAudio.MovingToMoon(CameraAnimation.instance.PlayAnimation("vetka_1-pravo"));
            });
        });
    }

    private void Scene7Move2ToRightMoveToRightComplete() {
        ChangeSceneState(SCENE_STATES.SCENE_7_IDLE_RIGHT);
    }

    private void Scene7IdleRight() {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        leftArrowScene7Bubble.PlayShowAnimation(_leftArrowIdleRightPosition);
        treasureBubble.PlayShowAnimation(_sceneState.ToString());
        leftArrowScene7Bubble.PlayShowAnimation((string)null);
    }

    /// <summary>
    /// The treasure bubble hides while the right arrow's hide callback starts the full
    /// left-to-right crossing. On arrival, the moon delivery flag chooses between the completed
    /// idle and the plain idle.
    /// </summary>
    private void Scene7MoveLeftToRight() {
        treasureBubble.PlayHideAnimation();

        rightArrowScene7Bubble.PlayHideAnimation(() => {
            MoveJalbenorFromLeftEdgeToTheRightEdge(() => {
                if (_moonInStation) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_IDLE_RIGHT);
                } else {
                    ChangeSceneState(SCENE_STATES.SCENE_7_IDLE_RIGHT);
                }
            });
        });
    }

    /// <summary>
    /// Mirror of the left-to-right crossing. On arrival, the sun delivery flag chooses between
    /// plain left idling and the completed sun idle.
    /// </summary>
    private void Scene7MoveRightToLeft() {
        treasureBubble.PlayHideAnimation();

        leftArrowScene7Bubble.PlayHideAnimation(() => {
            MoveJalbenorFromRightEdgeToTheLeftEdge(() => {
                if (!_sunInStation) {
                    ChangeSceneState(SCENE_STATES.SCENE_7_IDLE_LEFT);
                } else {
                    ChangeSceneState(SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_IDLE_LEFT);
                }
            });
        });
    }

    //--------------Sun----------------------
    private void Scene7SunTreasureStart() {
        // Hides the edge bubbles. The treasure bubble's hide callback starts the main sun phase.
        rightArrowScene7Bubble.PlayHideAnimation();
        treasureBubble.PlayHideAnimation(() => {
            ChangeSceneState(SCENE_STATES.SCENE_7_SUN_TREASURE_MAIN_PHASE);
        });
    }

    /// <summary>
    /// Marks the sun as delivered once the interactive controller runs the action, before the sun
    /// actually moves. It then plays the fish treasure on the left and Jalbenor's walk into the
    /// fish, and listens to that walk's events.
    /// </summary>
    private void Scene7SunMainPhaseStart() {
        JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() => {
            _sunInStation = true;
            _fishTreasureSkeleton.gameObj_Cached.SetActive(true);
            _fishTreasureSkeleton.state.SetAnimation(0, "fish_treasure_sun", false);
            _fishTreasureSkeleton.transform.localPosition = _tresuareInShipBubble_left;

            _jalbenorSkeleton.state.SetAnimation(0, "scene7_idi_v_ribu_levo", false);
            // This handler is added each time the main phase starts. It is never removed and is
            // gated by the state check instead.
            _jalbenorSkeleton.state.Event += Scene7SunTreasureMainPhaseJalbenorEvents;
        });
    }

    /// <summary>
    /// Reacts only during SCENE_7_SUN_TREASURE_MAIN_PHASE. "s_trofeem" shows the sun trophy bubble,
    /// "slushaet" makes the sun listen, and "k_ribe" lets the sun finish listening before it flies
    /// to the station.
    /// </summary>
    private void Scene7SunTreasureMainPhaseJalbenorEvents(AnimationState state, int trackIndex, Event e) {
        if (_sceneState != SCENE_STATES.SCENE_7_SUN_TREASURE_MAIN_PHASE) {
            return;
        }
        if (e.Data.Name.Equals("s_trofeem")) {
            sunAndMoonBubbleSkeleton.PlayAnimationAndDisable("s_trofeem_sun", _sceneState.ToString(), false);
        } else if (e.Data.Name.Equals("slushaet")) {
            // Clearing track 2 stops the looping "smotrit" set in Start, so "slushaet" on track 7
            // is not mixed with it.
            _sunSkeleton.state.ClearTrack(2);
            _sunSkeleton.state.SetAnimation(7, "slushaet", false);
        } else if (e.Data.Name.Equals("k_ribe")) {
            // "sluschaet2" plays on track 4, and its completion starts the sun's flight.
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_sunSkeleton.state, "sluschaet2", () => {
                ChangeSceneState(SCENE_STATES.SCENE_7_SUN_TREASURE_MAIN_PHASE_SUN_MOVE_TO_STATION);                
            }, 4);
        }
    }

    /// <summary>
    /// The sun and its ship play "k_ribe" on track 32, above every looping track. The camera
    /// follows the sun's animation of the same name.
    /// </summary>
    private void Scene7SunMainPhaseSunMoveToStation() {
        sunInteractives.SetActive(false);
        _sunSkeleton.state.SetAnimation(32, "k_ribe", false);
        _sunShipSkeleton.state.SetAnimation(32, "k_ribe", false);

        CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName(_sunSkeleton, "k_ribe", false);

        _isNeedMoveCameraToJalbenor = true;

        _sunSkeleton.state.Complete += Scene7SunMainPhaseSunMoveToStationComplete;
    }

    private void Scene7SunMainPhaseSunMoveToStationComplete(AnimationState state, int trackIndex, int loop) {
        // Both the name and track 32 are checked, because the sun's state also completes the
        // listening and looping animations.
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("k_ribe") || trackIndex != 32) {
            return;
        }
        _sunSkeleton.state.Complete -= Scene7SunMainPhaseSunMoveToStationComplete;
        // Stops the sun's "polet" loop, which Start put on track 3, and rests the ship with
        // "pokoi".
        _sunSkeleton.state.ClearTrack(3);
        _sunShipSkeleton.state.SetAnimation(3, "pokoi", true);
        // The entry variant depends on whether the moon went first. The window event and the
        // SunInShip timing differ with it: "okna2" with 0.15 when the moon is already in, "okna1"
        // with 0.33 otherwise.
        if (_moonInStation) {            
            _sunSkeleton.state.SetAnimation(0, "in_fish2", false);
            SpineAnimationUtils.RegisterAnimationEvent(_sunSkeleton.state, "okna2", () => {
                moonAndSunAudio.FadeOutAndStopSun();
                SunInShip(0.15f);
            }, 1);
        } else {
            _sunSkeleton.state.SetAnimation(0, "in_fish", false);
            SpineAnimationUtils.RegisterAnimationEvent(_sunSkeleton.state, "okna1", () => {
                moonAndSunAudio.FadeOutAndStopSun();
                SunInShip(0.33f);
            }, 1);
        }
        _sunSkeleton.state.Complete += Scene7SunMainPhaseSunInFishComplete;
    }

    private void Scene7SunMainPhaseSunInFishComplete(AnimationState state, int trackIndex, int loop) {        
        // StartsWith matches both "in_fish" and "in_fish2", so either variant ends the phase.
        if (!state.GetCurrent(trackIndex).Animation.Name.StartsWith("in_fish")) {
            return;
        }

        _sunSkeleton.state.Complete -= Scene7SunMainPhaseSunInFishComplete;
        ChangeSceneState(SCENE_STATES.SCENE_7_SUN_TREASURE_MAIN_PHASE_MOVE_CAMERA_BACK);
    }

    /// <summary>
    /// Hides the tree background and animates the sun windows over showTime. With the sun alone,
    /// the tree turns violet. With both inside, the tree and station turn grey, and the moon window
    /// is hidden after the sun windows finish.
    /// </summary>
    private void SunInShip(float showTime) {
        treeBackgroundGameObject.SetActive(false);

        if (!_moonInStation) {
            treeSkeleton.state.SetAnimation(0, "uzor_derevo_violet", true);
            windowsSun.GetComponent<SpriteColorAnimation>().Init();
            windowsSun.GetComponent<SpriteColorAnimation>().Animate(showTime, true);
        } else {
            treeSkeleton.state.SetAnimation(0, "uzor_derevo_grey", true);
            stationSkeleton.state.SetAnimation(0, "uzor_station_grey", true);
            windowsSun.GetComponent<SpriteColorAnimation>().Init();
            windowsSun.GetComponent<SpriteColorAnimation>().Animate(showTime, true, () => {
                windowMoon.SetActive(false);
            });
        }
    }

    /// <summary>
    /// If the moon is still outside, a camera animation named after the current state plays, then
    /// Jalbenor idles at the left with the sun done. If both are delivered, scene 7 ends through
    /// Goto7_5Scene.
    /// </summary>
    private void Scene7SunMainPhaseMoveCameraBack() {
        windowsBlack.SetActive(false);
        
        if (!_moonInStation) {
            CameraAnimation.instance.PlayCameraAnimationByAnimationName(_sceneState.ToString(), false, () => {
                ChangeSceneState(SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_IDLE_LEFT);
            });
        } else {
            gameController.Goto7_5Scene();
        }
    }

    /// <summary>
    /// Re-enables taps and shows the tailed right arrow, which DoTouch accepts for the move back to
    /// the right.
    /// </summary>
    private void Scene7SunTreasureCompleteIdleLeft() {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        rightArrowWithTail7Scene.PlayShowThenIdleAnimations();
    }

    /// <summary>
    /// Hides the right arrow and the ship bubble, then plays "scene7_dom3" in the home bubble at
    /// the left eye position before returning to the completed left idle.
    /// </summary>
    private void Scene7SunTreasureCompleteShowHomeStory() {
        rightArrowScene7Bubble.PlayHideAnimation();
        shipBubble.PlayHideAnimation(Scene7SunTreasureCompleteShowHomeHistoryFadeOutComplete);
    }

    private void Scene7SunTreasureCompleteShowHomeHistoryFadeOutComplete() {
        _homeBubbleSkeleton.gameObj_Cached.SetActive(true);
        _homeBubbleSkeleton.gameObj_Cached.transform.localPosition = _eyeBubbleInLeftPos;
        _homeBubbleSkeleton.state.SetAnimation(0, "scene7_dom3", false);
        _homeBubbleSkeleton.state.Complete += Scene7SunTreasureCompleteShowHomeHistoryComplete;
    }

    private void Scene7SunTreasureCompleteShowHomeHistoryComplete(AnimationState state, int trackIndex, int loop) {
        if (!state.GetCurrent(trackIndex).Animation.Name.StartsWith("scene7_dom3")) {
            return;
        }
        _homeBubbleSkeleton.state.Complete -= Scene7SunTreasureCompleteShowHomeHistoryComplete;
        ChangeSceneState(SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_IDLE_LEFT);
    }

    /// <summary>
    /// Crosses from the left edge to the right edge. The moon flag picks the arrival state, as in
    /// Scene7MoveLeftToRight.
    /// </summary>
    private void Scene7SunCompleteMoveRight() {
        rightArrowWithTail7Scene.PlayHideAnimation();
        MoveJalbenorFromLeftEdgeToTheRightEdge(() => {
            if (_moonInStation) {
                ChangeSceneState(SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_IDLE_RIGHT);
            } else {
                ChangeSceneState(SCENE_STATES.SCENE_7_IDLE_RIGHT);
            }
        });
    }
    //------------Moon--------------
    private void Scene7MoonTreasureStart() {
        // The moon flag is set at once, before the hide, which is earlier than the sun flag in its
        // phase. Checks of _moonInStation made during the moon's own flight therefore already read
        // true.
        _moonInStation = true;
        treasureBubble.PlayHideAnimation(() => {
            ChangeSceneState(SCENE_STATES.SCENE_7_MOON_TREASURE_MAIN_PHASE);
        });
        leftArrowScene7Bubble.PlayHideAnimation();
    }

    /// <summary>
    /// Starts the fish treasure at the mirrored right point and registers the trophy and listening
    /// events on Jalbenor's state before starting his walk, so no event is missed. The "k_ribe"
    /// event starts the moon's flight only while the main phase is current.
    /// </summary>
    private void Scene7MoonTreasureMainPhase() {
        JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() => {
            _fishTreasureSkeleton.gameObj_Cached.SetActive(true);
            _fishTreasureSkeleton.transform.localPosition = new Vector3(-_tresuareInShipBubble_left.x, _tresuareInShipBubble_left.y, _tresuareInShipBubble_left.z);
            _fishTreasureSkeleton.state.SetAnimation(0, "fish_treasure", false);
            SpineAnimationUtils.RegisterAnimationEvent(_jalbenorSkeleton.state, "s_trofeem", () => {
                sunAndMoonBubbleSkeleton.PlayAnimationAndDisable("s_trofeem_moon", _sceneState.ToString(), false);
            }, 1);
            SpineAnimationUtils.RegisterAnimationEvent(_jalbenorSkeleton.state, "slushaet", () => {
                // Clears the "smotrit" and "idle" loops, tracks 3 and 0, and switches the moon and
                // its ship to the left-flight loop before "slushaet" plays on track 7.
                _moonSkeleton.state.ClearTrack(3);
                _moonSkeleton.state.ClearTrack(0);
                _moonShipSkeleton.state.SetAnimation(1, "polet_levo", true);
                _moonSkeleton.state.SetAnimation(2, "polet_levo", true);
                _moonSkeleton.state.SetAnimation(7, "slushaet", false);
            }, 1);

            _jalbenorSkeleton.state.SetAnimation(0, "scene7_idi_v_ribu_pravo", false);
            JalbenorAnimationUtils.RegisterAnimationEvent(_jalbenorSkeleton.state, "k_ribe", () => {
                if (_sceneState != SCENE_STATES.SCENE_7_MOON_TREASURE_MAIN_PHASE) {
                    return;
                }
                ChangeSceneState(SCENE_STATES.SCENE_7_MOON_TREASURE_MAIN_PHASE_MOON_MOVE_TO_STATION);
            }, 1);

        });
    }

    /// <summary>
    /// Jalbenor's sorting order rises to 8, and the "za_ribu" event drops the moon to 4, so the
    /// moon passes behind the fish. The camera plays every camera animation tied to the moon's
    /// "k_ribe".
    /// </summary>
    private void Scene7MoonTreasureMainPhaseMoveToStation() {
        _moonSkeleton.state.SetAnimation(32, "k_ribe", false);
        _moonShipSkeleton.state.SetAnimation(32, "k_ribe", false);
        _jalbenorSkeleton.getMeshRenderer.sortingOrder = 8;
        JalbenorAnimationUtils.RegisterAnimationEvent(_moonSkeleton.state, "za_ribu", () => {
            _moonSkeleton.getMeshRenderer.sortingOrder = 4;
        }, 1);
        _moonSkeleton.state.Complete += Scene7MoonTreasureMainPhaseMoveToStationComplete;
        CameraAnimation.instance.PlayAllCameraAnimationBySpineAnimationName(_moonSkeleton, "k_ribe", false);
    }

    /// <summary>
    /// Same name and track 32 filter as on the sun side. The moon then chooses its entry variant
    /// from whether the sun is already in.
    /// </summary>
    private void Scene7MoonTreasureMainPhaseMoveToStationComplete(AnimationState state, int trackIndex, int loop) {
        if(!state.GetCurrent(trackIndex).Animation.Name.Equals("k_ribe") || trackIndex!=32) {
            return;
        }
        _moonSkeleton.state.Complete -= Scene7MoonTreasureMainPhaseMoveToStationComplete;
        _moonShipSkeleton.state.SetAnimation(3, "k_ribe1", true);
        if (_sunInStation) {
            _moonSkeleton.state.SetAnimation(3, "in_fish2", false);
        } else {
            _moonSkeleton.state.SetAnimation(3, "in_fish", false);
            // Only the first-in variant registers "okna": it stops the moon audio, turns the
            // station yellow and shows the moon window.
            SpineAnimationUtils.RegisterAnimationEvent(_moonSkeleton.state, "okna", () => {
                moonAndSunAudio.FadeOutAndStopMoon();
                stationSkeleton.state.SetAnimation(0, "uzor_station_yellow", true);
                windowMoon.SetActive(true);
                
            }, 1);
        }
        _moonSkeleton.state.Complete += Scene7MoonTreasureMainPhaseInFishComplete;        
    }

    private void Scene7MoonTreasureMainPhaseInFishComplete(AnimationState state, int trackIndex, int loop) {
        if (!state.GetCurrent(trackIndex).Animation.Name.StartsWith("in_fish")) {
            return;
        }

        // The "in_fish2" path has no window event, so the moon audio is stopped and the tree is
        // turned grey here instead.
        if (_sunInStation) {
            moonAndSunAudio.FadeOutAndStopMoon();
            treeSkeleton.state.SetAnimation(0, "uzor_derevo_grey", true);
        }
        // All moon tracks are cleared once the moon is inside, ending its loops for the rest of
        // scene 7.
        _moonSkeleton.state.ClearTracks();
        _moonSkeleton.state.Complete -= Scene7MoonTreasureMainPhaseInFishComplete;
        ChangeSceneState(SCENE_STATES.SCENE_7_MOON_TREASURE_MAIN_PHASE_MOVE_CAMERA_BACK);
    }

    /// <summary>
    /// Mirrors the sun's camera-back step. The camera animation name comes from the enum member,
    /// and when both bodies are in, scene 7 ends through Goto7_5Scene.
    /// </summary>
    private void Scene7MoonMainPhaseCameraBack() {
        windowsBlack.SetActive(false);
        if (!_sunInStation) {
            CameraAnimation.instance.PlayAnimation(SCENE_STATES.SCENE_7_MOON_TREASURE_MAIN_PHASE_MOVE_CAMERA_BACK.ToString(), false, () => {
                ChangeSceneState(SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_IDLE_RIGHT);
            });
        } else {
            gameController.Goto7_5Scene();
        }
    }

    /// <summary>
    /// Re-enables taps and shows the tailed left arrow, which DoTouch accepts for the move back to
    /// the left.
    /// </summary>
    private void Scene7MoonCompleteIdleRight() {
        JalbenorInteractiveController.instance.interactiveEnabled = true;
        leftArrowWithTail7Scene.PlayShowThenIdleAnimations();
    }

    private void Scene7MoonTreasureCompleteShowHomeStory() {
        leftArrowScene7Bubble.PlayHideAnimation();
        shipBubble.PlayHideAnimation(() => {
            _homeBubbleSkeleton.gameObj_Cached.transform.localPosition = _eyeIdleRightPosition;
            JalbenorAnimationUtils.PlayAnimationWithOnCompleteCallback(_homeBubbleSkeleton.state, "dom2", () => {
                ChangeSceneState(SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_IDLE_RIGHT);
            });
        });
    }

    /// <summary>
    /// Crosses back to the left edge and always arrives in SCENE_7_IDLE_LEFT. The sun treasure
    /// bubble is offered there unless the sun has already been delivered.
    /// </summary>
    private void Scene7MoonTreasureCompleteMoveLeftStart() {
        _isNeedMoveCameraToJalbenor = false;
        leftArrowWithTail7Scene.PlayHideAnimation();
        MoveJalbenorFromRightEdgeToTheLeftEdge(() => {
            ChangeSceneState(SCENE_STATES.SCENE_7_IDLE_LEFT);
        });
    }

    /// <summary>
    /// Plays three Jalbenor legs in sequence: vetka_pravo-1, vetka_1-2 and vetka_2-levo, each
    /// started from the previous one's completion. onComplete runs after the last leg. The camera
    /// uses delivery-specific animations named after enum members once a treasure is in, and the
    /// plain branch animations otherwise.
    /// </summary>
    private void MoveJalbenorFromRightEdgeToTheLeftEdge(Action onComplete) {
        JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() => {
            if (_moonInStation) {
                moonAndSunAudio.MoveFromTreeEdgeToCenter(CameraAnimation.instance.PlayAnimation(SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_MOVE_LEFT.ToString(), false));
            } else {
                moonAndSunAudio.MoveFromTreeEdgeToCenter(CameraAnimation.instance.PlayAnimation("vetka_1-pravo", true));
            }
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "vetka_pravo-1", () => {
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "vetka_1-2", () => {
                    // The second camera leg is chosen only after the first two Jalbenor legs have
                    // ended, so its sun audio begins as the final leg starts.
                    if (_sunInStation) {
                        moonAndSunAudio.MovingToSun(CameraAnimation.instance.PlayAnimation(SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_MOVE_RIGHT.ToString(), true));
                    } else {
                        moonAndSunAudio.MovingToSun(CameraAnimation.instance.PlayAnimation("vetka_2-levo"));
                    }
                    SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "vetka_2-levo", onComplete);
                });
            });
        });
    }

    /// <summary>
    /// Mirror of the right-to-left crossing, with the legs vetka_levo-2, vetka_2-1 and
    /// vetka_1-pravo. The sun flag picks the first camera animation and the moon flag the second.
    /// </summary>
    private void MoveJalbenorFromLeftEdgeToTheRightEdge(Action onComplete) {
        JalbenorInteractiveController.instance.ExecuteActionAfterInteractiveAnimation(() => {
            if (_sunInStation) {
                moonAndSunAudio.MoveFromTreeEdgeToCenter(CameraAnimation.instance.PlayAnimation(SCENE_STATES.SCENE_7_SUN_TREASURE_COMPLETE_MOVE_RIGHT.ToString(), false));
            } else {
                moonAndSunAudio.MoveFromTreeEdgeToCenter(CameraAnimation.instance.PlayAnimation("vetka_2-levo", true));
            }
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "vetka_levo-2", () => {
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "vetka_2-1", () => {
                    if (_moonInStation) {
                        moonAndSunAudio.MovingToMoon(CameraAnimation.instance.PlayAnimation(SCENE_STATES.SCENE_7_MOON_TREASURE_COMPLETE_MOVE_LEFT.ToString(), true));
                    } else {
                        moonAndSunAudio.MovingToMoon(CameraAnimation.instance.PlayAnimation("vetka_1-pravo", false));
                    }
                    SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "vetka_1-pravo", onComplete);
                });
            });
        });
    }
}
