/*
 * Loops the same animation on the sun, moon and treasure skeletons, and reports the scene as
 * complete once the sun's animation has finished its second loop.
 */
using System;
using UnityEngine;
using Native;
using Spine;
using Spine.Unity;

public class Scene7_5Contoller : MonoBehaviour {

	[SerializeField]
	private SkeletonAnimation _sunSkeleton;

	[SerializeField]
	private SkeletonAnimation _moonSkeleton;

	[SerializeField]
	private SkeletonAnimation _treasureSkeleton;

	public GameController5_9 gameController;
	private int _quarrelCounter;

	private void Awake(){
		CameraAnimation.instance.SetCameraAnchoredPosition(new Vector3(0, 0, 0), true, CameraAnimation.EAncorType.BOTTOM);
		
		PlayServices.UnlockAchievement("YOUR_ACHIEVEMENT_ID");

		_sunSkeleton.Initialize(false);
		_moonSkeleton.Initialize(false);
		_treasureSkeleton.Initialize(false);
		_sunSkeleton.state.SetAnimation(0, "ssora", true);
		_moonSkeleton.state.SetAnimation(0, "ssora", true);
		_treasureSkeleton.state.SetAnimation(0, "ssora", true);
		_sunSkeleton.state.Complete += QuarellComplete;
	}

	/// <summary>
	/// Complete fires at the end of every loop, so the counter reaches 2 after two full loops of
	/// ssora. The handler then unsubscribes, so later loops do nothing.
	/// </summary>
	private void QuarellComplete(Spine.AnimationState state, int trackIndex, int loopCount){
		
		if(!state.GetCurrent(trackIndex).Animation.Name.Equals("ssora")){
			return;
		}

		_quarrelCounter++;
		if(_quarrelCounter == 2){
			_sunSkeleton.state.Complete -= QuarellComplete;
			Debug.Log ("7-5. Complete");
			gameController.Scene7_5Complete();
		}
	}
}
