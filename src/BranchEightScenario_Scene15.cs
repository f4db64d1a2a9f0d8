/*
 * Runs a scene with four positions on a branch, linked by arrow bubbles, with action bubbles at
 * each point. Init starts the looping idle tracks on both stars, the ermine and objectsOnTree, and
 * hides star4's lodka slots. At NEAR_STARS, handUpBubble starts a chained star sequence that ends
 * with a gear bubble. The gear bubble leads to an up arrow, whose climb swaps the music and hands
 * control to BRANCH9_JUST_CAME. Alongside this, an ermine hides in a hole when the character goes
 * to the left edge and shows its snoot after a timer. HideErmineInHole picks how to bring it back
 * out, and Update must advance the timer every frame.
 */
using UnityEngine;
using Spine.Unity;

public class BranchEightScenario_Scene15 : BaseScenario10_17Controller {
	[SceneSkeleton (childOfThisObject = true)]
	public SkeletonAnimation star3;
	[SceneSkeleton (childOfThisObject = true)]
	public SkeletonAnimation star4;
	[SceneSkeleton (childOfThisObject = true)]
	public SkeletonAnimation ermine;

	public GameObject ermineInHoleInteractiveCollider;
	public GameObject ermineOnTreeEdgeInteractiveCollider;

	/// <summary>
	/// A 2-second timer. It is started when v_noru completes and calls ShowErmineSnootInHole when
	/// it fires.
	/// </summary>
	private BaseTimer ermineWaitToShowInHoleTimer;
	/// <summary>
	/// Set when the character leaves the left edge while morda_action is still playing on track 1.
	/// The next ShowErmineSnootInHole consumes the flag and plays morda_action on track 0 instead
	/// of showing the snoot again.
	/// </summary>
	private bool dontShowErmineAfterInteractive;

	[SerializeField]
	[AudioResourcesFile]
	string fluteBackgroundMusic;
	/// <summary>
	/// Used as the fade length when the brosok_krishki_sound event fades the background volume
	/// linearly from 1 to 0.
	/// </summary>
	[SerializeField]
	float fadeOutMusicTime;
	/// <summary>
	/// Used as the fade length when fleita_music brings in fluteBackgroundMusic, with the volume
	/// curve rising linearly from 0 to 1.
	/// </summary>
	[SerializeField]
	float fadeInFluteTime;

	public override void Init(SceneController scenarioControllerVal)
	{
		if (inited) {
			return;
		}

		base.Init(scenarioControllerVal);

		ermineInHoleInteractiveCollider.SetActive (false);
		ermineOnTreeEdgeInteractiveCollider.SetActive (true);

		ermineWaitToShowInHoleTimer = new BaseTimer (2.0f, false, ShowErmineSnootInHole);

		// The skeleton is initialized first so its slots exist. Nulling the five lodka attachments
		// hides them until an animation assigns them again.
		star4.Initialize(false);
		star4.skeleton.FindSlot("lodka").Attachment = null;
		star4.skeleton.FindSlot("lodka_veslo").Attachment = null;
		star4.skeleton.FindSlot("lodka_ogon1").Attachment = null;
		star4.skeleton.FindSlot("lodka_ogon2").Attachment = null;
		star4.skeleton.FindSlot("lodka_ogon3").Attachment = null;

		//---------------------

		SpineAnimationUtils.PlaySoundEvents (ermine.state);
		ermine.state.SetAnimation (0, "idle", true);

		// Track 1 of objectsOnTree holds this idle loop. The climb sequence later clears it and
		// replaces it.
		scenarioController.objectsOnTree.state.SetAnimation (1, "15_idle_ka4eli", true);

		// star3 runs four looping tracks at once. Later steps override track 3 with a head turn,
		// track 1 with 15_net and track 0 with the climb animations.
		star3.state.SetAnimation (0, "15_idle_ka4eli", true);
		star3.state.SetAnimation (1, "morgaet", true);
		star3.state.SetAnimation (2, "idle_vraschenie", true);
		star3.state.SetAnimation (3, "15_idle_na_zvezdu", true);

		star4.state.SetAnimation (0, "15_idle_ka4eli", true);
		star4.state.SetAnimation (1, "morgaet", true);
		star4.state.SetAnimation (2, "idle_vraschenie", true);

		SpineAnimationUtils.PlaySoundEvents (star3.state);
		SpineAnimationUtils.PlaySoundEvents (star4.state);

		// The distance sound is optional. It is tied to manInRocket only on stars that carry the
		// component.
		PlaySoundAccordingToDistance star3DistanceSound = star3.GetComponent<PlaySoundAccordingToDistance> ();
		if (star3DistanceSound != null) {
			star3DistanceSound.Init (scenarioController.manInRocket);
		}
		
		PlaySoundAccordingToDistance star4DistanceSound = star4.GetComponent<PlaySoundAccordingToDistance> ();
		if (star4DistanceSound != null) {
			star4DistanceSound.Init (scenarioController.manInRocket);
		}
	}

	public override void ProcessActiveScenario()
	{
		switch (scenarioController.activeScenario)
		{
		case SceneController.EScenarioPart.BRANCH8_JUST_CAME:

			scenarioController.SetLookDirectionForMainCharacter (false, true);
			scenarioController.SetIdleStateForMainCharacter ();

			scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.leftArrowBubble, scenarioController.bubbleStarClickable});
			break;

		case SceneController.EScenarioPart.BRANCH8_POINT2:

			scenarioController.SetLookDirectionForMainCharacter (false, true);
			// Z is 16 at POINT2. The walk to NEAR_STARS drops it to 13 on the z event, and the
			// walk back raises it to 16 again.
			JalbenorUtils.SetZLocalPos (mainCharacterTransf, 16f);

			scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.leftArrowBubble, scenarioController.rightArrow, scenarioController.handBubble});
			break;

		case SceneController.EScenarioPart.BRANCH8_NEAR_STARS:
			
			SpineAnimationUtils.SetCallbackAtAnimationStart (star3.state, "15_idle_ka4eli", () => {
				Debug.LogError("Start");
			}, true);

			scenarioController.SetLookDirectionForMainCharacter (false, true);
			scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.leftArrowBubble, scenarioController.rightArrow, scenarioController.handUpBubble});
			break;

		case SceneController.EScenarioPart.BRANCH8_LEFT_EDGE:
			// The left edge offers only the tailed right arrow back.
			scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.arrowRightWithTail});
			break;

		default:
			scenarioController.NextLevel (true);
			break;
		}
	}

	public override void ProcessBubbleClick (GameObject clicledObj)
	{
		if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH8_JUST_CAME) {
			//------------------------------------------------------------	
			if (clicledObj == scenarioController.bubbleStarClickable.gameobjCach) {
			
				scenarioController.ResetOverridedScale();
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("von_ona", mainTrackIdxForAnims, true);
				scenarioController.SetLookDirectionForMainCharacter (false, true);

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "von_ona", ()=> {
					scenarioController.ShowActiveSpeechBubbles();
				});
			} 
			//------------------------------------------------------------	
			else if (clicledObj == scenarioController.leftArrowBubble.gameobjCach) {

				scenarioController.ResetOverridedScale();
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("15_to4ka1_2", mainTrackIdxForAnims, true);
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("15_to4ka1_2");

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "15_to4ka1_2", ()=> {
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH8_POINT2);
				});
			}
		} 
		else if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH8_POINT2) {
			//------------------------------------------------------------
			if (clicledObj == scenarioController.handBubble.gameobjCach) {

				scenarioController.ResetOverridedScale();
				scenarioController.HideActiveBubbles();
				mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "15_potrogal", false);
				mainCharacterAnimState.AddAnimation(mainTrackIdxForAnims, "ni4ego_ne_ponimayu", false, 0);
				// objectsOnTree plays 15_potrogal on its track 2 in parallel with the character.
				scenarioController.objectsOnTree.state.SetAnimation (2, "15_potrogal", false);

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "ni4ego_ne_ponimayu", ()=> {
					scenarioController.SetIdleStateForMainCharacter();
					scenarioController.ShowActiveSpeechBubbles();
				});
			} 
			//------------------------------------------------------------
			else if (clicledObj == scenarioController.leftArrowBubble.gameobjCach) {
			
				scenarioController.ResetOverridedScale();
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("15_to4ka2_3", mainTrackIdxForAnims, true);

				JalbenorAnimationUtils.RegisterAnimationEvent (mainCharacterAnimState, "z", () => {
					JalbenorUtils.SetZLocalPos(mainCharacterTransf, 13f);
				}, 1);

				CameraAnimation.instance.PlayCameraAnimationByAnimationName("15_to4ka2_3");

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "15_to4ka2_3", ()=> {
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH8_NEAR_STARS);
				});
			} 
			//------------------------------------------------------------
			else if (clicledObj == scenarioController.rightArrow.gameobjCach) {

				scenarioController.ResetOverridedScale();
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("15_to4ka2_1", mainTrackIdxForAnims, true);
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("15_to4ka1_2", true);

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "15_to4ka2_1", ()=> {
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH8_JUST_CAME);
				});
			}
		} 
		else if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH8_NEAR_STARS) {
			//------------------------------------------------------------
			if (clicledObj == scenarioController.handUpBubble.gameobjCach) {
				
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("mne_naverkh", mainTrackIdxForAnims, true);
				scenarioController.SetLookDirectionForMainCharacter (false, true);
				// star3's head turn goes on track 3, so its other idle tracks keep running.
				star3.state.SetAnimation (3, "15_povorot_golovi", false);

				// The chain advances only on events and completions. First, star4's 15_s_ka4elei
				// event starts that animation on star4 and moves it to Z 18. Next, star4's
				// 15_ostanovka_ka4elei event clears objectsOnTree track 1 and starts star3's
				// version at Z 18. When star3's version completes, 15_start plays on star3, then
				// on star4, then on the character at Z 16. Finally the gear bubble is shown while
				// the part stays NEAR_STARS.
				SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "mne_naverkh", ()=> {

					SpineAnimationUtils.RegisterAnimationEvent(star4.state, "15_s_ka4elei", () => {
						star4.state.SetAnimation(0, "15_s_ka4elei", false);
						JalbenorUtils.SetZLocalPos(star4.transform, 18f);	
					
						SpineAnimationUtils.RegisterAnimationEvent(star4.state, "15_ostanovka_ka4elei", () => {
							scenarioController.objectsOnTree.state.ClearTrack(1);
							star3.state.SetAnimation(0, "15_s_ka4elei", false);
							JalbenorUtils.SetZLocalPos(star3.transform, 18f);
						}, 1);

						SpineAnimationUtils.SetCallbackAfterAnimationComplete(star3.state, "15_s_ka4elei", ()=> {

							SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(star3.state, "15_start", ()=> {					
								SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(star4.state, "15_start", ()=> {

									JalbenorUtils.SetZLocalPos(mainCharacterTransf, 16f);
									scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("15_start", mainTrackIdxForAnims, true);
									SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "15_start", ()=> {
										scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.gearBubble});
									});
								}, 0);
							}, 0);
						});
					}, 1);
				});
			} 
			//------------------------------------------------------------
			else if (clicledObj == scenarioController.leftArrowBubble.gameobjCach) {
			
				scenarioController.ResetOverridedScale();
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("15_to4ka3_4", mainTrackIdxForAnims, true);
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("15_to4ka3_4");

				// The gornostai event in the walk sends the ermine into its hole partway through
				// the move.
				SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, "gornostai", ErmineMoveToHole, 1);
			
				SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "15_to4ka3_4", ()=> {

					// The achievement is checked before the part switches to BRANCH8_LEFT_EDGE.
					scenarioController.EvaluateAchievement("15_to4ka3_4");
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH8_LEFT_EDGE);
				});
			} 
			//------------------------------------------------------------
			else if (clicledObj == scenarioController.rightArrow.gameobjCach) {

				scenarioController.ResetOverridedScale();
				scenarioController.HideActiveBubbles();

				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("15_to4ka3_2", mainTrackIdxForAnims, true);
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("15_to4ka2_3", true);

				JalbenorAnimationUtils.RegisterAnimationEvent (mainCharacterAnimState, "z", () => {
					JalbenorUtils.SetZLocalPos(mainCharacterTransf, 16f);
				}, 1);

				JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "15_to4ka3_2", ()=> {
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH8_POINT2);
				});
			}
			//------------------------------------------------------------
			else if (clicledObj == scenarioController.gearBubble.gameobjCach) {
				scenarioController.HideActiveBubbles();

				// govorit plays on track 2 while rasskaz plays on the main track. star3 answers
				// only after rasskaz completes.
				mainCharacterAnimState.SetAnimation(2, "govorit", false);

				SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "rasskaz", ()=> {
					// 15_net temporarily replaces the looping morgaet on star3's track 1, and
					// morgaet is restored when it completes.
					star3.state.SetAnimation(1, "15_net", false);

					SpineAnimationUtils.SetCallbackAfterAnimationComplete(star3.state, "15_net", ()=> {
						star3.state.SetAnimation(1, "morgaet", true);
						scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("vzyal", mainTrackIdxForAnims, true);

						SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "vzyal", ()=> {
							scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.upArrowBubble});
						});
					});
				}, mainTrackIdxForAnims);
			} 
			//------------------------------------------------------------
			else if (clicledObj == scenarioController.upArrowBubble.gameobjCach) {
				
				scenarioController.HideActiveBubbles();
				// Starts the climb on star3 track 0. The brosok_krishki_sound event on
				// objectsOnTree fades out the music. star3's 15_ka4eli_vverh event starts the same
				// animation on the character, star4 and objectsOnTree track 1. When the character
				// finishes, a camera move runs, and its callback switches the part to
				// BRANCH9_JUST_CAME, which hands control to the next scene's handlers.
				star3.state.SetAnimation(0, "15_ka4eli_vverh", false);

				SpineAnimationUtils.RegisterAnimationEvent(scenarioController.objectsOnTree.state, "brosok_krishki_sound", ()=> {
					SoundManager.instance.FadeBackgroundMusicVolume (AnimationCurve.Linear (0, 1.0f, 1.0f, 0), fadeOutMusicTime);
				}, 1);

				SpineAnimationUtils.RegisterAnimationEvent(star3.state, "15_ka4eli_vverh", ()=> {
					mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "15_ka4eli_vverh", false);
					star4.state.SetAnimation(0, "15_ka4eli_vverh", false);
					scenarioController.objectsOnTree.state.SetAnimation(1, "15_ka4eli_vverh", false);

					SpineAnimationUtils.SetCallbackAfterAnimationComplete(star4.state, "15_ka4eli_vverh", ()=> {
						star4.gameObj_Cached.SetActive(false);
					});

					SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "15_ka4eli_vverh", ()=> {
						CameraAnimation.instance.PlayCameraAnimationByAnimationName("15_ka4eli_vverh", false, ()=> {
							scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH9_JUST_CAME);
						});
					});
				}, 1);

				// This callback is registered before star4 starts 15_ka4eli_vverh. When star4
				// completes it, star3 plays 15_dudo4ka, fades in the flute music on fleita_music,
				// then loops 15_idle_dudo4ka.
				SpineAnimationUtils.SetCallbackAfterAnimationComplete(star4.state, "15_ka4eli_vverh", ()=> {
					star3.state.SetAnimation(0, "15_dudo4ka", false);

					SpineAnimationUtils.RegisterAnimationEvent(star3.state, "fleita_music", ()=> {
						SoundManager.instance.SetNewBackgroundMusic (fluteBackgroundMusic, AnimationCurve.Linear (0, 0, 1.0f, 1.0f), fadeInFluteTime);
					}, 1);				

					star3.state.AddAnimation(0, "15_idle_dudo4ka", true, 0);
				});
			}
		}
		else if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH8_LEFT_EDGE) {

			//------------------------------------------------------------
			if (clicledObj == scenarioController.arrowRightWithTail.gameobjCach) {
				
				scenarioController.HideActiveBubbles();
				scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle("15_to4ka4_3", mainTrackIdxForAnims, true);

				// HideErmineInHole(false) runs first to stop whatever the hole state is doing. The
				// gornostai2 event later brings the ermine back to the branch edge.
				SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, "gornostai2", ErmineMoveFromHoleToBranchEdge, 1);
				HideErmineInHole(false);
				CameraAnimation.instance.PlayCameraAnimationByAnimationName("15_to4ka3_4", true);

				SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "15_to4ka4_3", ()=> {
					scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH8_NEAR_STARS);
				});
			}
		}
	}

	void Update() {
		// Without this per-frame tick the timer never fires, and the snoot never appears.
		ermineWaitToShowInHoleTimer.Update ();
	}

	//это когда гостя дошёл до левого края под звездой и достал горностая
	private void ErmineMoveToHole() {

		// The edge collider goes off so the absent ermine cannot be clicked. The timer starts only
		// when v_noru on track 0 completes.
		ermineOnTreeEdgeInteractiveCollider.SetActive (false);
		ermine.state.ClearTracks ();
		//будет вызван по окончании анимации v_noru
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (ermine.state, "v_noru", ermineWaitToShowInHoleTimer.Start, 0);
	}

	private void ErmineMoveFromHoleToBranchEdge() {

		// iz_nori plays on track 1. After it completes, the idle loop returns on track 0 and the
		// edge collider is re-enabled.
		SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (ermine.state, "iz_nori", ()=> {
			ermine.state.SetAnimation(0, "idle", true);
			ermineOnTreeEdgeInteractiveCollider.SetActive (true);
		}, 1);
	}

	/// <summary>
	/// Called both by the timer and by morda_action completing after a click, so clicks keep
	/// cycling the ermine from action back to snoot. The hole collider is enabled only after morda
	/// completes, and morda_idle then loops on track 1.
	/// </summary>
	private void ShowErmineSnootInHole() {
		if (dontShowErmineAfterInteractive) {
			dontShowErmineAfterInteractive = false;
			ermine.state.ClearTracks ();
			ermine.state.SetAnimation (0, "morda_action", false);

		} else {
			ermine.state.SetAnimation(0, "idle", true);
			SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (ermine.state, "morda", ()=> {
				ermineInHoleInteractiveCollider.SetActive (true);
			}, 1);

			ermine.state.AddAnimation (1, "morda_idle", true, 0);
		}
	}

	/// <summary>
	/// Entry point for a click on the ermine in the hole. It plays the action and then shows the
	/// snoot again.
	/// </summary>
	public void ErmineInHoleInteractive() {
		HideErmineInHole (true);
	}

	/// <summary>
	/// Handles leaving with the interactive flag false, checked in order. If the timer is still
	/// counting, it is paused so the snoot stays hidden. If v_noru is still playing on track 0, the
	/// method returns. If morda_action is playing on track 1, the flag is set and its completion
	/// plays morda_action on track 0. The collider always goes off first.
	/// </summary>
	private void HideErmineInHole(bool interactive) {
		ermineInHoleInteractiveCollider.SetActive (false);

		if (interactive) {
			SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (ermine.state, "morda_action", ShowErmineSnootInHole, 1);
		} 
		else if (ermineWaitToShowInHoleTimer.isActive) {
			ermineWaitToShowInHoleTimer.Pause ();
		} 
		else if (SpineAnimationUtils.IsAnimationPlayingOnTrack(ermine.state, "v_noru", 0)) {
			return;
		} 
		else if (SpineAnimationUtils.IsAnimationPlayingOnTrack(ermine.state, "morda_action", 1)) {
			dontShowErmineAfterInteractive = true;		
		}
		//морда уже показывается, показать анимацию действия немедленно
		else {
			ermine.state.ClearTracks ();
			ermine.state.SetAnimation (0, "morda_action", false);
		}
	}
}
