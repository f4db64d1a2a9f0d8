/*
 * Drives the sled ride and the hook pickup that follow the arrival on branch 6. The scene is
 * reached either through BRANCH6_JUST_CAME from the previous scene or by SetupSceneForChapter,
 * which poses camera and character at recorded animation points and sets the same scenario on the
 * next frame. Init loops the dog and star idles and attaches distance sound to both star objects.
 * Clicks form a fixed chain: hand-up, arrow with tail (the ride, which reveals the star with the
 * fishing rod), gear, then hand, whose camera animation ends by switching to BRANCH8_JUST_CAME.
 */
using System.Collections;
using UnityEngine;

public class BranchSixScenario_Scene14 : BaseScenario10_17Controller 
{
    [SceneSkeleton (parent="Branch_6")]
    public Spine.Unity.SkeletonAnimation dogs;
    [SceneSkeleton (nameContains="Star")]
    public Spine.Unity.SkeletonAnimation starCharacter;
    /// <summary>
    /// These two have no SceneSkeleton attribute. ActivateStarWithFishingRod switches them on for
    /// the ride.
    /// </summary>
    public Spine.Unity.SkeletonAnimation starCharacterWithFishingRod;
    public Spine.Unity.SkeletonAnimation fishingRod;
    /// <summary>
    /// Used only when a chapter is loaded directly. The camera and character are posed with these
    /// names instead of playing the path that leads here.
    /// </summary>
    [SerializeField][Header ("Load chapter properties: ")]
    string cameraAnimationName;
    [SerializeField]
    string manAnimation;

    public override void SetupSceneForChapter() 
    {
        Debug.Log ("SetupSceneForChapter");
        CameraAnimation.instance.SetCamereToAnimationStartOrEnd(cameraAnimationName, false);
        // Puts the character at the end of manAnimation on the main track without playing it
        // through.
        SpineAnimationUtils.SetAnimationToEnd (scenarioController.manInRocket, manAnimation, mainTrackIdxForAnims);
        // The rest is deferred to the end of the frame, after the posing above.
        StartCoroutine (ExecuteNextFrame ());
    }

    IEnumerator ExecuteNextFrame()
    {
        yield return new WaitForEndOfFrame ();
        Debug.Log ("ExecuteNextFrame");
        // Matches Z_POS_ON_6_BRANCH in BranchFourScenario_Scene13, so a direct load leaves the
        // character at the same depth as the normal route.
        Utility.SetZLocalPos (mainCharacterTransf, 14f);
        scenarioController.SetLookDirectionForMainCharacter (true, true);
        scenarioController.ChangeActiveScenario (SceneController.EScenarioPart.BRANCH6_JUST_CAME);
    }

    public override void Init(SceneController scenarioControllerVal)
    {
        if (inited) {
            return;
        }
        base.Init(scenarioControllerVal);

        SpineAnimationUtils.PlaySoundEvents (starCharacter.state);

        // The dogs and the star loop their idles on separate tracks. The click chain later
        // overrides dogs track 0 and star track 3.
        dogs.state.SetAnimation (0, "idle", true);
        dogs.state.SetAnimation (1, "idle_vraschenie", true);

        starCharacter.state.SetAnimation (0, "14_idle", true);
        starCharacter.state.SetAnimation (1, "morgaet", true);
        starCharacter.state.SetAnimation (2, "idle_vraschenie", true);

        PlaySoundAccordingToDistance distanceSoundController = starCharacter.GetComponent<PlaySoundAccordingToDistance> ();
        if (distanceSoundController != null) {
            distanceSoundController.Init (scenarioController.manInRocket);
        }

        // The variable is reused for the second star, and each is set up only if it has the
        // component.
        distanceSoundController = starCharacterWithFishingRod.GetComponent<PlaySoundAccordingToDistance> ();
        if (distanceSoundController != null) {
            distanceSoundController.Init (scenarioController.manInRocket);
        }
    }

    public override void ProcessActiveScenario ()
    {
        switch (scenarioController.activeScenario) {
        case SceneController.EScenarioPart.BRANCH6_JUST_CAME:
            scenarioController.ResetOverridedScale ();
            scenarioController.SetActiveSpeechBubbles (scenarioController.handUpBubble);
            break;
        // Any scenario part other than BRANCH6_JUST_CAME is passed on through NextLevel(true).
        default:
            scenarioController.NextLevel (true);
            break;
        }

    }

    void ActivateStarWithFishingRod()
    {
        starCharacterWithFishingRod.gameObject.SetActive (true);
        fishingRod.gameObject.SetActive (true);
        // Both tracks are cleared before the loops start, so nothing left from earlier plays
        // alongside "15_riba4it".
        fishingRod.state.ClearTracks ();
        starCharacterWithFishingRod.state.ClearTracks ();
        starCharacterWithFishingRod.state.SetAnimation (0, "15_riba4it", true);
        starCharacterWithFishingRod.state.SetAnimation (1, "idle_vraschenie", true);
        fishingRod.state.SetAnimation (0, "15_riba4it", true);
    }

    /// <summary>
    /// Unlike the previous scene, these handlers do not check the active scenario. The clicked
    /// object is compared with four bubbles in independent ifs.
    /// </summary>
    public override void ProcessBubbleClick(GameObject clicledObj)
    {
        if (clicledObj == scenarioController.handUpBubble.gameobjCach) {
            scenarioController.HideActiveBubbles ();
            mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "mne_naverkh", false);
            // Clearing track 0 stops the "14_idle" loop so the head turns on track 3 show. Track 0
            // is not restored here.
            starCharacter.state.ClearTrack (0);
            starCharacter.state.SetAnimation (3, "14_povorot_golovi", false);
            SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "mne_naverkh", () => {       
                starCharacter.state.SetAnimation (3, "14_aga_s_razvorotom", false);
                scenarioController.SetIdleStateForMainCharacter();
                SpineAnimationUtils.SetCallbackAfterAnimationComplete (starCharacter.state, "14_aga_s_razvorotom", () => {
                    scenarioController.SetActiveSpeechBubbles (scenarioController.arrowRightWithTail); 
                });
            });          
        } 
        if (clicledObj == scenarioController.arrowRightWithTail.gameobjCach) {
            scenarioController.HideActiveBubbles ();
            mainCharacterAnimState.SetAnimation (mainTrackIdxForAnims, "14_posadka", false);
            starCharacter.state.SetAnimation (3, "14_povorot_golovi_obratno2", false);
            JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "14_posadka", () => {       
                // Two camera parts run in sequence: "14_dogsRide_2" starts when "14_dogsRide_1"
                // completes.
                CameraAnimation.instance.PlayCameraAnimationByAnimationName("14_dogsRide_1", false, () =>
                    {
                        CameraAnimation.instance.PlayCameraAnimationByAnimationName("14_dogsRide_2");
                    }); 
                // The fishing-rod star is switched on as the ride begins, while the dogs and the
                // star play "14_ezda" alongside the character.
                ActivateStarWithFishingRod ();
                mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "14_ezda", false);
                dogs.state.SetAnimation (0, "14_ezda", false);
                starCharacter.state.SetAnimation (3, "14_ezda", false);
                SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "14_ezda", () => {
                    mainCharacterAnimState.SetAnimation (mainTrackIdxForAnims, "14_s_sanei", false);
                    SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "14_s_sanei", () => {
                        scenarioController.SetLookDirectionForMainCharacter (false, true);
                        scenarioController.SetActiveSpeechBubbles (scenarioController.gearBubble); 
                    });
                });
            });          
        }
        if (clicledObj == scenarioController.gearBubble.gameobjCach) {
            scenarioController.HideActiveBubbles ();
            mainCharacterAnimState.SetAnimation (2, "govorit", false);
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (mainCharacterAnimState, "rasskaz", () => {
                starCharacter.state.SetAnimation (3, "14_net", false);
                SpineAnimationUtils.SetCallbackAfterAnimationComplete (starCharacter.state, "14_net", () => {    
                    mainCharacterAnimState.SetAnimation (mainTrackIdxForAnims, "vzyal", false);
                    // "14_k_udo4ke" is queued after "vzyal" with no delay. The start callback
                    // launches its camera animation and resets the scale at the moment it begins.
                    mainCharacterAnimState.AddAnimation (mainTrackIdxForAnims, "14_k_udo4ke", false, 0);
                    SpineAnimationUtils.SetCallbackAtAnimationStart (mainCharacterAnimState, "14_k_udo4ke", () => {
                        CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName (scenarioController.manInRocket, "14_k_udo4ke");
                        scenarioController.ResetOverridedScale ();
                    }, true);
                    SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "14_k_udo4ke", () => { 
                        // Sets the local z of the manInRocket transform to 16, not of
                        // mainCharacterTransf.
                        JalbenorUtils.SetZLocalPos (scenarioController.manInRocket.transform, 16);
                        scenarioController.SetActiveSpeechBubbles (scenarioController.handBubble); 
                    });
                });
            });          
        } 
        if (clicledObj == scenarioController.handBubble.gameobjCach) {
            scenarioController.HideActiveBubbles ();
            // Places the character one unit below the rod's local z. For example, a rod at z 20
            // puts the character at 19.
            JalbenorUtils.SetZLocalPos (mainCharacterTransf, fishingRod.transform.localPosition.z - 1f);
            mainCharacterAnimState.SetAnimation (mainTrackIdxForAnims, "15_na_kriu4ke", false);
            starCharacterWithFishingRod.state.SetAnimation (0, "15_na_kriu4ke", false);
            fishingRod.state.SetAnimation (0, "15_ na_kriu4ke", false);
            SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "15_na_kriu4ke", () => {
                // The camera animation runs only after the character's hook animation has
                // finished. The scenario changes to BRANCH8_JUST_CAME when the camera animation
                // completes.
                CameraAnimation.instance.PlayCameraAnimationByAnimationName ("15_na_kriu4ke", false, () => {
                    scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH8_JUST_CAME);
                });
            });
        }
    }
}
