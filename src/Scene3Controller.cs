/*
 * Drives one stage built around a draggable character in a labyrinth that is dragged into one of
 * three places: forest, tent or lake. Update checks for a collision, which starts a blackout.
 * AnimateDarknessComplete then opens the place, whose chain of Spine animation callbacks ends by
 * setting a complete flag and starting another blackout. On the second blackout, ShowLabirinth
 * puts the character back at that place's respawn point. Static flags remember which places were
 * visited and which tent dream comes first, and they survive a trip out through the exit collider
 * and back.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using System;

public class Scene3Controller : SceneObjectBase
{
	public GameObject labirinth;
// forest
	public GameObject forest;
	public GameObject tent;
	public GameObject lake;

	/// <summary>
	/// Set just before the exit loads another sub-chapter. ActivateObject reads it on return to
	/// keep the visited flags and place the character at jalbenorPosAfter4Scene, then clears it.
	/// </summary>
	static public bool IN_EXIT_SCENE = false;
	/// <summary>
	/// Set by Update once the current place reports complete, and consumed by
	/// AnimateDarknessComplete, which calls ShowLabirinth and then clears it.
	/// </summary>
	private bool _gotoLabirinth = false;
	/////////////////

	[Header( "Audio" )]
	[AudioResourcesFile]
	public string backgroundMusic;
	public FadeParamsBase fadeOutParams;
	public float  fadeOutTime;
	//First step
	[Header( "" )]
	public GameObject jalbenor;
	private CircleCollider2D _jalbenorCollider;
	private SkeletonAnimation _jalbenorSkeleton;
	private Rigidbody2D _jalbenorRigibody;
	/// <summary>
	/// True while the character follows the pointer. FixedUpdate moves the rigidbody each physics
	/// step only while this is set.
	/// </summary>
	bool _jalbenorMoveMouseState = false;
	/// <summary>
	/// Set by StopJalbenorMovement(true) when a collider is entered, so dragging cannot restart
	/// during a place. ActivateObject and ShowLabirinth clear it.
	/// </summary>
	bool blockJalbenorMovement = false;
	/// <summary>
	/// World-space gap between the character and the pointer at grab time, so the character keeps
	/// its grab point instead of jumping under the cursor.
	/// </summary>
	Vector2 jalbenorMoveoffset;

	public BoxCollider2D lakeCollider;
	public BoxCollider2D forestCollider;
	public BoxCollider2D tentCollider;

	private bool _inForestNow = false;
	private bool _inTentNow = false;
	private bool _inLakeNow = false;

	/// <summary>
	/// Respawn points in local space, one per place, used by ShowLabirinth so the character
	/// reappears beside the place it just left.
	/// </summary>
	Vector3 _respawnAfterForestPos = new Vector3( -4.99f, -8.52f, 0f );
	Vector3 _respawnAfterTentPos = new Vector3( 1.23f, -4.54f, 0f );
	Vector3 _respawnAfterLake = new Vector3( -0.59f, -5.99f, 0f );
	/////////////////

	//forest
	// scenario

	[Header("Forest")]
	[AudioResourcesFile]
	public string treeCreakingSound;
	public SkeletonAnimation jalbenorInForestSkeleton;
	GameObject jalbenorInForest;
	[SpineAnimation(dataField = "jalbenorInForestSkeleton")]
	public string jalbenorInForestHideAnimation;
	
	public SkeletonAnimation ravenInForestSkeleton;
	public SkeletonAnimation[] ravensSkeletons;
	public GameObject jalbenorInForestCollider;
	public GameObject ravenLeftCollider;
	public GameObject ravenRight1Collider;
	public GameObject ravenRight2Collider;
	SkeletonAnimation _ravenDream;
	/// <summary>
	/// Seconds ravensScareJalbenorTimer is built with. When it fires, all three ravens scare the
	/// character even if nothing was clicked.
	/// </summary>
	const float DELAY_BEFORE_AUTOMATICALLY_SCARE_JALBENOR  = 9f;
	BaseTimer ravensScareJalbenorTimer;

	const string RAVEN_INTERACTIVE_ANIM_NAME = "interactiv";
	/// <summary>
	/// Cut-off on the "voron" animation of the first raven (track 2). Clicking the right raven
	/// before this time plays its interactive animation. After it, the click falls through.
	/// </summary>
	const float RAVEN_START_SCARE_JALBENOR_TIME = 8.5f;

	private bool _forestComplete = false;

	//tent
	[Header("Tent")]
	[AudioResourcesFile]
	public string bonfireSound;
	public SkeletonAnimation jalbenorInTentSkeleton;
	public SkeletonAnimation bubbleToDetailDream;
	public SkeletonAnimation bubbleInEarth;
	public SkeletonAnimation bubbleDreamFish;
	public SkeletonAnimation bubbleRavenDream;
	/// <summary>
	/// Six dreams played in index order. Entries 0 and 4 need a lake visit and entry 1 needs a
	/// forest visit. Two skeletons are each shared by two entries.
	/// </summary>
	DreamInTentBubbleAnimation[] dreamBubblesInTent;
	public GameObject tentGameObject;
	public SkeletonAnimation sleepingManSkeleton;

	private bool _tentComplete = false;

	private SkeletonAnimation _toDetailDreamSkeleton;
	private SkeletonAnimation _inEarthDream;
	private SkeletonAnimation _dreamFish;
	private SkeletonAnimation _selectedBubbleSkeleton;

	/// <summary>
	/// Static, so the visits survive a reload through the exit. The exit achievement needs all
	/// three to be true.
	/// </summary>
	static private bool _wasOnLake = false;
	static private bool _wasOnForest = false;
	static private bool _wasInChum = false;
	/// <summary>
	/// Index of the next dream to try. A first lake visit sets it to 0, and a first forest visit
	/// sets it to 1, so the newest place's dream is shown first.
	/// </summary>
	static private int _currentDreamBubbleIndexInTent = 2;
	
	private AudioSource bonfireAudioSource;
	private bool _wakedUp = false;
	private bool _achievementUnlocked = false;

	public Transform jalbenorPosAfter4Scene;

	//lake
	[Header("Lake")]
	[AudioResourcesFile]
	public string boatInteractiveSound;
	public SkeletonAnimation lakeBubbleSkeleton;
	public SkeletonAnimation fishAndDuckSkeleton;
	public GameObject jalbenorInLake;
	public SkeletonAnimation manInShip;
	SkeletonAnimation _jalbenorInLakeSkeleton;

	private bool _lakeComplete = false;

	public BoxCollider2D exitSceneCollider;

	/// <summary>
	/// One tweener shared by the lake bubble fade and the tent bubble fade. Its progress drives
	/// alpha from 1 to 0.
	/// </summary>
	Tweener bubbleHideTweener;

	void Awake()
	{
		SoundManager.instance.MixNewBackgroundMusicFromCurVolLvl( backgroundMusic, true );
		BackgroundInstances.SetSpeedCoefficient( 0.1f );

		bubbleHideTweener = new Tweener(0.5f);

		// ActivateObject below sets this to 0 again unless the player is returning through the
		// exit.
		_currentDreamBubbleIndexInTent = 2;
		dreamBubblesInTent = new DreamInTentBubbleAnimation[] 
		{
			new DreamInTentBubbleAnimation(bubbleDreamFish, "son_fish", true),
			new DreamInTentBubbleAnimation(bubbleRavenDream, "voroni", false, true),
			new DreamInTentBubbleAnimation(bubbleRavenDream, "son_korabl"),
			new DreamInTentBubbleAnimation(bubbleToDetailDream, "za_detalyu"),
			new DreamInTentBubbleAnimation(bubbleDreamFish, "son_utka", true),
			new DreamInTentBubbleAnimation(bubbleInEarth, "v_zemle")
		};
		
		// Routes sound events in these skeletons' animations to audio.
		SpineAnimationUtils.PlaySoundEvents(bubbleInEarth.state);
		for(int i = 0; i < ravensSkeletons.Length; i++)
			SpineAnimationUtils.PlaySoundEvents(ravensSkeletons[i].state);

		jalbenorInForest = jalbenorInForestSkeleton.gameObject;
		
		cameraTransform = JalbenorUtils.mainCamera.transform;
		cameraTransform.position = cameraPosition;
		_jalbenorSkeleton = jalbenor.GetComponent<SkeletonAnimation>();
		_jalbenorRigibody = jalbenor.GetComponent<Rigidbody2D>();
		_jalbenorCollider = jalbenor.GetComponent<CircleCollider2D>();
		// Built in Awake but started only by ShowForest. Update advances it only while the forest
		// is open.
		ravensScareJalbenorTimer = new BaseTimer(DELAY_BEFORE_AUTOMATICALLY_SCARE_JALBENOR, false, RavensScareJalbenorInForest);
		
		ActivateObject();
	}

	void Start()
	{
		CameraAnimation.instance.SetCorrectOrthoSize();
		// The anchored positions depend on the ortho size set just before, so this order matters.
		cameraPositionAnchored_Bottom = CameraAnimation.instance.GetAnchoredCameraPosition( cameraPosition, CameraAnimation.EAncorType.BOTTOM );
		cameraPositionAnchored_Top = CameraAnimation.instance.GetAnchoredCameraPosition( cameraPosition, CameraAnimation.EAncorType.TOP );
	}
	
	/// <summary>
	/// Called from Awake and on re-entry. It re-enables dragging and either restores the exit
	/// position or resets all visit state.
	/// </summary>
	public override void ActivateObject()
	{
		blockJalbenorMovement = false;
		gameObject.SetActive( true );

		if( IN_EXIT_SCENE )
		{
			jalbenor.transform.localPosition = jalbenorPosAfter4Scene.localPosition;
			cameraTransform.position = cameraPosition;
		}
		else
		{
			_wasOnLake = false;
			_wasOnForest = false;
			_wasInChum = false;
			_currentDreamBubbleIndexInTent = 0;
		}

		IN_EXIT_SCENE = false;
	}

	/// <summary>
	/// Runs when a blackout finishes. It opens the place that was entered but not finished, or
	/// returns to the labyrinth, then plays the blackout effect again to reveal the result.
	/// </summary>
	void AnimateDarknessComplete()
	{
		if (_inForestNow==true && _forestComplete == false) 
		{
			ShowForest();
		}

		if (_inTentNow==true && _tentComplete == false) 
		{
			ShowTent();
		}

		if (_inLakeNow==true && _lakeComplete == false) 
		{
			ShowLake();
		}

		// _gotoLabirinth is set only by Update after it sees a complete flag, so the return
		// depends on Update having run between the completion callback and the end of this
		// blackout.
		if (_gotoLabirinth) 
		{
			ShowLabirinth();
		}

		SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate();
	}

	private Vector3 cameraPosition = new Vector3( -0.7862135f, -3.240423f, -1 );
	private Vector3 cameraPositionAnchored_Bottom; // camera position when jalbenor in the forest, the tent, boat
	private Vector3 cameraPositionAnchored_Top; // camera position when jalbenor in the lake
	private Transform cameraTransform;
	
	/// <summary>
	/// Shows or hides the labyrinth and the draggable character together. When the camera is moved,
	/// it goes to the labyrinth view on enable and to the bottom-anchored view on disable.
	/// </summary>
	void ToggleLabyrinth(bool enable, bool setCamPos = true)
	{
		labirinth.SetActive( enable );
		jalbenor.SetActive( enable );
		if( setCamPos )
			cameraTransform.position = enable ? cameraPosition : cameraPositionAnchored_Bottom;
	}
	
	/// <summary>
	/// Checks each complete flag in turn. For a finished place it hides that place, restores the
	/// main background, moves the character to the matching respawn point, clears both the place
	/// flags and shows the labyrinth.
	/// </summary>
	void ShowLabirinth()
	{
		if (_forestComplete)
		{
			////////////////////////forest show
			jalbenorInForest.SetActive(false);
			ravenInForestSkeleton.gameObj_Cached.SetActive(false);
			BackgroundInstances.ShowOnlyMainBackground();
			jalbenor.transform.localPosition = _respawnAfterForestPos;
			forest.SetActive(false);
			_inForestNow = false;
			_forestComplete = false;

			ToggleLabyrinth( true );
		}

		// The tent branch also stops and releases the looping bonfire source that ShowTent
		// started.
		if (_tentComplete)
		{
			
			//sound manager bonfire sound toggle false;
			bonfireAudioSource.Stop();
			bonfireAudioSource.clip = null;
			bonfireAudioSource = null;


			//show labirinth
			BackgroundInstances.ShowOnlyMainBackground();
			jalbenor.transform.localPosition = _respawnAfterTentPos;

			tent.SetActive(false);
			jalbenorInTentSkeleton.gameObj_Cached.SetActive(false);

			_inTentNow = false;
			_tentComplete = false;

			ToggleLabyrinth( true );
		}

		if (_lakeComplete)
		{
			//show labirinth
			BackgroundInstances.ShowOnlyMainBackground();
			jalbenor.transform.localPosition = _respawnAfterLake;

			fishAndDuckSkeleton.gameObj_Cached.SetActive(false);
			lake.SetActive(false);
			_inLakeNow = false;
			_lakeComplete = false;

			ToggleLabyrinth( true );
		}

		// Dragging is allowed again only after the labyrinth is back.
		blockJalbenorMovement = false;
		_gotoLabirinth = false;
	}
//forest
	private void Update()
	{
		// Mouse-up ends a drag. Mouse-down in that same frame is skipped because of the else.
		if ( Input.GetMouseButtonUp(0) )
		{
			if( _jalbenorMoveMouseState == true )
			{
				StopJalbenorMovement(false);
			}
		}
		else if ( Input.GetMouseButtonDown(0) )
		{
			RaycastHit2D hit = JalbenorUtils.Raycast2D();
			ProcessClick(hit.collider);
		}

		// While a place is open, Update returns early, so CheckCollision cannot trigger a second
		// entry until ShowLabirinth clears the place flag.
		if (_inForestNow == true)
		{
			ravensScareJalbenorTimer.Update();
			if (_forestComplete == true)
			{
				_gotoLabirinth = true;
			}
			return;
		}

		if (_inTentNow == true)
		{
			if (_tentComplete == true)
			{
				_gotoLabirinth = true;
			}
			return;
		}

		if (_inLakeNow == true )
		{

			if (_lakeComplete == true)
			{
				_gotoLabirinth = true;
			}
			return;
		}

		// After the exit is hit and the next sub-chapter is loading, collisions are no longer
		// checked.
		if (IN_EXIT_SCENE) {
			return;
		}

		CheckCollision();
	}

	/// <summary>
	/// While the button is held and no drag is running, ProcessClick is called every physics step.
	/// Hovering over the character while holding therefore starts a drag.
	/// </summary>
	void FixedUpdate()
	{
		if( blockJalbenorMovement )
			return;
		
		if( Input.GetMouseButton(0) )
		{
			RaycastHit2D hit = JalbenorUtils.Raycast2D();
			if( _jalbenorMoveMouseState == true )
			{
				// The drag stops as soon as the ray leaves the collider named
				// JALBENOR_COLLIDER_NAME, for example when the pointer moves faster than the body.
				if( hit.collider == null || hit.collider.gameObject.name != JALBENOR_COLLIDER_NAME )
					StopJalbenorMovement(false);
			}
			else
				ProcessClick(hit.collider);
		}

		// MovePosition lets the body hit walls on the way, instead of teleporting it.
		if( _jalbenorMoveMouseState == true )
			_jalbenorRigibody.MovePosition((Vector2) JalbenorUtils.mainCamera.ScreenToWorldPoint( Input.mousePosition ) + jalbenorMoveoffset );
	}

	/// <summary>
	/// Ends a drag, makes the body kinematic with zero velocity so it stays put, and sets the idle
	/// pose. Pass true to lock dragging until ShowLabirinth or ActivateObject.
	/// </summary>
	void StopJalbenorMovement( bool blockMovement = false )
	{
		_jalbenorMoveMouseState =  false;
		_jalbenorRigibody.velocity = Vector3.zero;
		_jalbenorRigibody.isKinematic = true;
		blockJalbenorMovement = blockMovement;
		_jalbenorSkeleton.state.SetAnimation(0, "scene3_labirint_idle", false);
	}
	
	/// <summary>
	/// Three routes: colliders tagged "Interactive" use their IInteractiveObject, the character's
	/// own collider starts a drag unless movement is blocked, and any other collider goes to
	/// DoInteractive.
	/// </summary>
	void ProcessClick( Collider2D clickedObj )
	{
		if( clickedObj != null )
		{
			if( clickedObj.CompareTag( "Interactive" ) )
				clickedObj.GetComponent<IInteractiveObject>().OnInteraction();
			else if( clickedObj.gameObject.name == JALBENOR_COLLIDER_NAME && !blockJalbenorMovement )
			{
				// Example: a character at (1,2) clicked at world (0.8,2.1) gives an offset of
				// (0.2,-0.1). This is added back in FixedUpdate.
				jalbenorMoveoffset = jalbenor.transform.position - JalbenorUtils.mainCamera.ScreenToWorldPoint( Input.mousePosition );
				_jalbenorMoveMouseState = true;
				_jalbenorRigibody.isKinematic = false;

				_jalbenorSkeleton.state.ClearTracks();
				_jalbenorSkeleton.state.SetAnimation(0, "scene3_labirint", true);
			}
			else
				DoInteractive( clickedObj.gameObject );
		}
	}

	private const string JALBENOR_COLLIDER_NAME = "JalbenorCollider";
	/// <summary>
	/// Matches the clicked object against the forest, lake and tent props. Tree and man clicks are
	/// ignored while their own Spine track still holds an animation, so repeated clicks do not
	/// restart them.
	/// </summary>
	void DoInteractive( GameObject obj )
	{
		if( !obj )
			return;
		//forest interactive

		if ( obj.Equals( jalbenorInForestCollider ) && CanPlayJalbenorHideAnimation())
		{
			JalbenorMoveToLabyrinth();
			return;
		}
		if (obj.Equals (ravenLeftCollider))
		{
			PlayRavenInteractive(ravensSkeletons[2].state);
		}
		if (obj.Equals (ravenRight1Collider))
		{
			// Track 2 carries the raven's scare animations. An empty track or an early "voron"
			// lets the click play the interactive animation.
			TrackEntry trackEntry = ravensSkeletons[0].state.GetCurrent(2);
			if (trackEntry == null || (trackEntry.animation.name == "voron" && trackEntry.time < RAVEN_START_SCARE_JALBENOR_TIME))
			{
				PlayRavenInteractive(ravensSkeletons[0].state);
				return;
			}
		}
		if (obj.Equals (ravenRight2Collider))
		{
			PlayRavenInteractive(ravensSkeletons[1].state);
		}
		
		//forest trees interactiv 	
		if( obj.name.Equals("TreeLeft1") && ravenInForestSkeleton.state.GetCurrent(_FOREST_TREE1_LEFT_ID) == null)
		{
			SoundManager.instance.PlaySoundByClipPath(treeCreakingSound);
			ravenInForestSkeleton.state.SetAnimation(_FOREST_TREE1_LEFT_ID, "derevo_lev1", false);
		}

		if( obj.name.Equals("TreeLeft2") && ravenInForestSkeleton.state.GetCurrent(_FOREST_TREE2_LEFT_ID) == null)
		{
			SoundManager.instance.PlaySoundByClipPath(treeCreakingSound);
			ravenInForestSkeleton.state.SetAnimation(_FOREST_TREE2_LEFT_ID, "derevo_lev2", false);
			// The tree animation is mirrored on track 1 of the raven sitting in that tree.
			ravensSkeletons[2].state.SetAnimation(1, "derevo_lev2", false);
		}

		if( obj.name.Equals("TreeLeft3") && ravenInForestSkeleton.state.GetCurrent(_FOREST_TREE3_LEFT_ID) == null)
		{
			SoundManager.instance.PlaySoundByClipPath(treeCreakingSound);
			ravenInForestSkeleton.state.SetAnimation(_FOREST_TREE3_LEFT_ID, "derevo_lev3", false);
		}

		if( obj.name.Equals("TreeRight1") && ravenInForestSkeleton.state.GetCurrent(_FOREST_TREE1_RIGHT_ID) == null)
		{
			SoundManager.instance.PlaySoundByClipPath(treeCreakingSound);
			ravenInForestSkeleton.state.SetAnimation(_FOREST_TREE1_RIGHT_ID, "derevo_prav1", false);
			ravensSkeletons[0].state.SetAnimation(1, "derevo_prav1", false);
		}


		if( obj.name.Equals("TreeRight2") && ravenInForestSkeleton.state.GetCurrent(_FOREST_TREE2_RIGHT_ID) == null)
		{
			SoundManager.instance.PlaySoundByClipPath(treeCreakingSound);
			ravenInForestSkeleton.state.SetAnimation(_FOREST_TREE2_RIGHT_ID, "derevo_prav2", false);
			ravensSkeletons[1].state.SetAnimation(1, "derevo_prav2", false);
		}

		if( obj.name.Equals("TreeRight3") && ravenInForestSkeleton.state.GetCurrent(_FOREST_TREE3_RIGHT_ID) == null)
		{
			SoundManager.instance.PlaySoundByClipPath(treeCreakingSound);
			ravenInForestSkeleton.state.SetAnimation(_FOREST_TREE3_RIGHT_ID, "derevo_prav3", false);
		}

		// lake interactive 
		if( obj.name.Equals("ManInShip") && manInShip.state.GetCurrent(_MAN_IN_SHIP_ID) == null)
		{
			SoundManager.instance.PlaySoundByClipPath( boatInteractiveSound );
			manInShip.state.SetAnimation(_MAN_IN_SHIP_ID, "kasanie", false);
		}

		if (obj.name.Equals("SleepingMan") && sleepingManSkeleton.state.GetCurrent(_SLEEPING_MAN_ID_1) == null) 
		{
			// The handler is removed before it is added, so repeated clicks never stack more than
			// one subscription.
			sleepingManSkeleton.state.Complete -= SleepingManComplete;
			sleepingManSkeleton.state.SetAnimation(_SLEEPING_MAN_ID_1, "kasanie", false);
			sleepingManSkeleton.state.Complete += SleepingManComplete;
		}
	}

	/// <summary>
	/// Fires for every track of the sleeping man. Only the end of track 17 chains the second touch
	/// animation on track 18.
	/// </summary>
	void SleepingManComplete(Spine.AnimationState state, int trackIndex, int loop)
	{
		if (trackIndex != _SLEEPING_MAN_ID_1)
			return;

		sleepingManSkeleton.state.SetAnimation(_SLEEPING_MAN_ID_2, "kasanie2", false);
	}

	/// <summary>
	/// On the first lake visit only, the next tent visit starts at dream 0, which is a lake dream.
	/// </summary>
	void SetWasInLake()
	{
		if( _wasOnLake == false )
		{
			_wasOnLake = true;
			_currentDreamBubbleIndexInTent = 0;
		}
	}

	/// <summary>
	/// On the first forest visit only, the next tent visit starts at dream 1, which is the forest
	/// dream.
	/// </summary>
	void SetWasInForest()
	{
		if (_wasOnForest == false) 
		{
			_wasOnForest = true;
			_currentDreamBubbleIndexInTent = 1;
		}
	}

	/// <summary>
	/// Separate high track numbers keep each tree and each character animation off track 0 and off
	/// each other, so they overlay the idle loops.
	/// </summary>
	private const int _FOREST_TREE1_LEFT_ID = 10;
	private const int _FOREST_TREE2_LEFT_ID = 11;
	private const int _FOREST_TREE3_LEFT_ID = 12;

	private const int _FOREST_TREE1_RIGHT_ID = 13;
	private const int _FOREST_TREE2_RIGHT_ID = 14;
	private const int _FOREST_TREE3_RIGHT_ID = 15;

	private const int _MAN_IN_SHIP_ID = 16;

	private const int _SLEEPING_MAN_ID_1 = 17;
	private const int _SLEEPING_MAN_ID_2 = 18;
	
	//lake
	
	void ShowLake()
	{
		// Chain: "kuth_lake" ends, then the bubble plays "utki_ribi", then it hides and
		// MoveJalbenorFromLake plays "kuth_lake_2", which ends by marking the lake complete.
		fishAndDuckSkeleton.Initialize( false );
		lakeBubbleSkeleton.Initialize( false );
		
		// The camera is not reset here because the lake uses the top-anchored view set next.
		ToggleLabyrinth( false, false );
		cameraTransform.position = cameraPositionAnchored_Top;
		lake.SetActive (true);
		// Posing the first frame while hidden avoids a flash of an old pose, and alpha returns to
		// 1 after the fade in MoveJalbenorFromLake.
		lakeBubbleSkeleton.skeleton.PoseWithAnimation("utki_ribi", 0f, false);
		lakeBubbleSkeleton.gameObj_Cached.SetActive(false);
		lakeBubbleSkeleton.skeleton.a = 1f;
		
		fishAndDuckSkeleton.gameObj_Cached.SetActive(true);
		manInShip.state.ClearTracks();
		manInShip.state.SetAnimation(0, "idle", true);
		fishAndDuckSkeleton.state.SetAnimation(0, "duck_fish", false);

		// Looked up lazily on the first lake visit and reused after that.
		if( _jalbenorInLakeSkeleton == null )
			_jalbenorInLakeSkeleton = jalbenorInLake.GetComponent<SkeletonAnimation>();
		
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback( _jalbenorInLakeSkeleton.state, "kuth_lake", LakeJalbenorFirstAnimationComplete );
	}

	void LakeJalbenorFirstAnimationComplete()
	{
		lakeBubbleSkeleton.gameObj_Cached.SetActive(true);
		SoundManager.instance.PlayStoryBubbleSound();
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback( lakeBubbleSkeleton.state, "utki_ribi", LakeBubbleAnimationComplete );
	}

	/// <summary>
	/// Public, so it can also be triggered from outside. It goes on only if the lake is complete or
	/// the character's track 0 is empty.
	/// </summary>
	public void MoveJalbenorFromLake()
	{
		if( !_lakeComplete && _jalbenorInLakeSkeleton.state.GetCurrent(0) != null )
		    return;
		
		// A visible bubble fades out through the shared tweener, driven by UpdatableHolder.
		if (lakeBubbleSkeleton.gameObj_Cached.activeSelf) 
		{
			bubbleHideTweener.TweenValue( (float progress) => { lakeBubbleSkeleton.skeleton.a = 1f - progress; } );
			SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate( bubbleHideTweener );
		}

		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback( _jalbenorInLakeSkeleton.state, "kuth_lake_2", LakeJalbenorSecondAnimationComplete);
	}

	/// <summary>
	/// The bubble is deactivated before MoveJalbenorFromLake, so that method skips the fade here.
	/// </summary>
	void LakeBubbleAnimationComplete()
	{
		lakeBubbleSkeleton.gameObj_Cached.SetActive(false);
		MoveJalbenorFromLake ();
	}

	/// <summary>
	/// Clears the fish and duck tracks, flags the lake complete and starts the blackout that
	/// returns to the labyrinth.
	/// </summary>
	void LakeJalbenorSecondAnimationComplete()
	{
		fishAndDuckSkeleton.state.ClearTracks();
		_lakeComplete = true;
		SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(AnimateDarknessComplete, true);
	}

	//tent	
	void ShowTent()
	{
		// The tent uses the bottom-anchored camera, set by ToggleLabyrinth(false).
		ToggleLabyrinth( false );
		tent.SetActive(true);
		// Recorded for the exit achievement, which needs tent, forest and lake.
		_wasInChum = true;
		_wakedUp = false;
		BackgroundInstances.ShowOnlyRotatableBackground();
		BackgroundInstances.rotatableInstance.FlipDirection(false, true);
		
		bonfireAudioSource = SoundManager.instance.PlaySoundLoopedByClipPath(bonfireSound, 1f);
		
		sleepingManSkeleton.state.ClearTracks();
		sleepingManSkeleton.state.SetAnimation(0, "sleeping_man", true);
		jalbenorInTentSkeleton.Initialize( false );
		jalbenorInTentSkeleton.gameObj_Cached.SetActive(true);
		// All four bubble skeletons are hidden until the sleeping animation "4um" finishes and the
		// first dream is picked.
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback( jalbenorInTentSkeleton.state, "4um", JalbenorSleepingInTent );
		bubbleInEarth.gameObj_Cached.SetActive(false);
		bubbleDreamFish.gameObj_Cached.SetActive(false);
		bubbleRavenDream.gameObj_Cached.SetActive(false);
		bubbleToDetailDream.gameObj_Cached.SetActive(false);
	}

	void JalbenorSleepingInTent()
	{
		// Skips dreams whose required place was not visited. Example with only the forest visited:
		// start at 1, play 1. Then 2, 3, 5 play through DreamBubbleComplete, and 4 is skipped.
		// After that the index reaches 6, wraps to 0 and the character wakes.
		while( !dreamBubblesInTent[_currentDreamBubbleIndexInTent].PlayAnimation(_wasOnLake, _wasOnForest, DreamBubbleComplete) )
		{
			_currentDreamBubbleIndexInTent++;
			if( _currentDreamBubbleIndexInTent == dreamBubblesInTent.Length ) // if all bubles with bolean = false return to 0 and start all animation
			{
				_currentDreamBubbleIndexInTent = 0;
				MoveOutFromChum();
			}				
		}
	}

	/// <summary>
	/// Public completion handler for each dream bubble. It marks the dream watched, checks the
	/// achievement, then advances to the next dream or wakes the character at the end of the list.
	/// </summary>
	public void DreamBubbleComplete()
	{
		// After waking starts, a late bubble completion must not advance or replay dreams.
		if( _wakedUp )
			return;
		
		// isWatched lives in the array built in Awake, so it adds up across tent visits in this
		// scene instance.
		dreamBubblesInTent[_currentDreamBubbleIndexInTent].isWatched = true;
		if( !_achievementUnlocked )
		{
			bool allBubbleWatched = true;
			for (int i = 0; i < dreamBubblesInTent.Length; i++)
			{
				if( !dreamBubblesInTent[i].isWatched )
				{
					allBubbleWatched = false;
					break;
				}
			}
			if (allBubbleWatched)
			{	
				_achievementUnlocked = true;
				Native.PlayServices.UnlockAchievement("ACHIEVEMENT_ID_ALL_DREAMS");
			}
		}

		// Reaching the length means every remaining dream has been tried. The index is reset for
		// the next visit before waking.
		_currentDreamBubbleIndexInTent++;
		if( _currentDreamBubbleIndexInTent == dreamBubblesInTent.Length ) // if all bubles with bolean = false return to 0 and start all animation
		{
			_currentDreamBubbleIndexInTent = 0;
			MoveOutFromChum();
			return;
		}

		JalbenorSleepingInTent ();
	}

	/// <summary>
	/// Public wake-up. It does nothing if the tent is already finished or the tent character's
	/// track 0 still has an entry.
	/// </summary>
	public void MoveOutFromChum()
	{
		if( _tentComplete || jalbenorInTentSkeleton.state.GetCurrent( 0 ) != null )
			return;

		_wakedUp = true;
		// Fades or hides the current bubble and drops its completion callbacks, so
		// DreamBubbleComplete is not reached from it.
		dreamBubblesInTent[_currentDreamBubbleIndexInTent].HideOrDisable( ref bubbleHideTweener );
		if( _currentDreamBubbleIndexInTent == dreamBubblesInTent.Length )
			_currentDreamBubbleIndexInTent = 0;
		
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback( jalbenorInTentSkeleton.state, "4um_2", TentJalbenorWakeUp );
	}

	/// <summary>
	/// Sets the tent complete flag and starts the blackout that returns to the labyrinth.
	/// </summary>
	void TentJalbenorWakeUp()
	{
		_tentComplete = true;
		SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(AnimateDarknessComplete, true);
	}

	// forest
	void ShowForest()
	{
		// Each raven is reset to the first frame of the interactive animation, applied at once
		// with Update(0), and then left idling on track 0.
		foreach( var raven in ravensSkeletons )
		{
			raven.state.ClearTracks();
			raven.skeleton.PoseWithAnimation(RAVEN_INTERACTIVE_ANIM_NAME, 0f, false);
			raven.state.Update(0);
			raven.state.SetAnimation(0, "idle", true);
		}
		
		ToggleLabyrinth( false );
		forest.SetActive(true);
		BackgroundInstances.ShowOnlyRotatableBackground();
		BackgroundInstances.rotatableInstance.FlipDirection(true, true);
		jalbenorInForest.SetActive( true );
		ravenInForestSkeleton.gameObj_Cached.SetActive (true);
		ravenInForestSkeleton.state.ClearTracks();
		jalbenorInForestSkeleton.state.ClearTracks();
		jalbenorInForestSkeleton.state.SetAnimation(0, "forest", false);
		// If "forest" finishes without a scare, the forest still completes and the labyrinth
		// returns.
		SpineAnimationUtils.SetCallbackAfterAnimationComplete(jalbenorInForestSkeleton.state, "forest", () => 
		{
			_forestComplete = true;
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate( AnimateDarknessComplete, true );
		});

		// Starts the automatic scare countdown. Update advances it only while the forest is open.
		ravensScareJalbenorTimer.Start();
	}

	/// <summary>
	/// Animations for all ravens
	/// </summary>
	void RavensScareJalbenorInForest()
	{
		// Each call is skipped by PlayRavenInteractive if that raven is already scaring or the
		// character can no longer hide.
		PlayRavenInteractive(ravensSkeletons[0].state);
		PlayRavenInteractive(ravensSkeletons[1].state);
		PlayRavenInteractive(ravensSkeletons[2].state);
	}

	/// <summary>
	/// return false if jalbenor already sclared
	/// </summary>
	/// <returns><c>true</c>, if jalbenor hide animation was playerd, <c>false</c> otherwise.</returns>
	bool CanPlayJalbenorHideAnimation()
	{
		// False once the forest is complete or while the hide animation is on track 0. This stops
		// a second hide from starting mid-way.
		return !_forestComplete && !SpineAnimationUtils.IsAnimationPlayingOnTrack(jalbenorInForestSkeleton.state, jalbenorInForestHideAnimation, 0);
	}

	void JalbenorMoveToLabyrinth()
	{
		// Pausing keeps the timed scare from firing again while the hide plays.
		ravensScareJalbenorTimer.Pause();
		
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(jalbenorInForestSkeleton.state, jalbenorInForestHideAnimation, () => 
		{
			_forestComplete = true;
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(AnimateDarknessComplete, true);
		} );
	}

	/// <summary>
	/// Plaies the raven interactive animation and scare jalbenor if can 
	/// </summary>
	/// <param name="ravenState">Raven state.</param>
	void PlayRavenInteractive( Spine.AnimationState ravenState )
	{
		// Guards against restarting the same raven and against scaring after the character has
		// hidden.
		if ( SpineAnimationUtils.IsAnimationPlayingOnTrack(ravenState, RAVEN_INTERACTIVE_ANIM_NAME, 2) || !CanPlayJalbenorHideAnimation() ) 
			return;

		ravenState.SetAnimation(2, RAVEN_INTERACTIVE_ANIM_NAME, false);
		// The "ispug" event inside the raven animation triggers the hide. The condition is checked
		// again because another raven may have scared the character first.
		SpineAnimationUtils.RegisterAnimationEvent(ravenState, "ispug", () => 
		{
			if (CanPlayJalbenorHideAnimation())
				JalbenorMoveToLabyrinth();
		}, 1);
	}

	/// <summary>
	/// Tests in a fixed order: forest, tent, lake, exit. Only the first overlap found acts, because
	/// each branch returns. Each branch locks dragging and starts a blackout, except the exit,
	/// which loads sub-chapter 1.
	/// </summary>
	void CheckCollision()
	{
		if (_jalbenorCollider.bounds.Intersects(forestCollider.bounds))
		{		                                        
			Debug.Log ("3. Move to Forest");
			SetWasInForest();
			StopJalbenorMovement(true);
			_inForestNow = true;
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate( AnimateDarknessComplete, true );
			return;
		}

		if (_jalbenorCollider.bounds.Intersects(tentCollider.bounds))
		{
			Debug.Log ("3. Move to Tent");
			StopJalbenorMovement(true);
			_inTentNow = true;
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate( AnimateDarknessComplete, true );
			return;
		}

		if (_jalbenorCollider.bounds.Intersects(lakeCollider.bounds))
		{
			Debug.Log ("3. Move to Lake");
			StopJalbenorMovement(true);
			SetWasInLake();
			_inLakeNow = true;
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate( AnimateDarknessComplete, true );
			return;
		}

		if (_jalbenorCollider.bounds.Intersects(exitSceneCollider.bounds))
		{
			Debug.Log ("3. Exit scene");
			StopJalbenorMovement(true);

			// The all-places achievement needs the static flags from every place visit, including
			// visits made before an earlier exit.
			if (_wasInChum && _wasOnForest && _wasOnLake) {
				Native.PlayServices.UnlockAchievement ("ACHIEVEMENT_ID_ALL_PLACES");
			}
            SoundManager.instance.FadeBackgroundMusicVolume( fadeOutParams, fadeOutTime, true );
			// Set before loading, so the next ActivateObject keeps the visit state.
			IN_EXIT_SCENE = true;
			ChaptersManager.LoadSubChapter( 1 );
		}
	}

	/// <summary>
	/// One dream entry: a skeleton and animation, plus the visits it needs and whether it was
	/// watched.
	/// </summary>
	class DreamInTentBubbleAnimation
	{
		string animaton;
		SkeletonAnimation skeleton;
		bool lakeDream;
		bool forestDream;
		public bool isWatched;

		public DreamInTentBubbleAnimation( SkeletonAnimation _skeleton, string _animaton, bool _lakeDream = false, bool _forestDream = false )
		{
			animaton = _animaton;
			skeleton = _skeleton;
			lakeDream = _lakeDream;
			forestDream = _forestDream;
			// Initialize runs once for each entry, so a shared skeleton is initialized twice.
			skeleton.Initialize( false );
		}

		public void SetActive( bool active )
		{
			skeleton.gameObj_Cached.SetActive( active );
		}

		/// <summary>
		/// A visible bubble fades through the shared tweener and loses its completion callbacks. An
		/// inactive one is just kept inactive.
		/// </summary>
		public void HideOrDisable( ref Tweener alphaTweener )
		{
			if( skeleton.gameObj_Cached.activeSelf )
			{
				alphaTweener.TweenValue( ChangeSkeletonAlpha );
				SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate( alphaTweener );
				skeleton.state.ClearOnCompleteEvents();
			}
			else
				skeleton.gameObj_Cached.SetActive( false );
		}

		void ChangeSkeletonAlpha( float progress )
		{
			skeleton.skeleton.a = 1f - progress;
		}

		/// <summary>
		/// Returns false, with no effect, when the dream needs an unvisited place. Otherwise it
		/// shows the bubble at full alpha from frame 0 and plays it with the callback.
		/// </summary>
		public bool PlayAnimation( bool wasInLake, bool wasInForest, Action onBubbleComplete )
		{
			if( (lakeDream && !wasInLake) || (forestDream && !wasInForest) )
				return false;

			SoundManager.instance.PlayStoryBubbleSound();
			skeleton.gameObj_Cached.SetActive( true );
			// Alpha is reset here because an earlier HideOrDisable may have faded this shared
			// skeleton to 0.
			skeleton.skeleton.a = 1f;
			skeleton.skeleton.PoseWithAnimation( animaton, 0f, false );
			SpineAnimationUtils.PlayAnimationWithOnCompleteCallback( skeleton.state, animaton, onBubbleComplete );
			return true;
		}
	}
}
