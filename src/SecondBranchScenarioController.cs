/*
 * Runs the second-branch steps of the tree scene for SceneController. ProcessActiveScenario turns
 * each scenario part this branch knows into a bubble set or a move, and hands any other part to
 * the next branch through NextLevel. ProcessBubbleClick routes clicks by the active scenario to
 * private handlers. Each handler hides the bubbles and plays character, camera, star and tree
 * animations. In completion callbacks it then shows new bubbles or calls ChangeActiveScenario,
 * which comes back into ProcessActiveScenario. Several steps in front of the house only swap
 * bubbles and leave the scenario at STANDING_UNDER_HOUSE_BRANCH_2, and the last step climbs to the
 * third branch and unloads this one.
 */
using Spine.Unity;
using UnityEngine;

public class SecondBranchScenarioController : BaseScenario10_17Controller
{
    /// <summary>
    /// The star that comes out of the house. It is shown at the iz_doma event and hidden again
    /// after it takes the stairs away.
    /// </summary>
    public SkeletonAnimation starCharacterOnSecondBranch;

    public override void Init(SceneController scenarioControllerVal)
    {
        // Repeat calls return at once. Index 1 is inited both when preloaded in
        // SceneController.Awake and when NextLevel reaches it.
        if (inited)
            return;

        base.Init(scenarioControllerVal);

        // The distance-based sound component is optional and, when present, is given the man to
        // measure against.
        PlaySoundAccordingToDistance playSoundAccordingToDistance = starCharacterOnSecondBranch.GetComponent<PlaySoundAccordingToDistance>();
        if (playSoundAccordingToDistance != null)
            playSoundAccordingToDistance.Init(scenarioController.manInRocket);
    }

    public override void ProcessActiveScenario()
    {
        switch (scenarioController.activeScenario)
        {
            case SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_SECOND_BRANCH:
                scenarioController.SetLookDirectionForMainCharacter(true);
                scenarioController.SetActiveSpeechBubbles(scenarioController.bubbleStarClickable, scenarioController.rightArrow);
                break;

            case SceneController.EScenarioPart.MOVING_TO_HOUSE_BRANCH_2:
                ManMovesToHouseBranch2_State();
                break;

            case SceneController.EScenarioPart.STANDING_UNDER_HOUSE_BRANCH_2:
                scenarioController.SetLookDirectionForMainCharacter(true);
                scenarioController.SetActiveSpeechBubbles(scenarioController.arrowToHouse, scenarioController.leftArrowBubble, scenarioController.rightArrow);
                break;

            case SceneController.EScenarioPart.MAN_MOVES_TO_THIRD_BRANCH:
                ManMovesToThirdBranch_State();
                break;


            // Any part this branch does not handle, such as JUST_CLIMBED_TO_THE_THIRD_BRANCH,
            // moves SceneController to the next chapter object, which then processes the part.
            default:
                scenarioController.NextLevel();
                break;
        }
    }
    public override void ProcessBubbleClick(GameObject clickedObj)
    {

        // Clicks are handled only in the two standing parts. During moves no bubbles are shown,
        // and a click on any unlisted bubble is ignored.
        if (scenarioController.activeScenario == SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_SECOND_BRANCH)
        {
            if (clickedObj == scenarioController.rightArrow.gameobjCach)
            {
                scenarioController.ResetOverridedScale();
                scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.MOVING_TO_HOUSE_BRANCH_2);
            }
            else if (clickedObj == scenarioController.bubbleStarClickable.gameobjCach)
            {
                EyeClickedAfterComingToTheSecondBranch();
                scenarioController.SetLookDirectionForMainCharacter(true);
            }
        }
        else if (scenarioController.activeScenario == SceneController.EScenarioPart.STANDING_UNDER_HOUSE_BRANCH_2)
        {
            // Besides the three bubbles set for this part, four more are checked here:
            // handUpBubble, arrowLeftWithTail, gearBubble and upArrowBubble. The handlers below
            // show these without changing the scenario.
            if (clickedObj == scenarioController.arrowToHouse.gameobjCach)
            {
                scenarioController.ResetOverridedScale();
                ManLooksIntoTheHouse_Branch2();
            }
            else if (clickedObj == scenarioController.rightArrow.gameobjCach)
            {
                scenarioController.ResetOverridedScale();
                RightArrowClickedWhileStandingUnderHouse();
            }
            else if (clickedObj == scenarioController.leftArrowBubble.gameobjCach)
            {
                scenarioController.ResetOverridedScale();
                MoveToStairsFromHouseOnSecondBranch();
            }
            else if (clickedObj == scenarioController.handUpBubble.gameobjCach)
            {
                scenarioController.ResetOverridedScale();
                TellStoryAboutRocketToStarOnSecondBranch();
            }
            else if (clickedObj == scenarioController.arrowLeftWithTail.gameobjCach)
            {
                LeftArrowClickedWhileManStandingRightFromTheHouse();
            }
            else if (clickedObj == scenarioController.gearBubble.gameobjCach)
            {
                ManOffersDetailToStar_SecondBranch();
            }
            else if (clickedObj == scenarioController.upArrowBubble.gameobjCach)
            {
                // Only this click leaves the house area by scenario change; the climb itself runs
                // in ManMovesToThirdBranch_State.
                scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.MAN_MOVES_TO_THIRD_BRANCH);
            }
        }
    }

    //State: JUST_CLIMBED_TO_THE_SECOND_BRANCH
    private void EyeClickedAfterComingToTheSecondBranch()
    {
        // PointOnArrowAndReturnBubbles brings back the same star and right-arrow bubbles after the
        // pointing animation.
        scenarioController.HideActiveBubbles();
        scenarioController.PointOnArrowAndReturnBubbles();
    }

    //This methods for state:
    //MOVING_TO_HOUSE_BRANCH_2
    private void ManMovesToHouseBranch2_State()
    {
        scenarioController.HideActiveBubbles();
        // Camera and character use the same animation so they move together. Only on completion
        // does the scenario move on, which shows the house bubbles.
        CameraAnimation.instance.PlayAnimation("11_to4ka1_2");
        mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "11_to4ka1_2", false);
        JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "11_to4ka1_2", () =>
        {
            scenarioController.SetIdleStateForMainCharacter();
            scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.STANDING_UNDER_HOUSE_BRANCH_2);
        });
    }

    //States: STANDING_UNDER_HOUSE_BRANCH_2
    private void MoveToStairsFromHouseOnSecondBranch()
    {
        scenarioController.HideActiveBubbles();
        // On the return trip the camera runs 11_to4ka1_2 with the extra true flag while the man
        // plays 11_to4ka2_1. On completion the scenario goes back to
        // JUST_CLIMBED_TO_THE_SECOND_BRANCH and its bubbles.
        CameraAnimation.instance.PlayAnimation("11_to4ka1_2", true);
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "11_to4ka2_1", () =>
        {
            scenarioController.SetIdleStateForMainCharacter();
            scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_SECOND_BRANCH);
        });
    }

    private void RightArrowClickedWhileStandingUnderHouse()
    {
        scenarioController.HideActiveBubbles();
        // The man is set to local z 14 for this walk, and the walk back sets it to 17 again.
        Utility.SetZLocalPos(mainCharacterTransf, 14);
        CameraAnimation.instance.PlayCameraAnimationByAnimationName("11_to4ka2_3");

        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "11_to4ka2_3", () =>
        {
            // The achievement step counts only once the walk completes, and then only the tailed
            // left arrow is offered.
            scenarioController.EvaluateAchievement("11_to4ka2_3");
            scenarioController.SetActiveSpeechBubbles(scenarioController.arrowLeftWithTail);
            scenarioController.SetIdleStateForMainCharacter();
        });
    }

    private void LeftArrowClickedWhileManStandingRightFromTheHouse()
    {
        scenarioController.HideActiveBubbles();
        CameraAnimation.instance.PlayCameraAnimationByAnimationName("11_to4ka2_3", true);
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "11_to4ka3_2", () =>
        {
            scenarioController.SetIdleStateForMainCharacter();
            // Z is restored after the walk back, and returning to STANDING_UNDER_HOUSE_BRANCH_2
            // shows its three bubbles again.
            Utility.SetZLocalPos(mainCharacterTransf, 17);
            scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.STANDING_UNDER_HOUSE_BRANCH_2);
        });
    }

    private void ManLooksIntoTheHouse_Branch2()
    {
        scenarioController.HideActiveBubbles();
        mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "11_v_dom", false);
        // The man returns to idle when 11_v_dom ends, while the star appears when that animation's
        // iz_doma event fires.
        JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(mainCharacterAnimState, "11_v_dom", scenarioController.SetIdleStateForMainCharacter);
        JalbenorAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, "iz_doma", () =>
        {
            // The star is initialized and shown only now. Tracks 0 to 2 loop idle, idle_vraschenie
            // and morgaet, which leaves track 3 for its one-shot animations below.
            starCharacterOnSecondBranch.Initialize(false);
            starCharacterOnSecondBranch.gameObj_Cached.SetActive(true);
            starCharacterOnSecondBranch.state.SetAnimation(0, "idle", true);
            starCharacterOnSecondBranch.state.SetAnimation(1, "idle_vraschenie", true);
            starCharacterOnSecondBranch.state.SetAnimation(2, "morgaet", true);

            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(starCharacterOnSecondBranch.state, "11_iz_doma", () =>
            {
                // handUpBubble appears when the star's 11_iz_doma finishes, while the tree plays
                // the animation of the same name alongside.
                scenarioController.SetActiveSpeechBubbles(scenarioController.handUpBubble);
            }, 3);
            scenarioController.objectsOnTree.state.SetAnimation(1, "11_iz_doma", false);
        }, 1);
    }

    private void TellStoryAboutRocketToStarOnSecondBranch()
    {
        scenarioController.HideActiveBubbles();
        // Everything for the star starts from the completion of mne_naverkh, so the star reacts
        // only after the man has finished.
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "mne_naverkh", () =>
        {
            scenarioController.SetIdleStateForMainCharacter();

            starCharacterOnSecondBranch.state.SetAnimation(3, "11_aga", false);
            SpineAnimationUtils.SetCallbackAfterAnimationComplete(starCharacterOnSecondBranch.state, "11_aga", () =>
            {
                // 11_za_lesenkoi is queued on the star's track 3 after 11_aga and started on the
                // tree at the same moment.
                starCharacterOnSecondBranch.state.AddAnimation(3, "11_za_lesenkoi", false, 0);
                scenarioController.objectsOnTree.state.SetAnimation(1, "11_za_lesenkoi", false);
            });

            // The star's smotrit_vverh event makes the man look up, then 2 seconds later turn with
            // 11_povorot_vlevo. Each of these is followed by idle on the main track.
            SpineAnimationUtils.RegisterAnimationEvent(starCharacterOnSecondBranch.state, "smotrit_vverh", () =>
            {
                mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "smotrit_vverh", false);
                mainCharacterAnimState.AddAnimation(mainTrackIdxForAnims, "idle", true, 0);

                TimersManager.AddTimer(2f, () =>
                {
                    mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "11_povorot_vlevo", false);
                    mainCharacterAnimState.AddAnimation(mainTrackIdxForAnims, "idle", true, 0);
                });
            }, 1);


            SpineAnimationUtils.SetCallbackAfterAnimationComplete(starCharacterOnSecondBranch.state, "11_za_lesenkoi", () =>
            {
                // After 11_za_lesenkoi the star moves to local z 15.5 and the gear bubble is
                // offered.
                Utility.SetZLocalPos(starCharacterOnSecondBranch.transform, 15.5f);
                scenarioController.SetActiveSpeechBubbles(scenarioController.gearBubble);
            });
        });
    }

    private void ManOffersDetailToStar_SecondBranch()
    {
        scenarioController.HideActiveBubbles();
        // govorit plays on track 2 over rasskaz on the main track. The star answers with net once
        // rasskaz completes, and only then does the man play vzyal and the up arrow appear.
        mainCharacterAnimState.SetAnimation(2, "govorit", false);
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "rasskaz", () =>
        {
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(starCharacterOnSecondBranch.state, "net", () =>
            {
                mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "vzyal", false);
                scenarioController.SetActiveSpeechBubbles(scenarioController.upArrowBubble);
            }, 3);
        });
    }

    private void ManMovesToThirdBranch_State()
    {
        scenarioController.HideActiveBubbles();
        // Camera and man share 11_lestniza, and the man's 11_sledit event starts the star's
        // 11_sledit on its track 3.
        CameraAnimation.instance.PlayCameraAnimationByAnimationName("11_lestniza");

        SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, "11_sledit", () =>
        {
            starCharacterOnSecondBranch.state.SetAnimation(3, "11_sledit", false);
        }, 1);

        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "11_lestniza", () =>
        {
            // Branch index 3 is loaded before the scenario changes, and the chapter is marked
            // complete. When this is the current controller, JUST_CLIMBED_TO_THE_THIRD_BRANCH
            // falls to its default case, which advances SceneController to the next chapter
            // object.
            scenarioController.ActivateBranch(3);
            ChaptersManager.ChapterComplete(false);
            scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.JUST_CLIMBED_TO_THE_THIRD_BRANCH);

            // The star and the tree then play 11_zabiraet_lesenku. Only after the star's animation
            // finishes is the star hidden and chapter object 1 unloaded.
            starCharacterOnSecondBranch.state.SetAnimation(3, "11_zabiraet_lesenku", false);
            scenarioController.objectsOnTree.state.SetAnimation(1, "11_zabiraet_lesenku", false);
            SpineAnimationUtils.SetCallbackAfterAnimationComplete(starCharacterOnSecondBranch.state, "11_zabiraet_lesenku", () =>
            {
                starCharacterOnSecondBranch.gameObject.SetActive(false);
                scenarioController.UnloadChapterObject(1);      //Unload second branch from scene.
            });
        });
    }
}
