/*
 * Runs a scene with three positions: the arrival point, a sun point to the left and a moon point
 * to the right. ProcessActiveScenario shows the bubbles for the current part. ProcessBubbleClick
 * plays the character, camera and sun/moon reactions for a click, and after the character
 * animation completes it switches the active part. Clicking the sun or moon bubble reveals that
 * skeleton once and sets its edge flag. Once both flags are set, the next processing of the
 * arrival part plays the exit into scene 17 instead of offering bubbles.
 */
using UnityEngine;
using Spine.Unity;

public class Branch9Scenario_Scene16 : BaseScenario10_17Controller {
	[SceneSpeechBubble]
	public SpeechBubbleController moonBubble;
	[SceneSpeechBubble]
	public SpeechBubbleController sunBubble;

	[SceneSkeleton (childOfThisObject = true)]
	public SkeletonAnimation sun;
	[SceneSkeleton (childOfThisObject = true)]
	public SkeletonAnimation moon;

	public SpriteColorAnimation sunWindow;
	public SpriteColorAnimation moonWindow;

	/// <summary>
	/// These flags are set the first time the matching skeleton is revealed after its 16_ay
	/// reaction. Until then SunAndMoonLooking leaves that skeleton alone, because Init keeps it
	/// inactive.
	/// </summary>
	private bool sunIsLooking = false;
	private bool moonIsLooking = false;

	/// <summary>
	/// Each flag is set as soon as the sun or moon bubble is clicked, before the reaction finishes.
	/// The flags are read only when BRANCH9_JUST_CAME is processed, so the finale starts only after
	/// the character walks back to the arrival point with both set.
	/// </summary>
	private bool leftEdgeVisited = false;
	private bool rightEdgeVisited = false;

	public override void Init(SceneController scenarioControllerVal)
	{
		// The guard keeps the base setup and the hiding of the skeletons from running again on a
		// repeated Init.
		if (inited) {
			return;
		}

		base.Init(scenarioControllerVal);

		sun.gameObject.SetActive (false);
		moon.gameObject.SetActive (false);
	}

	public override void ProcessActiveScenario()
	{
		switch (scenarioController.activeScenario)
		{
		case SceneController.EScenarioPart.BRANCH9_JUST_CAME:

			scenarioController.SetIdleStateForMainCharacter ();

			// For example, if only the sun bubble was clicked, leftEdgeVisited is true and
			// rightEdgeVisited is false, so the else branch shows the three bubbles again.
			if (leftEdgeVisited && rightEdgeVisited) {
				// The window object stays enabled after its animation, because the callback then
				// places and animates the sun inside it.
				sunWindow.disableObjectAtEnd = false;
				sunWindow.Animate (() => {
				
					// The sun is reset to its parent's local origin in X and Y before
					// podnimaet_geroya_v_ribu plays, so the two skeleton animations line up.
					JalbenorUtils.SetLocalXYToZero(sun.transform);
					sun.state.SetAnimation(0, "podnimaet_geroya_v_ribu", false);
					mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "16_v_ribu", false);

					JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "16_v_ribu", ()=> {
						scenarioController.Activate17Scene();
					});
				}, false);
			}
			else {
				scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.leftArrowBubble, scenarioController.rightArrow, scenarioController.eyeBubble});
			}
			break;

		case SceneController.EScenarioPart.BRANCH9_SUN_POINT2:

			scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.rightArrow, sunBubble});
			break;

		case SceneController.EScenarioPart.BRANCH9_MOON_POINT3:
			
			scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.leftArrowBubble, moonBubble});
			break;

		default:
			// Any part that is not handled here advances to the next level.
			scenarioController.NextLevel (true);
			break;
		}
	}

	public override void ProcessBubbleClick (GameObject clicledObj)
	{
		// Clicks are dispatched by the active part. A bubble that is not handled for that part
		// does nothing.
		if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH9_JUST_CAME) {
			//------------------------------------------------------------	
			if (clicledObj == scenarioController.leftArrowBubble.gameobjCach) {
				
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("16_to4ka1_2", mainTrackIdxForAnims, true);
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("16_to4ka1_2");
				// Head turns are keyed to the move, so 1_2 goes with the walk from the arrival
				// point to the sun point. Only skeletons that have already been revealed turn.
				SunAndMoonLooking("16_sledit_1_2");

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "16_to4ka1_2", ()=> {
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH9_SUN_POINT2);
				});
			} 
			//------------------------------------------------------------
			else if (clicledObj == scenarioController.rightArrow.gameobjCach) {

				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("16_to4ka1_3", mainTrackIdxForAnims, true);
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("16_to4ka1_3");
				SunAndMoonLooking("16_sledit_1_3");

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "16_to4ka1_3", ()=> {
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH9_MOON_POINT3);
				});
			} 
			//------------------------------------------------------------	
			else if (clicledObj == scenarioController.eyeBubble.gameobjCach) {

				scenarioController.HideActiveBubbles();
				// The eye bubble does not change the part. It chains smotrit_vverh into
				// ni4ego_ne_ponimayu and brings the same bubbles back only after the second
				// animation completes.
				scenarioController.StopManBlinking();
				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "smotrit_vverh", false);
				mainCharacterAnimState.AddAnimation(mainTrackIdxForAnims, "ni4ego_ne_ponimayu", false, 0);

				SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "ni4ego_ne_ponimayu", ()=> {
					scenarioController.SetIdleStateForMainCharacter();
					scenarioController.ShowActiveSpeechBubbles();
				});
			} 
		} else if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH9_SUN_POINT2) {
			//------------------------------------------------------------	
			if (clicledObj == sunBubble.gameobjCach) {
				PlayActionNearMoonOrSun (true);
				leftEdgeVisited = true;
			} 
			//------------------------------------------------------------	
			else if (clicledObj == scenarioController.rightArrow.gameobjCach) {
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("16_to4ka2_1", mainTrackIdxForAnims, true);
				SunAndMoonLooking("16_sledit_2_1");
				// The walk back reuses the 16_to4ka1_2 camera animation with the extra true
				// argument. The moon return path pairs with 16_to4ka1_3 in the same way.
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("16_to4ka1_2", true);

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "16_to4ka2_1", ()=> {
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH9_JUST_CAME);
				});
			} 
		} else if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH9_MOON_POINT3) {
			//------------------------------------------------------------	
			if (clicledObj == moonBubble.gameobjCach) {
				PlayActionNearMoonOrSun (false);
				rightEdgeVisited = true;
			}
			//------------------------------------------------------------	
			else if (clicledObj == scenarioController.leftArrowBubble.gameobjCach) {
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("16_to4ka3_1", mainTrackIdxForAnims, true);
				SunAndMoonLooking("16_sledit_3_1");
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("16_to4ka1_3", true);

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "16_to4ka3_1", ()=> {
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH9_JUST_CAME);
				});
			}
		}
	}

	/// <summary>
	/// Hides the bubbles, fires au_solnze or au_luna as a sound event, plays 16_ay and queues
	/// ni4ego_ne_ponimayu to start 5.5 s later. The reveal happens only when 16_ay completes and
	/// only once per skeleton. Repeat clicks replay the character reaction but skip the reveal.
	/// Bubbles come back after ni4ego_ne_ponimayu completes.
	/// </summary>
	private void PlayActionNearMoonOrSun(bool isSun) {

		scenarioController.HideActiveBubbles();

		SpineAnimationUtils.PlaySoundByEventName (mainCharacterAnimState, isSun ? "au_solnze" : "au_luna", 2);
		mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "16_ay", false);
		mainCharacterAnimState.AddAnimation(mainTrackIdxForAnims, "ni4ego_ne_ponimayu", false, 5.5f);

		SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "16_ay", ()=> {

			if (isSun && !sunIsLooking) {
				sunIsLooking = true;
				sun.gameObject.SetActive (true);
				sunWindow.Animate ();

				// Jumping to the end of 16_sledit_1_2 leaves the sun in the pose reached by the
				// 1_2 head turn. That matches the character standing at the sun point. The moon
				// uses the 1_3 pose for the same reason.
				JalbenorAnimationUtils.SetAnimationToEnd (sun, "16_sledit_1_2", 0);
			}

			if (!isSun && !moonIsLooking) {
				moonIsLooking = true;
				moon.gameObject.SetActive (true);
				moonWindow.Animate ();

				JalbenorAnimationUtils.SetAnimationToEnd (moon, "16_sledit_1_3", 0);
			}
		});

		SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "ni4ego_ne_ponimayu", ()=> {
			scenarioController.SetIdleStateForMainCharacter();
			scenarioController.ShowActiveSpeechBubbles();
		});
	}

	/// <summary>
	/// Plays the named head turn on track 0 of each skeleton that has been revealed.
	/// </summary>
	private void SunAndMoonLooking(string lookingAnimation) {
		if (sunIsLooking) {
			sun.state.SetAnimation (0, lookingAnimation, false);
		}
		if (moonIsLooking) {
			moon.state.SetAnimation (0, lookingAnimation, false);
		}
	}
}
