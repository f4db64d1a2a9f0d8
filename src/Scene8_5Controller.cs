/*
 * Plays a falling scene. Awake swaps the main background for a falling one, starts new music and
 * plays the fall animation once. When it completes, the blackout covers a switch to the next scene
 * object, and this one is destroyed.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class Scene8_5Controller : MonoBehaviour {
	public GameObject jalbenorGameObject;
	private SkeletonAnimation _jalbenorSkeleton;
	public GameObject nextScene;
	public float backgroundSpeed;
	public BackgroundController backgroundWhileFalling;
	
	[AudioResourcesFile]
	public string backgroundClipAfterTree;

	void Awake(){
		BackgroundInstances.mainInstance.ToggleObject(false);
		BackgroundInstances.mainInstance.SetSpeedCoefficient(backgroundSpeed);

		// Points the falling background at the background camera before initializing it and
		// aligning it to that camera.
		backgroundWhileFalling.myCamera = BackgroundInstances.backgroundCamera;
		backgroundWhileFalling.Init();
		backgroundWhileFalling.AlignXYByCamera();

		SoundManager.instance.MixNewBackgroundMusic(backgroundClipAfterTree);

		JalbenorUtils.mainCamera.transform.localPosition = new Vector3(0, 0, 0);
		_jalbenorSkeleton = jalbenorGameObject.GetComponent<SkeletonAnimation>();
		SpineAnimationUtils.PlaySoundEvents(_jalbenorSkeleton.state);
		_jalbenorSkeleton.state.SetAnimation(0, "scene8_dop", false);
		_jalbenorSkeleton.state.Complete += JalbenorFallDownComplete;
	}

	/// <summary>
	/// Complete also fires for other animations on this state, so only the end of scene8_dop goes
	/// on. Unsubscribing first keeps the handler from running twice.
	/// </summary>
	private void JalbenorFallDownComplete(Spine.AnimationState state, int trackIndex, int loop){
		if(!state.GetCurrent(trackIndex).Animation.Name.Equals("scene8_dop")){
			return;
		}
		_jalbenorSkeleton.state.Complete -= JalbenorFallDownComplete;

		SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate (delegate {
			// Deactivated before Destroy so the object is hidden at once, since Destroy only takes
			// effect at the end of the frame.
			gameObject.SetActive (false);
			nextScene.SetActive (true);
			BackgroundInstances.mainInstance.ToggleObject (true);
			Destroy (gameObject);
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate (null, false);
		});

	}

}
