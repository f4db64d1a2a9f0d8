/*
 * Runs the first-branch stretch of the scene as a sequence of scenario parts held in the shared
 * scenarioController. Init hooks up sound events and starts the star's looping tracks, which later
 * parts stop and restart. ActivateScenario plays the rocket flight "polet2", and when it completes
 * the part switches to LANDED. ProcessActiveScenario reads scenarioController.activeScenario and
 * starts that part's animations, chaining Spine events and completion callbacks, some of which
 * call ChangeActiveScenario. ProcessBubbleClick maps clicks on the bubbles currently shown to the
 * next part.
 */
using System;
using Spine.Unity;
using UnityEngine;

public class FirstBrancheController : BaseScenario10_17Controller
{
    public SkeletonAnimation rocket;
    /// <summary>
    /// The star's tracks are split by role: 0 loops blinking, 1 loops idle rotation, 2 and 3 loop
    /// the fishing head and body, and 4 plays one-shot reactions.
    /// </summary>
    public SkeletonAnimation starCharacter;
    public SkeletonAnimation starCharFishingRod;
    public SkeletonAnimation houseOnFirstBranch;


    // Use this for initialization
    public override void Init(SceneController scenarioControllerVal)
    {
        // A second call returns at once, so base.Init and the loop setup below run only on the
        // first call.
        if (inited) return;
        base.Init(scenarioControllerVal);
        SpineAnimationUtils.PlaySoundEvents(starCharacter.state);
        SpineAnimationUtils.PlaySoundEvents(houseOnFirstBranch.state);
        StartFishingAnimationsAndBlinkingOnStar();
        starCharFishingRod.state.SetAnimation(mainTrackIdxForAnims, "riba4it", true);
        // The distance sound component is optional; when the star has one, it is tied to
        // scenarioController.manInRocket.
        var sound = starCharacter.GetComponent<PlaySoundAccordingToDistance>();
        if (sound != null) sound.Init(scenarioController.manInRocket);
        
    }

    public override void ActivateScenario()
    {
        // The callback is registered before "polet2" is started at the end of this method, so the
        // end of the flight moves the scenario to LANDED.
        SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "polet2", () =>
        {
            scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.LANDED);
        });

        // Both handlers only set the rocket's local z, to 14 or 16, so its depth relative to
        // objectsOnTree changes when that skeleton fires the two events below.
        Action setTailInBackHandler = () => { SetLocalZForTransform(rocket.transform, 14); };
        Action setTailInFrontHandler = () => { SetLocalZForTransform(rocket.transform, 16); };
        
        SpineAnimationUtils.RegisterAnimationEvent(scenarioController.objectsOnTree.state, "pered_stvolom", setTailInBackHandler,2);
        SpineAnimationUtils.RegisterAnimationEvent(scenarioController.objectsOnTree.state, "za_stvolom", setTailInFrontHandler,2);
        SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, "pered_scene10_14", () => { SetLocalZForTransform(mainCharacterTransf, 13); });
        // A looped "rocket" sound is started only if none is stored or the stored one has stopped,
        // so activating again does not stack a second loop.
        if (SoundConstants.rocketSound == null || !SoundConstants.rocketSound.isPlaying)
        {
            SoundConstants.rocketSound = SoundManager.instance.PlaySoundLoopedByClipName("rocket");
        }
        // The event name resolves to "vikhlop1_sound". When it fires, the loop is stopped and the
        // static is cleared, so the check above starts a fresh loop next time.
        SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, string.Format("{0}{1}", "vikhlop1", "_sound"), () =>
        {
            SoundConstants.rocketSound.Stop();
            SoundConstants.rocketSound = null;
        });

        // The flight and camera animations start last, so every handler above is in place before
        // "polet2" runs.
        mainCharacterAnimState.SetAnimation(SceneController.mainTrackIdxForAnims, "polet2", false);
        CameraAnimation.instance.PlayCameraAnimationByAnimationName("polet2");
    }
    

    public override void ProcessActiveScenario()
    {
        switch (scenarioController.activeScenario)
        {
            case SceneController.EScenarioPart.LANDED:
                // In LANDED the star bubble and the left arrow are offered, and the character
                // idles until one is clicked.
                scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.bubbleStarClickable, scenarioController.leftArrowBubble});
                scenarioController.SetIdleStateForMainCharacter();
                break;
            case SceneController.EScenarioPart.LEFT_ARROW_CLICKED_AFTER_LANDING:
                // The body bone's scale override is reset before the walk "10_to4ka2_razgovor";
                // its completion leads to STANDING_NEAR_STAR.
                scenarioController.bodyBoneMainCharacter.ResetOverridedScale();
                scenarioController.HideActiveBubbles();
                mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "10_to4ka2_razgovor", false);

                JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "10_to4ka2_razgovor", () =>
                {
                    scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.STANDING_NEAR_STAR);
                });
                break;
            case SceneController.EScenarioPart.STANDING_NEAR_STAR:
                // Only fishing track 2 and the rod are stopped. Track 3 keeps looping "riba4it"
                // while the head turn plays on action track 4.
                StopStarFishing();
                starCharacter.state.SetAnimation(4, "povorot_golovi", false);
                scenarioController.SetIdleStateForMainCharacter();
                scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.handUpBubble, scenarioController.rightArrow});
                break;
            case SceneController.EScenarioPart.BACK_TO_LANDING_ZONE:
                scenarioController.HideActiveBubbles();
                // The star turns its head back on track 4 and then resumes all fishing loops.
                // Meanwhile the character plays "povorot_vpravo2" with "to4ka2-1" queued right
                // after it on the same track.
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(starCharacter.state, "povorot_golovi_obratno",
                    () => { StartFishingAnimationOnStarAndFishingRod();}, 4);
                mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "povorot_vpravo2", false);
                mainCharacterAnimState.AddAnimation(mainTrackIdxForAnims,"to4ka2-1", false, 0);
                SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "to4ka2-1",
                    () =>
                    {
                        // Back in LANDED, the look direction is set to false on the body bone.
                        scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.LANDED);
                        scenarioController.SetLookDirectionForMainCharacter(false, scenarioController.bodyBoneMainCharacter);
                    });
                break;
            case SceneController.EScenarioPart.TALKING_TO_STAR:
                scenarioController.HideActiveBubbles();
                // Chain: "mne_naverh2" on the main track, then the star plays "aga_s_razvorotom"
                // and "povorot_golovi_obratno" on track 4, and only the end of that head turn
                // moves on to STAR_MOVING_FOR_STAIRS.
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "mne_naverh2",
                    () =>
                    {
                        scenarioController.SetIdleStateForMainCharacter();
                        starCharacter.state.SetAnimation(4, "aga_s_razvorotom", false);
                        starCharacter.state.AddAnimation(4, "povorot_golovi_obratno", false, 0);
                        SpineAnimationUtils.SetCallbackAfterAnimationComplete(starCharacter.state, "povorot_golovi_obratno",
                            () =>
                            {
                                scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.STAR_MOVING_FOR_STAIRS);
                            });
                    }, mainTrackIdxForAnims);
                break;
            case SceneController.EScenarioPart.STAR_MOVING_FOR_STAIRS:
                starCharacter.state.SetAnimation(4, "vstaet", false);
                starCharFishingRod.state.SetAnimation(mainTrackIdxForAnims, "vstaet", false);
                // These star events are registered in the same call that starts "vstaet". They
                // move the star to z 16, turn the character's head with look direction true and
                // then false, and on "to4ka3" walk the character before returning it to idle.
                SpineAnimationUtils.RegisterAnimationEvent(starCharacter.state, "nazad_po_z",
                    () => { SetLocalZForTransform(starCharacter.transform, 16); });
                SpineAnimationUtils.RegisterAnimationEvent(starCharacter.state, "povorot_vpravo2",
                    () =>
                    {
                        scenarioController.SetLookDirectionForMainCharacter(true, scenarioController.headBoneOfMainCharacter);
                    });
                SpineAnimationUtils.RegisterAnimationEvent(starCharacter.state, "to4ka3",
                    () =>
                    {
                        scenarioController.headBoneOfMainCharacter.ResetOverridedScale();
                        mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "to4ka3", false);
                        SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "to4ka3", scenarioController.SetIdleStateForMainCharacter);
                    });
                SpineAnimationUtils.RegisterAnimationEvent(starCharacter.state, "povorot_vlevo3",
                    () =>
                    {
                        scenarioController.SetLookDirectionForMainCharacter(false, scenarioController.headBoneOfMainCharacter);
                    });
                // After "vstaet", the house and the star play "za_lesenkoi" together. When the
                // star finishes, the character plays "to4ka3_2".
                SpineAnimationUtils.SetCallbackAfterAnimationComplete(starCharacter.state, "vstaet", () =>
                {
                    houseOnFirstBranch.state.SetAnimation(1, "za_lesenkoi", false);
                    starCharacter.state.SetAnimation(4, "za_lesenkoi", false);
                    SpineAnimationUtils.SetCallbackAfterAnimationComplete(starCharacter.state, "za_lesenkoi",
                        () =>
                        {
                            mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "to4ka3_2", false);
                            scenarioController.headBoneOfMainCharacter.ResetOverridedScale();
                            // Track 3 still holds the "riba4it" loop left running since
                            // STANDING_NEAR_STAR; it is cleared here, and track 2 takes a looping
                            // "idle".
                            starCharacter.state.ClearTrack(3);
                            starCharacter.state.SetAnimation(2, "idle", true);
                            SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "to4ka3_2", () =>
                            {
                                // The gear bubble appears only after "to4ka3_2" completes;
                                // clicking it leads to MAN_TELLS_THE_STORY.
                                scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.gearBubble});
                                scenarioController.SetIdleStateForMainCharacter();
                            });
                        });
                });
                break;
            case SceneController.EScenarioPart.MAN_TELLS_THE_STORY:
                scenarioController.HideActiveBubbles();
                // "govorit" plays on track 2 alongside "rasskaz" on the main track. When "rasskaz"
                // ends, the star plays "net" on track 4, and after that "vzyal" plays and the up
                // arrow appears.
                mainCharacterAnimState.SetAnimation(2, "govorit", false);
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "rasskaz", () =>
                {
                    starCharacter.state.SetAnimation(4, "net", false);
                    SpineAnimationUtils.SetCallbackAfterAnimationComplete(starCharacter.state, "net", () =>
                    {
                        mainCharacterAnimState.SetAnimation(SceneController.mainTrackIdxForAnims, "vzyal", false);
                        scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {scenarioController.upArrowBubble});
                    });
                },mainTrackIdxForAnims);
                break;
            case SceneController.EScenarioPart.MOVING_BY_STAIRS:
                scenarioController.HideActiveBubbles();
                mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "lestniza", false);
                // Branch 2 is activated and the camera follows "lestniza" at the same moment the
                // climb begins.
                scenarioController.ActivateBranch(2);
                CameraAnimation.instance.PlayCameraAnimationByAnimationName("lestniza");
                // During the climb, the "star" event makes the star play "podnimaet_golovu", and
                // "za_lestnizu" sets the character's z to 17.
                SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, "star", () => { starCharacter.state.SetAnimation(4, "podnimaet_golovu", false); });
                SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, "za_lestnizu", () => { SetLocalZForTransform(mainCharacterTransf, 17); });
                SpineAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "lestniza", () =>
                {
                    scenarioController.SetIdleStateForMainCharacter();
                    starCharacter.state.SetAnimation(4, "zabiraet_lesenku", false);
                    starCharFishingRod.state.SetAnimation(mainTrackIdxForAnims, "zabiraet_lesenku", false);
                    houseOnFirstBranch.state.SetAnimation(1, "zabiraet_lesenku", false);
                    // The part changes as soon as the climb ends. The star's depth change to z 14
                    // and its return to fishing are wired afterwards on its own "zabiraet_lesenku"
                    // event and completion.
                    scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_SECOND_BRANCH);
                    SpineAnimationUtils.RegisterAnimationEvent(starCharacter.state, "vpered_po_z", () => { SetLocalZForTransform(starCharacter.transform, 14); });
                    SpineAnimationUtils.SetCallbackAfterAnimationComplete(starCharacter.state, "zabiraet_lesenku", StartFishingAnimationOnStarAndFishingRod);
                });
                break;
            // Parts without a case here, such as JUST_CLIMBED_TO_THE_SECOND_BRANCH, reach
            // NextLevel(true) if this method runs with them.
            default:
                scenarioController.NextLevel(true);
                break;
        }
    }

    public override void ProcessBubbleClick(GameObject clickedObj)
    {
        // Clicks are dispatched first by the active part and then by comparing the clicked object
        // with each bubble's gameobjCach. Each branch returns, so a click acts at most once, and
        // clicks on any other object do nothing.
        if (scenarioController.activeScenario == SceneController.EScenarioPart.LANDED)
        {
            if (clickedObj == scenarioController.bubbleStarClickable.gameobjCach)
            {
                EyeClickedAfterLanding();
            }
            else if (clickedObj == scenarioController.leftArrowBubble.gameobjCach)
            {
                scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.LEFT_ARROW_CLICKED_AFTER_LANDING);
            }

            return;
        }

        if (scenarioController.activeScenario == SceneController.EScenarioPart.STANDING_NEAR_STAR)
        {
            if (clickedObj == scenarioController.rightArrow.gameobjCach)
            {
                scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BACK_TO_LANDING_ZONE);
            }else if (clickedObj == scenarioController.handUpBubble.gameobjCach)
            {
                scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.TALKING_TO_STAR);
            }

            return;
        }
        

        if (scenarioController.activeScenario == SceneController.EScenarioPart.STAR_MOVING_FOR_STAIRS)
        {
            if (clickedObj == scenarioController.gearBubble.gameobjCach)
                scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.MAN_TELLS_THE_STORY);

            return;
        }
        if (scenarioController.activeScenario == SceneController.EScenarioPart.MAN_TELLS_THE_STORY && clickedObj == scenarioController.upArrowBubble.gameobjCach)
        {
            scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.MOVING_BY_STAIRS);
        }
    }

    /// <summary>
    /// Vector3 is a value type, so localPosition is copied, its z is changed and the copy is
    /// written back. For example, (2, 5, 13) with z 17 becomes (2, 5, 17), with x and y kept.
    /// </summary>
    private void SetLocalZForTransform(Transform transf, float z)
    {
        var newPos = transf.localPosition;
        newPos.z = z;
        transf.localPosition = newPos;
    }

    /// <summary>
    /// Tracks 0 and 1 are set only here, during Init; the fishing tracks are set by the method
    /// below so they can be restarted on their own.
    /// </summary>
    private void StartFishingAnimationsAndBlinkingOnStar()
    {
        starCharacter.state.SetAnimation(0, "morgaet", true);
        starCharacter.state.SetAnimation(1, "idle_vraschenie", true);
        StartFishingAnimationOnStarAndFishingRod();
    }

    private void StartFishingAnimationOnStarAndFishingRod()
    {
        starCharacter.state.SetAnimation(2, "riba4it_golova", true);
        starCharacter.state.SetAnimation(3, "riba4it", true);
        starCharFishingRod.state.SetAnimation(mainTrackIdxForAnims, "riba4it", true);
    }

    /// <summary>
    /// Track 3 is left running here and is cleared separately once the star has reached its spot by
    /// "za_lesenkoi".
    /// </summary>
    private void StopStarFishing()
    {
        starCharacter.state.ClearTrack(2);
        starCharFishingRod.state.ClearTrack(mainTrackIdxForAnims);
    }

    /// <summary>
    /// The part stays LANDED: the bubbles are hidden while "von_ona" plays, then the same active
    /// bubbles are shown again.
    /// </summary>
    private void EyeClickedAfterLanding()
    {
        scenarioController.HideActiveBubbles();
        mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "von_ona", false);
        JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "von_ona",
            () =>
            {
                scenarioController.ShowActiveSpeechBubbles();
                scenarioController.SetIdleStateForMainCharacter();
            });
    }
}
