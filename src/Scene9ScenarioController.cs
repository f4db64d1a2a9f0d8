/*
 * Runs a scene in which four men come out of their houses, the player taps one, and the chosen man
 * runs to a rocket that flies off and ends the chapter. ManAnimationData holds each man's
 * animation names, bubble and depth, and plays his own sequences. The controller chains these
 * through animation events and completion callbacks. active_Scenario moves from MANS_APPEARS to
 * MAN_SELECTED on the first tap on a man, and selectedManIndex decides who runs. The code uses
 * mans[0] to mans[3] directly, so the array needs at least four entries.
 */
using System;
using UnityEngine;
using Spine;
using Spine.Unity;

public class Scene9ScenarioController : MonoBehaviour {
	public enum EScenarioPart{
		MANS_APPEARS,
		MAN_SELECTED,
	}

	/// <summary>
	/// Per-man settings edited in the inspector, together with the sequences that play them on his
	/// skeleton wrapper.
	/// </summary>
	[Serializable]
	public class ManAnimationData{
		
		[SceneSkeletonWrapper]
		public SpineAnimatorWrapper manAnimator;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator", startsWith = "iz")]
		public string fromHouseAnim;

		[AudioResourcesFile]
		public string khmSound;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator", containsStrings = new string[]{"smotrit", "povorot"})]
		public string[] startAnimQueue;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator")]
		public string animationIAM;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator")]
		public string animationSelectMe;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator")]
		public string manSelectedAnim;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator")]
		public string manNotSelectedAnim;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator")]
		public string animatioAfterSelected;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator")]
		public string animationAfterStory;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator", startsWith = "be")]
		public string runAnimation;

		[SpineAnimation("", "", "animationStartsWith", dataField = "manAnimator")]
		public string goodbyeAnimation;

		public bool turnWhileNotSelected;

		[SceneSpeechBubble]
		public SpeechBubbleController selectionSpeechBubble;

		public float zPos = 5f;

		private const string idleAnim = "idle";
		private const string talkAnimation = "govorit2";

		public Spine.AnimationState animState{
			get{ return manAnimator.animationState; } 
		}

		/// <summary>
		/// Only one listener is kept; a second AddListenerOnMovingFromHouse call replaces the
		/// first.
		/// </summary>
		private System.Action movedOutOfHouseListener;

		public void SetZPosition(){
			manAnimator.SetZLocalPos(zPos);
		}

		/// <summary>
		/// When the from-house clip completes, InitializaMan runs and starts the rest of the man's
		/// intro.
		/// </summary>
		public void PlayFromHouseAnim(){
			manAnimator.SetAnimation(fromHouseAnim, false);
			JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(manAnimator.animationState, fromHouseAnim, InitializaMan);
		}

		public void AddListenerOnMovingFromHouse(System.Action listener){
			movedOutOfHouseListener = listener;
		}

		private void PlayKhmSound(){
			SoundManager.instance.PlaySoundByClipPath(khmSound);
		}

		/// <summary>
		/// Lets every sound event through except detal_4el_sound, whose event the controller uses
		/// to make the chosen man talk.
		/// </summary>
		private bool CheckSoundEvent(Spine.Event e){
			return e.Data.name != "detal_4el_sound"; 
		}

		/// <summary>
		/// Notifies the listener, hooks the khm sound to the start of povorot_golovi when a clip is
		/// set, loops idle and queues startAnimQueue. Once track 1 has no queued animations left,
		/// the naverkh_4el_sound event starts the talk loop, animationIAM plays and
		/// animationSelectMe loops after it.
		/// </summary>
		private void InitializaMan(){
			if(movedOutOfHouseListener != null){
				movedOutOfHouseListener();
			}

			if(!string.IsNullOrEmpty(khmSound)){
				SpineAnimationUtils.SetCallbackAtAnimationStart(manAnimator.animationState, "povorot_golovi", PlayKhmSound, false);
			}

			SpineAnimationUtils.PlaySoundEventWithCondition(manAnimator.animationState, CheckSoundEvent);

			manAnimator.SetAnimation(idleAnim, true);
			manAnimator.AddAnimations(startAnimQueue, true, false, 1, 0f);

			JalbenorAnimationUtils.SetCallbackWhenWhereIsNoAnimationsInQueue(animState, 1, delegate {
				SpineAnimationUtils.PlayAnimationByEvent(manAnimator.animationState, "naverkh_4el_sound", talkAnimation, 1, true);

				SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(manAnimator.animationState, animationIAM, delegate {
					manAnimator.AddAnimation(animationSelectMe, true);
				});

			});
		}

		/// <summary>
		/// Hides this man's bubble and plays his refusal clip. If turnWhileNotSelected is set, he
		/// is flipped to face the other way. He then settles into a looping idle.
		/// </summary>
		public void ManNotSelected(){
			selectionSpeechBubble.PlayHideAnimation();
			manAnimator.SetAnimation(manNotSelectedAnim, false);
			if(turnWhileNotSelected){
				manAnimator.ChangeXFacing();
			}

			manAnimator.AddAnimation(idleAnim, true);
		}

		public void ManSelected(){
			selectionSpeechBubble.PlayHideAnimation();
			manAnimator.SetAnimation(manSelectedAnim, false);
			manAnimator.AddAnimation(animatioAfterSelected, false);
		}

		/// <summary>
		/// The za_raketu event during the run sets the man's local z to 11.
		/// </summary>
		public void MoveToRocketAfterStoryHaveBeenTold(){
			manAnimator.SetAnimation(animationAfterStory, false);
			manAnimator.AddAnimation(runAnimation, false);

			SpineAnimationUtils.RegisterAnimationEvent(animState, "za_raketu", delegate {
				manAnimator.SetZLocalPos(11f);
			});
		}

		public void PlayGoodbyeAnimation(){
			manAnimator.SetAnimation(goodbyeAnimation, true);
		}
	}

	public ManAnimationData[] mans;

	[Header("")]
	public SpeechBubbleController bubbleAboutFinding;

	[SceneSkeleton]
	public SkeletonAnimation rocket;

	[AudioResourcesFile]
	public string manTellsStory_Sound;

	private EScenarioPart active_Scenario;
	private int selectedManIndex;

	private const float BACKGROUND_Z_POS = 10f;
	private const string MAN_TAG = "Man";
	private const float Z_POS_BEFORE_ALL = 5f;
	private const float MAN_SCALE = 0.19f;

	private RaycastHit2D hit2D;

	/// <summary>
	/// Scales each man's root bone to MAN_SCALE and updates the skeleton once, so the new scale
	/// shows straight away. The rocket's sound event stores its looped sound in
	/// SoundConstants.rocketSound.
	/// </summary>
	private void Awake(){
		string rootBoneName = "root";
		foreach(ManAnimationData manData in mans){
			SkeletonAnimation skeletonAnim = manData.manAnimator.GetComponent<SkeletonAnimation>();
			skeletonAnim.Initialize(false);
			Bone rootBone = skeletonAnim.skeleton.FindBone(rootBoneName);
			rootBone.scaleX = MAN_SCALE;
			rootBone.scaleY = MAN_SCALE;
			skeletonAnim.Update();
		}

		SpineAnimationUtils.RegisterAnimationEvent(rocket.state, "raketa_sound", delegate {
			SoundConstants.rocketSound = SoundManager.instance.PlaySoundLoopedByClipName("rocket");
		});

		bubbleAboutFinding.animationState.Start += delegate {
			SoundManager.instance.PlayStoryBubbleSound();
		};
	}

	public void ActivateScenario(){
		ChangeActiveScenario(EScenarioPart.MANS_APPEARS);
	}

	/// <summary>
	/// Plays one bubble sound for each man along with his bubble.
	/// </summary>
	private void ShowSelectMeBubblesForMans(){
		for(int i=0; i < mans.Length; i++){
			SoundManager.instance.PlayInteractiveBubblesSound_Single();
			mans[i].selectionSpeechBubble.PlayShowAnimation(true);
		}
	}

	private void ChangeActiveScenario(EScenarioPart newScenario){
		active_Scenario = newScenario;

		switch(active_Scenario){
		// The men come out in a chain. Man 0 comes first, and his animation event 2 brings out men
		// 1 and 2. When man 2 has left his house, man 3 follows, and the start of man 3's
		// select-me clip shows every selection bubble. Depth is set at a different point for each
		// man: man 0 on leaving, man 1 at once, men 2 and 3 at their own events.
		case EScenarioPart.MANS_APPEARS:
			mans[0].PlayFromHouseAnim();
			mans[0].AddListenerOnMovingFromHouse(delegate {
				mans[0].SetZPosition();
			});

			JalbenorAnimationUtils.RegisterAnimationEvent(mans[0].animState, "2", delegate {

				mans[1].PlayFromHouseAnim();
				mans[1].SetZPosition();

				mans[2].PlayFromHouseAnim();
				SpineAnimationUtils.RegisterAnimationEvent(mans[2].animState, "na_perednii_plan", delegate {
					mans[2].SetZPosition();
				});

				mans[2].AddListenerOnMovingFromHouse(delegate {

					mans[3].PlayFromHouseAnim();
					SpineAnimationUtils.SetCallbackAtAnimationStart(mans[3].animState, mans[3].animationSelectMe, ShowSelectMeBubblesForMans, true);

					SpineAnimationUtils.RegisterAnimationEvent(mans[3].animState, "na_peredni_plan man4", delegate {
						mans[3].SetZPosition();
					});
				});
			});
			break;

		// The chosen man plays his selected clips and every other man plays his refusal. When the
		// chosen man's after-selected clip ends, he idles and man 3 tells the story.
		case EScenarioPart.MAN_SELECTED:
			mans[selectedManIndex].ManSelected();

			for(int i=0; i < mans.Length; i++){
				if(i == selectedManIndex)
					continue;

				mans[i].ManNotSelected();
			}

			SpineAnimationUtils.SetCallbackAfterAnimationComplete(mans[selectedManIndex].animState, mans[selectedManIndex].animatioAfterSelected, delegate {
				mans[selectedManIndex].manAnimator.SetAnimation("idle", true);
				Man4TellsAboutFinding();
			});
			break;
		}
	}

	/// <summary>
	/// Man 3 tells the story while the story bubble and sound play. Everything after that is driven
	/// by the bubble's idle clip completing.
	/// </summary>
	private void Man4TellsAboutFinding(){
			
			mans[3].manAnimator.SetAnimation("rasskaz", false);
			SpineAnimationUtils.PlayAnimationGivenNumberOfTimes(mans[3].animState, "govorit", 9, 1);

			bubbleAboutFinding.PlayIdleAnimationAndDisable();

			SoundManager.instance.PlaySoundByClipPath(manTellsStory_Sound);

			SpineAnimationUtils.SetCallbackAfterAnimationComplete(bubbleAboutFinding.animationState, bubbleAboutFinding.idleAnim, delegate {
				mans[selectedManIndex].MoveToRocketAfterStoryHaveBeenTold();

				// When someone other than man 3 was chosen, he talks on track 2 from the
				// detal_4el_sound event. At his otdal event, man 3 plays otdal, turns and loops
				// goodbye.
				if(selectedManIndex != 3){
					SpineAnimationUtils.PlayAnimationByEvent(mans[selectedManIndex].animState, "detal_4el_sound", "govorit2", 2, false);

					SpineAnimationUtils.RegisterAnimationEvent(mans[selectedManIndex].animState, "otdal", delegate {
						SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mans[3].animState, "otdal", delegate {
							mans[3].manAnimator.ChangeXFacing();
							mans[3].manAnimator.AddAnimation(mans[3].goodbyeAnimation, true, 0);
						});
					});
				}


				// The bound leaves out the last man, so with four men, man 3 never plays goodbye
				// in this loop, whoever was chosen; the chosen man is skipped as well.
				for(int i=0; i < mans.Length - 1; i++){
					if(i == selectedManIndex)
						continue;

					mans[i].PlayGoodbyeAnimation();
				}

				// When the chosen man's run ends, he is hidden and the rocket flies. After the
				// flight, the music fades over the blackout's duration and the chapter completes.
				SpineAnimationUtils.SetCallbackAfterAnimationComplete(mans[selectedManIndex].animState, mans[selectedManIndex].runAnimation, delegate {
					mans[selectedManIndex].manAnimator.gameObj.SetActive(false);

					rocket.state.SetAnimation(0, "polet", false);

					SpineAnimationUtils.SetCallbackAfterAnimationComplete(rocket.state, "polet", delegate {
						SoundManager.instance.FadeBackgroundMusicVolume(AnimationCurve.Linear(0f, 1f, 1f, 0f), SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.getAnimationTime);

						ChaptersManager.ChapterComplete();
					});
				});
			});
	}

	/// <summary>
	/// The tapped object is matched against each man's bubble object, so the index is that man's
	/// position. Tapping the bubble of mans[2] stops the count at 2, and with no match the count
	/// ends at mans.Length. The choice is saved under SelectedMan.
	/// </summary>
	private void SetSelectedManIndex(GameObject bubbleObj){
		selectedManIndex = 0;
		foreach(ManAnimationData manData in mans){
			if(manData.selectionSpeechBubble.gameobjCach == bubbleObj)
				break;

			selectedManIndex++;
		}

		PlayerPrefs.SetInt("SelectedMan", selectedManIndex);
	}

	/// <summary>
	/// Interactive-tagged objects are handled first. A man can only be chosen while MANS_APPEARS is
	/// active, so after the first choice, further taps on men are ignored.
	/// </summary>
	private void Update(){
		if(Input.GetMouseButtonDown(0)){
			hit2D = JalbenorUtils.Raycast2D();
			if(hit2D.transform != null){
				if(hit2D.transform.CompareTag("Interactive")){
					hit2D.transform.GetComponent<IInteractiveObject>().OnInteraction();

				}else{
					if(hit2D.transform.CompareTag(MAN_TAG) && active_Scenario == EScenarioPart.MANS_APPEARS){
						SetSelectedManIndex(hit2D.transform.gameObject);
						ChangeActiveScenario(EScenarioPart.MAN_SELECTED);
					}
				}
			}
		}
	}
}
