/*
 * Runs the tree-trunk scene as a state machine. Touches and Spine completion callbacks call
 * SceneStateChanged, which stores the state and raises a flag; Update then runs that state's step
 * once through ProcessGameLogic. The character climbs between trunk positions 1 and 5, and each
 * step plays an "upN-M" or "downN-M" clip on two trunk skeletons. Arrows and a piece bubble offer
 * the next move, and the piece bubble plays one of a cycling set of thought bubbles. Climbing from
 * 5 completes the chapter and descending from 1 reloads it.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class Scene4Controller : SceneObjectBase {
	private enum SCENE_STATES {
		FIRST_ANIMATION,
		SHOW_ARROWS,
		IDLE,
		MOVING_UP,
		MOVING_DOWN,
		THINKS,
		LEAVE_SCENE
	}
	/// <summary>
	/// Set only by ActivateObject and SceneStateChanged, so every change goes through the
	/// _sceneStateChanged flag.
	/// </summary>
	private SCENE_STATES _sceneState;
	
	/// <summary>
	/// Next thought-bubble variant for each direction: 1 to 6 after climbing up, 1 to 3 after
	/// climbing down. ShowSenseBubble advances each one and wraps it back to 1.
	/// </summary>
	private int _currentIdForUpBubble = 1;
	private int _currentIdForDownBubble = 1;
	
	/// <summary>
	/// Direction of the last climb; it chooses which of the two thought-bubble sets ShowSenseBubble
	/// plays.
	/// </summary>
	private bool _moveUp = true;

	[Header("Audio")]
	[AudioResourcesFile]
	public string				backgroundMusicInTheTrunk;
	[SerializeField]
	AnimationCurve				musiInTheTrunkVolumeCurve;
	/// <summary>
	/// Loops the volume curve over one length of the trunk music; it is stopped when the scene is
	/// left or destroyed.
	/// </summary>
	Tweener						musicInTrunkTweener;

	[Header("")]
	public GameObject upArrowGameObject;
	public GameObject downArrowGameObject;
	private SkeletonAnimation _upArrowSkeleton;
	private SpeechBubbleController downArrowSpeechBubbleContr;

	public GameObject needMoveUpBubbleGameObject;
	private SkeletonAnimation _needMoveUpBubbleSkeleton;

	[Header("Jalbenor")]
	public SkeletonAnimation jalbenorSkeleton;
	public GameObject jalbenorInteractive;
	[AudioResourcesFile]
	public string jalbenorInteractiveSound;
	private const string JALBENOR_INTERACTIVE_ANIMATION = "scene4_smekh_stvol";

	public float staticAnimationDelay;
	/// <summary>
	/// Plays the idle "scene4_statika" animation after staticAnimationDelay. IdleState starts it,
	/// and the start of every climb pauses it.
	/// </summary>
	private BaseTimer staticaTimer;

	public SkeletonAnimation trunkBorderSkeleton;
	public SkeletonAnimation trunkBackgroundSkeleton;

	/// <summary>
	/// Raised on each state change. ProcessGameLogic runs one step and clears it, so a step runs
	/// once per change rather than every frame.
	/// </summary>
	private bool _sceneStateChanged = true;
	/// <summary>
	/// Trunk position from 1 (bottom) to 5; it names the climb clips from both ends, e.g. position
	/// 4 gives "up4-5" or "down4-3".
	/// </summary>
	private int _crntPosition = 1;

	public GameObject dreamRavenShipGameObject;
	private SkeletonAnimation _dreamRavenShipSkeleton;
	public SkeletonAnimation _homeBubbleSkeleton;
	public GameObject pieceAroundGameObject;
	private SkeletonAnimation _pieceAroundSkeleton;
	public GameObject forPieceDreamGameObject;
	private SkeletonAnimation _forPieceDreamSkeleton;
	public GameObject dreamFishGameObject;
	private SkeletonAnimation _dreamFishSkeleton;
	private SkeletonAnimation _currentSenseBubbleSkeleton;
	public GameObject ravenAndPieceGameObject;
	private SkeletonAnimation _ravenAndPieceSkeleton;

	public GameObject pieceBubbleGameObject;
	private SkeletonAnimation _pieceBubbleSkeleton;

	[SceneSpeechBubble]
	public SpeechBubbleController upArrowWithTail;

	private Vector3 cameraPosition = new Vector3 (-0.7862135f, -3.240423f, -1);

	void Awake ()
	{
		// Scene 3's exit flag has done its work once the trunk is loaded; only going down sets it again.
		Scene3Controller.IN_EXIT_SCENE = false;

		// The tween spans one length of the trunk clip and loops, and each update value goes to
		// SetBackgroundMusicVolumeWithSoundLvl.
		musicInTrunkTweener = new Tweener (new FadeParamsBase (musiInTheTrunkVolumeCurve), SoundManager.instance.GetClipLengthInSecondsByClipPath (backgroundMusicInTheTrunk), true, Tweener.EAnimationType.LOOP);
		musicInTrunkTweener.AddOnUpdateListener (SoundManager.instance.SetBackgroundMusicVolumeWithSoundLvl);
		MonoWrapperForIUpdatable.Create (musicInTrunkTweener, false, true);
		musicInTrunkTweener.TweenValue (true);
		SoundManager.instance.SetNewBackgroundMusic (backgroundMusicInTheTrunk);

		// Created idle; IdleState starts it once the first climb is done.
		staticaTimer = new BaseTimer (staticAnimationDelay, false, PlayStaticAnimation);

		// The home bubble is initialized here so its animation state exists before sound events
		// are hooked to it.
		_homeBubbleSkeleton.Initialize (false);

		SpineAnimationUtils.PlaySoundEvents (_homeBubbleSkeleton.state);

		_upArrowSkeleton = upArrowGameObject.GetComponent<SkeletonAnimation> ();
		downArrowSpeechBubbleContr = downArrowGameObject.GetComponent<SpeechBubbleController> ();

		_needMoveUpBubbleSkeleton = needMoveUpBubbleGameObject.GetComponent<SkeletonAnimation> ();

		_dreamRavenShipSkeleton = dreamRavenShipGameObject.GetComponent<SkeletonAnimation> ();

		_pieceAroundSkeleton = pieceAroundGameObject.GetComponent<SkeletonAnimation> ();
		_forPieceDreamSkeleton = forPieceDreamGameObject.GetComponent<SkeletonAnimation> ();
		_dreamFishSkeleton = dreamFishGameObject.GetComponent<SkeletonAnimation> ();
		_pieceBubbleSkeleton = pieceBubbleGameObject.GetComponent<SkeletonAnimation> ();
		_ravenAndPieceSkeleton = ravenAndPieceGameObject.GetComponent<SkeletonAnimation> ();

		// Climb clips go on background track 2, so this idle on track 0 keeps running beneath
		// them.
		trunkBackgroundSkeleton.state.SetAnimation (0, "idle", true);
		ActivateObject ();
	}

	void Start(){
		CameraAnimation.instance.SetCameraAnchoredPosition (cameraPosition, false, CameraAnimation.EAncorType.BOTTOM);
	}

	void OnDestroy ()
	{
		musicInTrunkTweener.Stop ();
	}

	/// <summary>
	/// Resets the scene to the bottom position and its opening state; the flag makes the next
	/// Update run FirstAnimationStart.
	/// </summary>
	public override void ActivateObject(){
		gameObject.SetActive (true);
		_crntPosition = 1;
		jalbenorInteractive.SetActive (false);
		_sceneState = SCENE_STATES.FIRST_ANIMATION;
		SetupJalbenor();

		_sceneStateChanged = true;
	}

	private void SetupJalbenor(){
		jalbenorSkeleton.state.SetAnimation (1, "scene4_begin", false);
		jalbenorSkeleton.Update ();
	}

	public void PlayJalbenorInteractive(){
		// The laugh and its sound start only when the laugh is not already playing on track 0, so
		// repeated taps do not restart it.
		if(!SpineAnimationUtils.IsAnimationPlayingOnTrack (jalbenorSkeleton.state, JALBENOR_INTERACTIVE_ANIMATION, 0)){
			jalbenorSkeleton.state.SetAnimation (0, JALBENOR_INTERACTIVE_ANIMATION, false);
			SoundManager.instance.PlaySoundByClipPath (jalbenorInteractiveSound);
		}
	}

	/// <summary>
	/// True from the opening animation until the first climb. It selects the tailed-arrow path in
	/// ShowArrows and HideArrows and keeps IdleState from starting the static timer.
	/// </summary>
	private bool justCameToScene;

	private void FirstAnimationStart() {
		justCameToScene = true;
		jalbenorSkeleton.gameObject.SetActive (true);
		jalbenorSkeleton.state.SetAnimation (1, "scene4_begin", false);
		// Complete fires for any track; the handler unsubscribes on its first call.
		jalbenorSkeleton.state.Complete += FirstAnimationComplete;
	}

	private void FirstAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) 
	{
		jalbenorSkeleton.state.Complete -= FirstAnimationComplete;
		needMoveUpBubbleGameObject.SetActive (true);
		SoundManager.instance.PlayStoryBubbleSound ();
		_needMoveUpBubbleSkeleton.state.SetAnimation (0, "scene4", false);
		SpineAnimationUtils.SetCallbackAfterAnimationComplete(_needMoveUpBubbleSkeleton.state, "scene4", () => {
			needMoveUpBubbleGameObject.SetActive (false);
			SceneStateChanged(SCENE_STATES.SHOW_ARROWS);
		});
	}

	/// <summary>
	/// On the first visit the tailed up arrow plays show then idle, and IDLE follows its idle
	/// completion. On later visits the plain up arrow and the piece bubble fade in, and IDLE
	/// follows the up arrow's fade_in.
	/// </summary>
	private void ShowArrows() {
		SoundManager.instance.PlayInteractiveBubblesSound_Group ();

		downArrowSpeechBubbleContr.PlayShowAnimation();

		if (justCameToScene) {
			upArrowWithTail.PlayShowThenIdleAnimations ();
			pieceBubbleGameObject.SetActive (false);

			SpineAnimationUtils.SetCallbackAfterAnimationComplete (upArrowWithTail.animationState, upArrowWithTail.idleAnim, () => {
				if(downArrowGameObject.activeSelf){
					downArrowSpeechBubbleContr.PlayIdleAnimation ();
				}
				SceneStateChanged (SCENE_STATES.IDLE);
			});
		}
		else{
			upArrowGameObject.SetActive (true);
			SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (_upArrowSkeleton.state, "fade_in", FirstShowUpArrowFadeInComplete, 0);
			
			pieceBubbleGameObject.SetActive (true);
			SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (_pieceBubbleSkeleton.state, "fade_in", ShipPieceFadeInComplete, 0);
		}
	}

	void ShipPieceFadeInComplete(){
		_pieceBubbleSkeleton.state.SetAnimation (0, "idle", true);
	}
	
	void FirstShowUpArrowFadeInComplete(){
		if(downArrowGameObject.activeSelf){
			downArrowSpeechBubbleContr.PlayIdleAnimation ();
		}
		_upArrowSkeleton.state.SetAnimation (0, "idle", true);
		SceneStateChanged(SCENE_STATES.IDLE);
	}

	/// <summary>
	/// Fades out whatever is visible. ShowSenseBubble runs only from the piece bubble's fade_out
	/// completion, so if that bubble is inactive the scene stays in THINKS.
	/// </summary>
	private void StartShowSenseBubble() {
		if(upArrowGameObject.activeSelf){
			_upArrowSkeleton.state.SetAnimation (0, "fade_out", false);
		}
		if(downArrowGameObject.activeSelf){
			downArrowSpeechBubbleContr.PlayHideAnimation ();
		}

		if(pieceBubbleGameObject.activeSelf){
			SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (_pieceBubbleSkeleton.state, "fade_out", PieceBubbleFadeOutComplete, 0);
		}
	}

	void PieceBubbleFadeOutComplete() {
		upArrowGameObject.SetActive (false);
		downArrowGameObject.SetActive (false);
		pieceBubbleGameObject.SetActive (false);
		ShowSenseBubble();
	}

	void ShowSenseBubble() {
		// The argument is the trunk position minus two, e.g. 3 at position 5.
		SoundManager.instance.PlayStoryBubbleSound (_crntPosition - 2);
		// Up ids cycle 1 to 6, with 4 and 5 sharing the fish skeleton; down ids cycle 1 to 3, with
		// 2 and 3 sharing the home bubble. E.g. after id 6 plays, the next upward visit plays id
		// 1.
		if (_moveUp) {
			if (_currentIdForUpBubble == 1){
				dreamRavenShipGameObject.SetActive (true);
				_dreamRavenShipSkeleton.state.SetAnimation(0, "son_korabl", false);
				_currentSenseBubbleSkeleton = _dreamRavenShipSkeleton;
			}
			else if (_currentIdForUpBubble == 2){
				forPieceDreamGameObject.SetActive (true);
				_forPieceDreamSkeleton.state.SetAnimation(0, "za_detalyu", false);
				_currentSenseBubbleSkeleton = _forPieceDreamSkeleton;
			}
			else if (_currentIdForUpBubble == 3){
				pieceAroundGameObject.SetActive (true);
				_pieceAroundSkeleton.state.SetAnimation(0, "po_krugu_detal", false);
				_currentSenseBubbleSkeleton = _pieceAroundSkeleton;
			}
			else if (_currentIdForUpBubble == 4){
				dreamFishGameObject.SetActive (true);
				_dreamFishSkeleton.state.SetAnimation(0, "detal_v_vode", false);
				_currentSenseBubbleSkeleton = _dreamFishSkeleton;
			}
			else if (_currentIdForUpBubble == 5){
				dreamFishGameObject.SetActive (true);
				_dreamFishSkeleton.state.SetAnimation(0, "big_fish", false);
				_currentSenseBubbleSkeleton = _dreamFishSkeleton;
			}
			else if (_currentIdForUpBubble == 6){
				ravenAndPieceGameObject.SetActive (true);
				_ravenAndPieceSkeleton.state.SetAnimation(0, "voron_i_detal", false);
				_currentSenseBubbleSkeleton = _ravenAndPieceSkeleton;
			}
			// Subscribed for each bubble shown; the handler removes itself, so subscriptions do
			// not pile up.
			_currentSenseBubbleSkeleton.state.Complete += SenseBubbleAnimationComplete;
			_currentIdForUpBubble++;
			if (_currentIdForUpBubble > 6){
				_currentIdForUpBubble = 1;
			}
		}
		else {
			if (_currentIdForDownBubble == 1){
				dreamRavenShipGameObject.SetActive (true);
				_dreamRavenShipSkeleton.state.SetAnimation(0, "grust", false);
				_currentSenseBubbleSkeleton = _dreamRavenShipSkeleton;
			}
			else if (_currentIdForDownBubble == 2){
				_homeBubbleSkeleton.gameObj_Cached.SetActive (true);
				_homeBubbleSkeleton.state.SetAnimation(0, "son_ne_priletel", false);
				_currentSenseBubbleSkeleton = _homeBubbleSkeleton;
			}
			else if (_currentIdForDownBubble == 3){
				_homeBubbleSkeleton.gameObj_Cached.SetActive (true);
				_homeBubbleSkeleton.state.SetAnimation(0, "v_zemle", false);
				_currentSenseBubbleSkeleton = _homeBubbleSkeleton;
			}
			_currentSenseBubbleSkeleton.state.Complete += SenseBubbleAnimationComplete;
			_currentIdForDownBubble++;
			if (_currentIdForDownBubble > 3){
				_currentIdForDownBubble = 1;
			}
		}
	}
	
	/// <summary>
	/// Hides the bubble and offers the arrows again; the move to SHOW_ARROWS is accepted because
	/// THINKS is the current state.
	/// </summary>
	private void SenseBubbleAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
		_currentSenseBubbleSkeleton.state.Complete -= SenseBubbleAnimationComplete;
		_currentSenseBubbleSkeleton.gameObject.SetActive (false);
		SceneStateChanged(SCENE_STATES.SHOW_ARROWS);
	}

	// Moves up and down
	private void JalbenorMoveUp() {
		// Pausing keeps the static animation from starting in mid-climb.
		staticaTimer.Pause ();
		jalbenorInteractive.SetActive (false);

		// Climbing from the top position ends the chapter instead of playing a clip.
		if (_crntPosition == 5) {
			musicInTrunkTweener.Stop ();
			ChaptersManager.ChapterComplete (true);
			return;
		}

		// On the first climb, JalbenorBeginClimb has already hidden the arrows.
		if (justCameToScene) {
			justCameToScene = false;
		} 
		else {
			HideArrows ();
		}

		// E.g. position 2 builds "up2-3", and the position is then raised to 3 below.
		string up = "up" + _crntPosition + "-" + (_crntPosition + 1);
		
		Debug.Log ("4. New animation up: " + up);

		trunkBorderSkeleton.state.SetAnimation (0, up, false);
		trunkBackgroundSkeleton.state.SetAnimation (2, up, false);
		trunkBorderSkeleton.state.Complete += TrunkUpAnimationComplete;
		
		// The climbing loop runs on track 1 until the trunk clip ends and the stop animation
		// replaces it.
		jalbenorSkeleton.state.SetAnimation (1, "scene4_lezet", true);

		_crntPosition++;
		_moveUp = true;
	}
	
	/// <summary>
	/// First-visit climb. It hides the arrows, including the tailed one while justCameToScene is
	/// still true, plays begin_fin and then ready, and then enters MOVING_UP. JalbenorMoveUp then
	/// clears the flag without hiding the arrows again.
	/// </summary>
	private void JalbenorBeginClimb() {
		HideArrows ();
		jalbenorSkeleton.state.SetAnimation (1, "scene4_begin_fin", false);
		jalbenorSkeleton.state.AddAnimation (1, "scene4_ready", false, 0);
		JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (jalbenorSkeleton.state, "scene4_ready", () => {
			SceneStateChanged (SCENE_STATES.MOVING_UP);
		});
		
	}

	/// <summary>
	/// The up arrow and the piece bubble are deactivated when their fade_out completes; the down
	/// arrow is only asked to hide.
	/// </summary>
	void HideArrows(){
		if (downArrowGameObject.activeSelf) {
			downArrowSpeechBubbleContr.PlayHideAnimation ();
		}
		if (upArrowGameObject.activeSelf) {
			_upArrowSkeleton.state.SetAnimation (0, "fade_out", false);
			JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (_upArrowSkeleton.state, "fade_out", () => { upArrowGameObject.SetActive (false); });
		}
		if (pieceBubbleGameObject.activeSelf) {
			_pieceBubbleSkeleton.state.SetAnimation (0, "fade_out", false);
			JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (_pieceBubbleSkeleton.state, "fade_out", () => { pieceBubbleGameObject.SetActive (false); });
		}

		if (justCameToScene) {
			upArrowWithTail.PlayHideAnimation ();
		}
	}
	
	/// <summary>
	/// After the trunk clip, the stop animation plays on track 1. Then the interactive object
	/// returns and the arrows are offered again.
	/// </summary>
	private void TrunkUpAnimationComplete (Spine.AnimationState state, int trackIndex, int loopCount) {
		trunkBorderSkeleton.state.Complete -= TrunkUpAnimationComplete;
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (jalbenorSkeleton.state, "scene4_ostanovka", JalbenorMoveUpStopAnimationComplete, 1);
	}
	
	void JalbenorMoveUpStopAnimationComplete(){
		jalbenorInteractive.SetActive (true);
		SceneStateChanged(SCENE_STATES.SHOW_ARROWS);
	}

	private void JalbenorMoveDown() {
		staticaTimer.Pause ();

		HideArrows ();
		// Descending from the bottom leaves the scene: the music stops, and Scene3's exit flag is
		// set before the chapter reloads. Awake clears that flag again.
		if (_crntPosition == 1) {
			musicInTrunkTweener.Stop ();
			Scene3Controller.IN_EXIT_SCENE = true;
			ChaptersManager.ReloadCurrentChapter ();
			return;
		}
		jalbenorInteractive.SetActive (false);
		jalbenorSkeleton.state.SetAnimation (1, "scene4_perekhod_lez_vverh_lez_vniz", false);
		jalbenorSkeleton.state.Complete += StartTrunkAnimationDown;
	}

	private void StartTrunkAnimationDown(Spine.AnimationState state, int trackIndex, int loopCount) {
		jalbenorSkeleton.state.Complete -= StartTrunkAnimationDown;

		// Named from the old position before it is lowered, e.g. 3 builds "down3-2" and leaves the
		// position at 2.
		string down = "down" + _crntPosition + "-" + (_crntPosition - 1);
		
		Debug.Log ("4. New animation down: " + down);
		_crntPosition--;
		_moveUp = false;
		trunkBorderSkeleton.state.SetAnimation (0, down, false);
		trunkBackgroundSkeleton.state.SetAnimation (2, down, false);
		
		jalbenorSkeleton.state.SetAnimation (1, "scene4_lezet_vniz", true);

		trunkBorderSkeleton.state.Complete += TrunkAnimationDownComplete;
	}
	
	private void TrunkAnimationDownComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
		trunkBorderSkeleton.state.Complete -= TrunkAnimationDownComplete;
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (jalbenorSkeleton.state, "scene4_ostanovka_vniz", JalbenorMoveDownStoppingComplete, 1);
	}

	void JalbenorMoveDownStoppingComplete(){
		jalbenorInteractive.SetActive (true);
		SceneStateChanged(SCENE_STATES.SHOW_ARROWS);
	}

	/// <summary>
	/// Also the callback after the static animation, so the timer restarts and the animation
	/// repeats every staticAnimationDelay while idle. The timer is not started on the first visit.
	/// </summary>
	public void IdleState() {
		jalbenorInteractive.SetActive (true);
		if (!justCameToScene) {
			staticaTimer.Start ();
		}
	}

	public void PlayStaticAnimation(){
		// If the laugh is playing on track 0, the timer restarts and the static animation waits
		// another delay.
		if(SpineAnimationUtils.IsAnimationPlayingOnTrack (jalbenorSkeleton.state, JALBENOR_INTERACTIVE_ANIMATION, 0)){
			staticaTimer.Start ();
			return;
		}

		jalbenorInteractive.SetActive (false);
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (jalbenorSkeleton.state, "scene4_statika", IdleState, 1);
	}

	private void SceneStateChanged(SCENE_STATES newState) {
		// Repeated requests for the current state are ignored, so a step cannot be queued twice.
		if (_sceneState == newState) {
			Debug.Log ("4. SceneStateChanged -> new state = old state! -> return");
			return;
		}
		_sceneState = newState;
		Debug.Log ("4. SceneStateChanged -> new state = " + newState);
		_sceneStateChanged = true;
	}
	
	private void ProcessGameLogic() {
		if (!_sceneStateChanged) {
			return;
		}
		
		switch (_sceneState) {
		case SCENE_STATES.FIRST_ANIMATION:
			FirstAnimationStart ();
			break;
		case SCENE_STATES.SHOW_ARROWS:
			ShowArrows ();
			break;
		case SCENE_STATES.MOVING_UP:
			JalbenorMoveUp ();
			break;
		case SCENE_STATES.MOVING_DOWN:
			JalbenorMoveDown ();
			break;
		case SCENE_STATES.IDLE:
			IdleState();
			break;
		case SCENE_STATES.THINKS:
			StartShowSenseBubble ();
			break;
		}
		
		// Cleared after the step, so a state change made synchronously inside a step would not run
		// its own step; the steps here change state only from later callbacks.
		_sceneStateChanged = false;
	}
	
	void Update() {
		// Touches run first, so a state change from a touch is handled in the same frame.
		ProcessTouch ();
		ProcessGameLogic ();
		staticaTimer.Update ();
	}

	RaycastHit2D hit;

	void DoTouch(GameObject obj) {
		// Interactive-tagged objects react in any state; the arrows and the piece bubble respond
		// only in IDLE.
		if(obj.CompareTag ("Interactive")){
			obj.GetComponent<IInteractiveObject> ().OnInteraction ();
		}

		switch(_sceneState) {
		case SCENE_STATES.IDLE:
			if(obj.name.Equals("Up"))
			{
				SceneStateChanged(SCENE_STATES.MOVING_UP);
			}

			// In the first visit the tailed arrow starts the climb through JalbenorBeginClimb rather
			// than straight to MOVING_UP.
			if(obj == upArrowWithTail.gameobjCach)
			{
				JalbenorBeginClimb ();
			}
			else if(obj.name.Equals("Down"))
			{
				SceneStateChanged(SCENE_STATES.MOVING_DOWN);
			}
			else if(obj.name.Equals("PieceBubble"))
			{
				SceneStateChanged(SCENE_STATES.THINKS);
			}
			break;
		}
	}

	void ProcessTouch()
	{
		bool        processed = false;
		
		// A mouse press is handled on button down and returns at once; a touch is handled only
		// when the first touch ends.
		if (Input.GetMouseButtonDown(0))
		{
			hit = JalbenorUtils.Raycast2D ();
			if (hit) {
				DoTouch (hit.transform.gameObject);
				return;
			}
		}

		GameObject  touchedObj = null;
		
		if (Input.touchCount > 0)
		{
			if (Input.GetTouch(0).phase == TouchPhase.Ended)
			{
				hit = JalbenorUtils.Raycast2D ();
				if (hit) {
					touchedObj = hit.transform.gameObject;
					processed = true;
				}
			}
		}
		
		if (processed)
		{
			DoTouch(touchedObj);
			processed = false;
			
			return;
		}
	}
}
