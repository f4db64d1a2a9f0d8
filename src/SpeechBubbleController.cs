/*
 * Drives one speech bubble built from a Spine skeleton, an optional 2D collider and a mesh
 * renderer. It shows the bubble with a fade-in, optionally followed by a looping idle, and hides
 * it with a fade-out that turns the renderer off afterwards. It also moves the bubble between
 * positions named per scenario part. Awake must run before any other call, because it caches the
 * GameObject and Transform those methods use and records the start position that the
 * hide-and-return methods restore.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using AnimationState = Spine.AnimationState;


public class SpeechBubbleController : MonoBehaviour 
{
	public const string BUBBLE_TAG = "Bubble";
	[SerializeField]
	[GetComponentInEditor]
	private SkeletonAnimation skeletonAnim;
	[SerializeField]
	[GetComponentInEditor]
	private Collider2D _collider;
	[SerializeField]
	[GetComponentInEditor]
	private MeshRenderer _renderer;
	public GameObject gameobjCach { get; private set; }
	public bool isActive { get {
			return _renderer.enabled && gameobjCach.activeSelf;
		}
	}
	[SpineAnimation]
	public string fadeInAnimation = "fade_in";
	[SpineAnimation]
	public string fadeOutAnimation = "fade_out";
	[SpineAnimation]
	public string idleAnim = "idle";
	[Tooltip("Animation that was set with editor will be cleared, and skeleton will be updated to the first frame of the fadeInAnimation")]
	public bool prepareFadeInAnimation;
	public PositionAtScenarionPart[] scenarioPositions;
	/// <summary>
	/// Position restored by the two hide-and-return methods; it is set in Awake and replaced
	/// whenever a scenario part's position is applied.
	/// </summary>
	private Vector3 currentPosition;
	private Vector3 tempV3;
	private Transform transf;

	public bool disableAtStart;
	public Spine.Skeleton skeleton { get { return skeletonAnim.skeleton; } }
	public Spine.AnimationState animationState { get { return skeletonAnim.state; } }
	void Awake ()
	{
		GetComponentIfNull<SkeletonAnimation> (ref skeletonAnim);
		GetComponentIfNull<Collider2D> (ref _collider);
		GetComponentIfNull<MeshRenderer> (ref _renderer);
		gameobjCach = gameObject;
		transf = transform;
		if (scenarioPositions != null && scenarioPositions.Length > 0) {
			// When any scenario positions exist, the first one overrides the position set in the
			// scene before it becomes the start position.
			transf.localPosition = scenarioPositions [0].position;
		}
		currentPosition = transf.localPosition;
		if (prepareFadeInAnimation && !string.IsNullOrEmpty (fadeInAnimation)) {
			InitializeSkeleton ();
			// Clearing the tracks, posing at time 0 of the fade-in and then forcing a LateUpdate
			// makes the bubble start drawn in its first fade-in frame instead of the editor-set
			// animation.
			skeletonAnim.state.ClearTracks ();
			skeletonAnim.skeleton.PoseWithAnimation (fadeInAnimation, 0f, false);
			skeletonAnim.LateUpdate ();
		}
		if (disableAtStart) {
			gameobjCach.SetActive (false);
		}
	}

	private void GetComponentIfNull<T> (ref T storeComponentHere) where T : Component
	{
		if (storeComponentHere == null) {
			storeComponentHere = GetComponentInChildren<T> ();
		}
	}

	public void InitializeSkeleton ()
	{
		skeletonAnim.Initialize (false);
	}

	public void SetLocalXYPosition (Vector3 localPos)
	{
		// Keeps the current depth so only x and y change.
		localPos.z = transf.localPosition.z;
		transf.localPosition = localPos;
	}

	public void SetLocalEularAngles(Vector3 angles)
	{
		transf.localEulerAngles = angles;
	}

	public void SetLocalEularAngles(float zAngle)
	{
		tempV3 = transf.localEulerAngles;
		tempV3.z = zAngle;
		transf.localEulerAngles = tempV3;
	}

	public void HideAndShowAtStartPosition ()
	{
		PlayHideAnimation (() => { transf.localPosition = currentPosition; PlayShowThenIdleAnimations(); });
	}

	public void HideAndReturnToStartPosition ()
	{
		PlayHideAnimation (() => { transf.localPosition = currentPosition; });	
	}

	public void SetLocalPositionAtScenarioPart (string scenarioPartName)
	{
		// A null or empty name leaves position, scale and rotation unchanged; this is what the
		// optional scenarioPart parameters below rely on to mean no move.
		if (string.IsNullOrEmpty (scenarioPartName) || scenarioPositions.Length == 0) {
			return;
		}
		for (int i = 0; i < scenarioPositions.Length; i ++) {
			if (scenarioPositions [i].scenarioPartName == scenarioPartName) {
				transf.localPosition = scenarioPositions[i].position;
				tempV3 = transf.localScale;
				// Mirrors through the sign of the x scale while keeping its size: with flipX a
				// scale of 2 becomes -2 and -2 stays -2, and without it -2 becomes 2.
				tempV3.x = scenarioPositions[i].flipX ? -Mathf.Abs(tempV3.x) : Mathf.Abs(tempV3.x);
				transf.localScale = tempV3;
				currentPosition = scenarioPositions[i].position;
				SetLocalEularAngles(scenarioPositions[i].ZAngle);
				break;
			}
		}
	}

	public void PlayIdleAnimationAndDisableNoParams ()
	{
		PlayIdleAnimationAndDisable (null, false);
	}

	public void PlayIdleAnimationAndDisable (string scenarioPart = null, bool clearTracks = false)
	{
		PlayAnimationAndDisable (idleAnim, scenarioPart, clearTracks);
	}

	public void PlayAnimationAndDisable (string animation, string scenarioPart = null, bool clearTracks = false)
	{
		if (clearTracks) {
			animationState.ClearTracks ();
		}
		SetLocalPositionAtScenarioPart (scenarioPart);
		PlayAnimation (animation);
		// The GameObject is deactivated once the given animation completes.
		JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (animationState, animation, () => 
			{ 
				gameobjCach.SetActive(false); });	
	}

	public void PlayShowThenIdleAnimations ()
	{
		PlayShowAnimation(true);
	}

	public void PlayShowAnimation (string scenarioPart = null, bool playIdleAfter = false)
	{
		SetLocalPositionAtScenarioPart (scenarioPart);
		PlayShowAnimation (playIdleAfter);
	}

	public void PlayShowAnimation (Vector3 xyPosition, bool playIdleAfter = false)
	{
		SetLocalXYPosition (xyPosition);
		PlayShowAnimation (playIdleAfter);
	}

	public void PlayShowAnimation (bool playIdleAfter)
	{
		ChangeColliderState(true);
		PlayAnimation (fadeInAnimation);
		if (playIdleAfter) {
			// The idle loop is queued after the fade-in on track 0.
			skeletonAnim.state.AddAnimation (0, idleAnim, true, 0f);
		}

	}

	public void PlayHideAnimation ()
	{
		PlayHideAnimation (null);
	}

	public void PlayHideAnimation (System.Action onAnimationComplete)
	{
		// The collider goes off at once, so the bubble takes no collisions during its fade-out.
		// The renderer goes off only when the fade-out completes, just before the optional
		// callback runs.
		ChangeColliderState(false);
		PlayAnimation (fadeOutAnimation);
		JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (animationState, fadeOutAnimation, 
			() => { _renderer.enabled = false;
				if (onAnimationComplete != null) {
					onAnimationComplete ();
				}
			});	
	}

	public void PlayHideAnimationIfActive ()
	{
		if (_renderer.enabled) {
			PlayHideAnimation ();
		}
	}

	public void PlayIdleAnimation ()
	{
		PlayAnimation (idleAnim, true);
	}

	public void PlayAnimation (string name, bool loop = false, int track = 0)
	{
		// Reactivates the object and the renderer, so a bubble hidden or disabled earlier becomes
		// visible again before its animation is set.
		if (!gameobjCach.activeSelf) {
			gameobjCach.SetActive (true);
		}
		_renderer.enabled = true;
		skeletonAnim.state.SetAnimation (track, name, loop);
	}

	private void ChangeColliderState (bool enabled)
	{
		if (_collider != null) {
			_collider.enabled = enabled;
		}
	}

	[System.Serializable]
	public class PositionAtScenarionPart
	{
		public string scenarioPartName;
		public Vector3 position;
		public float ZAngle;
		public bool flipX;
	}
}
