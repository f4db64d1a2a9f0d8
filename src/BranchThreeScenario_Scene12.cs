/*
 * Runs scene 12 on the third branch as a small state machine over
 * scenarioController.activeScenario. ProcessActiveScenario puts the character in the branch idle
 * and shows the bubbles for the part just entered. ProcessBubbleClick matches the clicked object
 * against those bubbles and plays the move or talk animations. When they complete, it either
 * changes the active part or sets new bubbles directly. Three private flags carry progress between
 * parts: talking to the star swaps its hand bubble for the stairs bubble, and using the eye bubble
 * at both the deer point and the left edge unlocks the bush hand bubble. Placing the bush ends
 * with branch 4 being activated.
 */
using System.Collections.Generic;
using UnityEngine;

public class BranchThreeScenario_Scene12 : BaseScenario10_17Controller
{
	//chapter objects:
	[SceneSkeleton(childOfThisObject = true)]
	public Spine.Unity.SkeletonAnimation star_ThirdBranch;

	/// <summary>
	/// Loops idles on tracks 0 and 1 from Init. Later, track 0 plays "roga_lestniza", whose
	/// "12_lesenka" event starts the climb, and then returns to "idle".
	/// </summary>
	[SceneSkeleton(childOfThisObject = true)]
	public Spine.Unity.SkeletonAnimation deer1;
	[SceneSkeleton(childOfThisObject = true)]
	public Spine.Unity.SkeletonAnimation deer2;
	[SceneSkeleton(childOfThisObject = true)]
	public Spine.Unity.SkeletonAnimation deer3;
	[SceneSkeleton(childOfThisObject = true)]
	public Spine.Unity.SkeletonAnimation bigFishInteractive;

	/// <summary>
	/// Hidden while STANDING_NEAR_DEERS_WITH_BUSH is active and shown again only when deer1
	/// completes "roga_lestniza".
	/// </summary>
	public GameObject deer1Interactive;

	//also chapter load properties:
	[Header("Load chapter properties: ")]
	[SerializeField]
	private string cameraAnimationName;
	[SerializeField]
	private string manAnimation;

	//Chapter private:
	private bool eyeBubbleClickedAtTheLeftEdgeOfTheTree;
	/// <summary>
	/// Set at the deer point as soon as the bubbles are hidden, before "lestniza_roga" plays.
	/// </summary>
	private bool eyeBubbleClickedAtPoint4;
	/// <summary>
	/// Once true, the star part offers actionStairs where it offered handUpBubble; nothing here
	/// sets it back to false.
	/// </summary>
	private bool alreadyTalkedWithStar_Branch3;

	public override void Init(SceneController scenarioControllerVal)
	{
		// Returns early when inited is already true, so the sound-event hooks and looping idles
		// below are not registered twice.
		if (inited)
		{
			return;
		}

		base.Init(scenarioControllerVal);

		SpineAnimationUtils.PlaySoundEvents(scenarioController.deersBubble.animationState);
		SpineAnimationUtils.PlaySoundEvents(star_ThirdBranch.state);
		// Looping animations are stacked on separate tracks so they play together. Track 3 on the
		// star is kept free for the one-shot looks and replies used later.
		deer1.state.SetAnimation(0, "idle", true);
		deer1.state.SetAnimation(1, "idle_vraschenie", true);

		deer2.state.SetAnimation(0, "idle", true);

		deer3.state.SetAnimation(0, "idle", true);

		SpineAnimationUtils.PlaySoundEvents(deer1.state);
		SpineAnimationUtils.PlaySoundEvents(deer2.state);
		SpineAnimationUtils.PlaySoundEvents(deer3.state);

		bigFishInteractive.state.SetAnimation(1, "fish_swim", true);
		star_ThirdBranch.state.SetAnimation(0, "idle", true);
		star_ThirdBranch.state.SetAnimation(1, "idle_vraschenie", true);
		star_ThirdBranch.state.SetAnimation(2, "morgaet", true);

		// The distance-based sound component is optional; when present it is tied to the character
		// in the rocket.
		var playSoundComp = star_ThirdBranch.GetComponent<PlaySoundAccordingToDistance>();
		if (playSoundComp != null)
		{
			playSoundComp.Init(scenarioController.manInRocket);
		}
	}

	public override void SetupSceneForChapter()
	{
		// Snaps the camera and the character to the chapter's entry pose without playing the
		// transitions.
		CameraAnimation.instance.SetCamereToAnimationStartOrEnd(cameraAnimationName, true);
		SpineAnimationUtils.SetAnimationToEnd(scenarioController.manInRocket, manAnimation, mainTrackIdxForAnims);

		// The z position and the first active part are applied from the coroutine, after
		// ActivateScenario below has already run in this frame.
		StartCoroutine(ExecuteNextFrame());

		ActivateScenario();
	}

	System.Collections.IEnumerator ExecuteNextFrame()
	{
		// Resumes at the end of the current frame, after the rest of SetupSceneForChapter has
		// returned.
		yield return new WaitForEndOfFrame();

		Utility.SetZLocalPos(mainCharacterTransf, 17f);

		// Every entry into this chapter through SetupSceneForChapter starts from this part.
		scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_THIRD_BRANCH);
	}
	/// <summary>
	/// Shared idle for the parts of this branch: the controller's base idle, then "12_idle_kust"
	/// looped on track 3 over it. Track 3 is cleared before "12_sorval_kust" plays.
	/// </summary>
	private void SetIdleInThirdBranchForMainCharacter()
	{
		scenarioController.SetIdleStateForMainCharacter();

		mainCharacterAnimState.SetAnimation(3, "12_idle_kust", true);
	}

	public override void ProcessActiveScenario()
	{
		// Each case sets up the part just entered. Any part not listed goes to NextLevel, for
		// example JUST_CLIMBED_4Branch, which is set after the ladder climb.
		switch (scenarioController.activeScenario)
		{
			case SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_THIRD_BRANCH:
				SetIdleInThirdBranchForMainCharacter();
				scenarioController.SetLookDirectionForMainCharacter(true);

				scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.leftArrowBubble, scenarioController.rightArrow, scenarioController.bubbleStarClickable });
				break;
			case SceneController.EScenarioPart.STANDING_NEAR_STAR_BRANCH_3:
				SetIdleInThirdBranchForMainCharacter();
				scenarioController.SetLookDirectionForMainCharacter(true);

				// The star turns with "smotrit_vlevo" on track 3 each time this part is entered;
				// the right arrow later plays "smotrit_vpravo" on the same track.
				star_ThirdBranch.state.SetAnimation(3, "smotrit_vlevo", false);
				// The same bubble choice is repeated in the arrowLeftWithTail handler, which comes
				// back here without changing the part, so both places must stay in step.
				if (alreadyTalkedWithStar_Branch3 == false)
				{
					scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.handUpBubble, scenarioController.rightArrow, scenarioController.leftArrowBubble });
				}
				else
				{
					scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.actionStairs, scenarioController.rightArrow, scenarioController.leftArrowBubble });

				}
				break;
			case SceneController.EScenarioPart.STANDING_NEAR_DEERS:
				SetIdleInThirdBranchForMainCharacter();
				scenarioController.SetLookDirectionForMainCharacter(false);

				scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.leftArrowBubble, scenarioController.rightArrow, scenarioController.eyeBubble });
				break;
			case SceneController.EScenarioPart.LEFT_EDGE_OF_THE_THIRD_BRANCH:
				SetIdleInThirdBranchForMainCharacter();
				// The hand bubble appears only after the eye bubble was used both at the deer
				// point and here, in either order; until then the eye bubble is offered again.
				if (eyeBubbleClickedAtPoint4 == true && eyeBubbleClickedAtTheLeftEdgeOfTheTree == true)
				{
					scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.rightArrow, scenarioController.handBubble });
				}
				else
				{
					scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.eyeBubble, scenarioController.rightArrow });
				}
				break;
			case SceneController.EScenarioPart.STANDING_NEAR_DEERS_WITH_BUSH:
				// No idle or facing is set in this part; the interactive deer stays hidden until
				// the ladder animation after the up arrow completes.
				deer1Interactive.SetActive(false);

				scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.upArrowBubble });
				break;
			default:
				scenarioController.NextLevel(true);
				break;
		}
	}

	/// <summary>
	/// Handles one click for the current part only: the clicked object is compared with each
	/// bubble's gameobjCach, and an object that matches no bubble of the current part does nothing.
	/// Most branches hide the bubbles first, so no second click can start while an animation runs,
	/// and act when the animation completes.
	/// </summary>
	public override void ProcessBubbleClick(GameObject clicledObj)
	{
		if (scenarioController.activeScenario == SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_THIRD_BRANCH)
		{
			//Point on star
			if (clicledObj == scenarioController.bubbleStarClickable.gameobjCach)
			{
				// Only the bubbles and facing change here; the part stays
				// JUST_CLIMBED_TO_THE_THIRD_BRANCH.
				PointOnStarClicked();
				scenarioController.SetLookDirectionForMainCharacter(true);

			}
			//Swim left
			else if (clicledObj == scenarioController.leftArrowBubble.gameobjCach)
			{
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("12_to4ka1_4");
				// The part changes only after "12_to4ka1_4" completes.
				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_to4ka1_4", () =>
				{
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.STANDING_NEAR_DEERS);
				});
			}
			//Right arrow
			else if (clicledObj == scenarioController.rightArrow.gameobjCach)
			{
				scenarioController.HideActiveBubbles();

				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("12_to4ka1_2");
				scenarioController.SetLookDirectionForMainCharacter(true);

				// The camera follows the animation of the same name. The move back in
				// STANDING_NEAR_STAR_BRANCH_3 reuses "12_to4ka1_2" with an extra true argument.
				CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "12_to4ka1_2");
				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_to4ka1_2", () =>
				{
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.STANDING_NEAR_STAR_BRANCH_3);
				});
			}
		}
		else if (scenarioController.activeScenario == SceneController.EScenarioPart.STANDING_NEAR_STAR_BRANCH_3)
		{
			//Talk with star
			if (clicledObj == scenarioController.handUpBubble.gameobjCach)
			{
				// Set at the click, so every later visit to this part offers actionStairs instead
				// of handUpBubble.
				alreadyTalkedWithStar_Branch3 = true;

				scenarioController.HideActiveBubbles();

				// The star's "aga" reply waits for "mne_naverkh" to finish, and only actionStairs
				// is offered after the reply.
				SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "mne_naverkh", () =>
				{
					SetIdleInThirdBranchForMainCharacter();

					SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(star_ThirdBranch.state, "aga", () =>
					{
						scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.actionStairs });
					}, 3);
				});
			}
			//Swim left
			else if (clicledObj == scenarioController.leftArrowBubble.gameobjCach)
			{
				scenarioController.HideActiveBubbles();

				scenarioController.ResetOverridedScale();
				// Unlike the forward move, this sets the main track directly instead of going
				// through PlayAnimationOnMainCharacterAndReturnToIdle.
				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "12_to4ka2_1", false);
				CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "12_to4ka1_2", true);
				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_to4ka2_1", () =>
				{
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_THIRD_BRANCH);
				});
			}
			//Click on right arrow
			else if (clicledObj == scenarioController.rightArrow.gameobjCach)
			{
				scenarioController.HideActiveBubbles();

				scenarioController.ResetOverridedScale();
				star_ThirdBranch.state.SetAnimation(3, "smotrit_vpravo", false);

				CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "12_to4ka2_3");
				// This move has no part of its own. On completion the achievement is evaluated
				// under the animation's name and only arrowLeftWithTail is offered, while
				// activeScenario stays STANDING_NEAR_STAR_BRANCH_3.
				SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "12_to4ka2_3", () =>
				{
					scenarioController.EvaluateAchievement("12_to4ka2_3");

					SetIdleInThirdBranchForMainCharacter();
					scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.arrowLeftWithTail });
				});
			}
			//Stairs
			else if (clicledObj == scenarioController.actionStairs.gameobjCach)
			{
				scenarioController.HideActiveBubbles();
				scenarioController.ResetOverridedScale();

				// "govorit" plays on track 2 alongside "mne_lestnizu". After the star's
				// "12_a_netu" the full star-part bubble set comes back, so the stairs can be asked
				// for again.
				mainCharacterAnimState.SetAnimation(2, "govorit", false);
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("mne_lestnizu");
				scenarioController.SetLookDirectionForMainCharacter(true);
				SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "mne_lestnizu", () =>
				{
					SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(star_ThirdBranch.state, "12_a_netu", () =>
					{
						scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.actionStairs, scenarioController.rightArrow, scenarioController.leftArrowBubble });
					}, 3);
				});
			}
			//Arrow left with tail
			else if (clicledObj == scenarioController.arrowLeftWithTail.gameobjCach)
			{
				scenarioController.HideActiveBubbles();
				scenarioController.ResetOverridedScale();

				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "12_to4ka3_2", false);
				CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "12_to4ka2_3", true);

				SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_to4ka3_2", () =>
				{
					// Repeats the entry setup of STANDING_NEAR_STAR_BRANCH_3 by hand, because the
					// part never changed on the way out.
					star_ThirdBranch.state.SetAnimation(3, "smotrit_vlevo", false);

					SetIdleInThirdBranchForMainCharacter();
					scenarioController.SetLookDirectionForMainCharacter(true);

					if (alreadyTalkedWithStar_Branch3 == false)
					{
						scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.handUpBubble, scenarioController.rightArrow, scenarioController.leftArrowBubble });
					}
					else
					{
						scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.actionStairs, scenarioController.rightArrow, scenarioController.leftArrowBubble });
					}
				});
			}
		}
		else if (scenarioController.activeScenario == SceneController.EScenarioPart.STANDING_NEAR_DEERS)
		{
			//EyeBubble
			if (clicledObj == scenarioController.eyeBubble.gameobjCach)
			{
				// The flag and the deersBubble animation wait for the bubbles to finish hiding.
				// ShowActiveSpeechBubbles then brings back the same set that was hidden.
				scenarioController.HideActiveBubbles(() =>
				{
					eyeBubbleClickedAtPoint4 = true;
					scenarioController.deersBubble.PlayAnimationAndDisable("lestniza_roga", scenarioController.activeScenario.ToString(), false);
					JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(scenarioController.deersBubble.animationState, "lestniza_roga", () =>
					{
						scenarioController.ShowActiveSpeechBubbles();
					});
				});
			}
			//Swim left
			else if (clicledObj == scenarioController.leftArrowBubble.gameobjCach)
			{
				scenarioController.HideActiveBubbles();
				scenarioController.ResetOverridedScale();

				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "12_to4ka4_5", false);
				CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "12_to4ka4_5");
				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_to4ka4_5", () =>
				{
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.LEFT_EDGE_OF_THE_THIRD_BRANCH);
				});
			}
			//Right arrow
			else if (clicledObj == scenarioController.rightArrow.gameobjCach)
			{
				scenarioController.HideActiveBubbles();

				scenarioController.ResetOverridedScale();
				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "12_to4ka4_1", false);

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_to4ka4_1", () =>
				{
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_THIRD_BRANCH);
				});
			}
		}
		else if (scenarioController.activeScenario == SceneController.EScenarioPart.LEFT_EDGE_OF_THE_THIRD_BRANCH)
		{
			//EyeBubble
			if (clicledObj == scenarioController.eyeBubble.gameobjCach)
			{
				scenarioController.HideActiveBubbles(() =>
				{
					scenarioController.deersBubble.PlayAnimationAndDisable("olen_est_kust", scenarioController.activeScenario.ToString(), false);

					JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(scenarioController.deersBubble.animationState, "olen_est_kust", () =>
					{
						// Checked right after it is set. If the deer point was visited first,
						// eyeBubbleClickedAtPoint4 is already true and the hand bubble appears at
						// once; otherwise the same bubbles come back.
						eyeBubbleClickedAtTheLeftEdgeOfTheTree = true;
						if (eyeBubbleClickedAtPoint4 == true && eyeBubbleClickedAtTheLeftEdgeOfTheTree == true)
						{
							scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.rightArrow, scenarioController.handBubble });
						}
						else
						{
							scenarioController.ShowActiveSpeechBubbles();
						}
					});
				});
			}
			//Click on right arrow
			else if (clicledObj == scenarioController.rightArrow.gameobjCach)
			{
				CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "12_to4ka4_5", true);

				scenarioController.HideActiveBubbles();

				scenarioController.ResetOverridedScale();
				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "12_to4ka5_4", false);

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_to4ka5_4", () =>
				{
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.STANDING_NEAR_DEERS);
				});
			}
			//Hand for bush
			else if (clicledObj == scenarioController.handBubble.gameobjCach)
			{
				scenarioController.HideActiveBubbles();

				// Removes the "12_idle_kust" overlay on track 3 before "12_sorval_kust" plays on
				// the main track.
				mainCharacterAnimState.ClearTrack(3);
				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "12_sorval_kust", false);
				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_sorval_kust", () =>
				{
					// arrowRightWithTail is the only way on after picking the bush; the part stays
					// LEFT_EDGE_OF_THE_THIRD_BRANCH until it is used.
					scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] { scenarioController.arrowRightWithTail });
				});

			}
			//arrow right with tail
			else if (clicledObj == scenarioController.arrowRightWithTail.gameobjCach)
			{
				scenarioController.HideActiveBubbles();

				CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "12_to4ka4_5", true);
				scenarioController.ResetOverridedScale();
				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "12_s_kustom", false);
				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_s_kustom", () =>
				{
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.STANDING_NEAR_DEERS_WITH_BUSH);
				});
			}
		}
		else if (scenarioController.activeScenario == SceneController.EScenarioPart.STANDING_NEAR_DEERS_WITH_BUSH)
		{
			//UP arrow
			if (clicledObj == scenarioController.upArrowBubble.gameobjCach)
			{
				scenarioController.HideActiveBubbles();

				scenarioController.ResetOverridedScale();
				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "12_kladet_kust", false);

				SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "12_kladet_kust", () =>
				{
					// The character holds "12_idle_kust2" while deer1 plays "roga_lestniza". The
					// climb waits for that animation's "12_lesenka" event, not for its end.
					mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "12_idle_kust2", true);

					deer1.state.SetAnimation(0, "roga_lestniza", false);
					SpineAnimationUtils.RegisterAnimationEvent(deer1.state, "12_lesenka", () =>
					{
						// On the event, the camera animations named "12_lesenka" play with the
						// character's climb. When the climb completes, branch 4 is activated
						// before switching to JUST_CLIMBED_4Branch, which ProcessActiveScenario
						// sends to NextLevel.
						CameraAnimation.instance.PlayAllCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "12_lesenka", false);
						SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "12_lesenka", () =>
						{
							scenarioController.ActivateBranch(4);
							scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.JUST_CLIMBED_4Branch);
						}, 4);
					}, 1);

					// Runs independently of the climb: deer1 returns to its looping idle and its
					// interactive object is shown again.
					JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(deer1.state, "roga_lestniza", () =>
					{
						deer1Interactive.SetActive(true);
						deer1.state.SetAnimation(0, "idle", true);
					});
                });
			}
		}
	}

	/// <summary>
	/// Used only for the star bubble in JUST_CLIMBED_TO_THE_THIRD_BRANCH.
	/// </summary>
	void PointOnStarClicked()
	{
		scenarioController.HideActiveBubbles();
		scenarioController.PointOnArrowAndReturnBubbles();
	}

}
