/*
 * Plays the stuck animation while an idle loops on track 1, then chains camera animations and
 * finally hides the character and starts the scene 9 scenario.
 */
using UnityEngine;
using Spine.Unity;

public class Scene8_5_1Controller : MonoBehaviour {
	
	public Scene9ScenarioController scene_9_Controller;
	public SkeletonAnimation _jalbenorSkeleton;
	
	private void Awake(){
		_jalbenorSkeleton.Initialize(false);

		_jalbenorSkeleton.state.SetAnimation(1, "idle_lunnaya_lodo4ka", true);

		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(_jalbenorSkeleton.state, "scene8_zastryal", JalbenorAnimationComplete);
		SpineAnimationUtils.PlaySoundEvents(_jalbenorSkeleton.state);
		SpineAnimationUtils.RegisterSoundEvent(_jalbenorSkeleton.state, "zvuk", "Shared/", true);

	}

	private void JalbenorAnimationComplete(){

		// Each camera animation starts from the completion callback of the one before; only the
		// last 1-2 run hands over to scene 9.
		CameraAnimation.instance.PlayCameraAnimationByAnimationName("1-2", false, delegate {
			CameraAnimation.instance.PlayCameraAnimationByAnimationName("scene8_zastryal", false, delegate {
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("2-1", false);
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("1-2", true, delegate {
					_jalbenorSkeleton.gameObj_Cached.SetActive(false);
					scene_9_Controller.ActivateScenario();
				});
			});
		});
	}
}
