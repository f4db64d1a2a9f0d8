/*
 * Runs the four standing spots of this branch and the climb out of it. Init starts looping Spine
 * animations on the star and both bears, a self-restarting random-delay idle for the small bear,
 * and distance-based sound on the star. ProcessActiveScenario picks the bubbles offered at the
 * current spot. ProcessBubbleClick hides them, chains character, star, bear and camera animations
 * through completion callbacks and event hooks, and then either shows bubbles again or calls
 * ChangeActiveScenario. The approach attempt counter, the eye flag and the key animation toggle
 * persist between clicks. The route ends by activating branches 5 and 6, calling ChapterComplete
 * and switching to BRANCH6_JUST_CAME.
 */
using UnityEngine;

public class BranchFourScenario_Scene13 : BaseScenario10_17Controller 
{
    [SceneSkeleton (parent="Branch_4_Scene13")]
    public Spine.Unity.SkeletonAnimation bearBig;
    [SceneSkeleton (parent="Branch_4_Scene13")]
    public Spine.Unity.SkeletonAnimation bearSmall;
    [SceneSkeleton (parent="Branch_4_Scene13")]
    public Spine.Unity.SkeletonAnimation star;

    /// <summary>
    /// Number of up-arrow clicks under the bears that play the approach to the bear. Once
    /// attemptsCounter equals it, later clicks play "otrizanie" instead. Example with 2: the
    /// counter goes 0→1 and 1→2 on the first two clicks, both approaches, and the third click finds
    /// 2 == 2 and plays the refusal. With 0, the very first click is already refused.
    /// </summary>
    public int moveToBearAttemptsNumber;
    private int attemptsCounter = 0;
    /// <summary>
    /// The refusal branch can run any number of times, so this flag limits UnlockAchievement to one
    /// call per instance.
    /// </summary>
    private bool achievementUnlocked = false;

    /// <summary>
    /// Range for the pause before each small-bear "idle". Every restart of the timer draws a fresh
    /// value.
    /// </summary>
    public RandomFloat smallBearAnimationDelay;
    /// <summary>
    /// Created in Init and ticked from Update. Its callback restarts it, so it loops for the life
    /// of the scene.
    /// </summary>
    private BaseTimer animationDelayTimer; 
    /// <summary>
    /// Set only when the eye bubble's "lestniza_oblomok" animation completes. From then on the
    /// under-bears spot offers the up arrow instead of the eye, also on later visits.
    /// </summary>
    private bool eyeClickedWhileStandingUnderBears = false;

    /// <summary>
    /// The first hand click near the key plays "13_oblomok" and sets this flag. Every later click
    /// plays "13_oblomok2".
    /// </summary>
    private bool playSecondAnimationNearKey = false; 

    /// <summary>
    /// Local z given to the character before the move to branch 6. It equals the 14f that
    /// BranchSixScenario_Scene14 sets when a chapter is loaded there directly.
    /// </summary>
    private const float Z_POS_ON_6_BRANCH = 14f;
    public override void Init(SceneController scenarioControllerVal)
    {
        // A repeated Init returns here, so timers, tracks and sound hooks are not set up a second
        // time.
        if (inited) {
            return;
        }
        base.Init(scenarioControllerVal);

        // The callback plays "idle" once on the small bear. When that completes, it starts the
        // timer again with a new random delay, which repeats as an endless pause-then-idle cycle.
        animationDelayTimer = new BaseTimer (smallBearAnimationDelay.getRandom, false, () => {
            bearSmall.state.SetAnimation(0, "idle", false);
            JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (bearSmall.state, "idle", () => {
                animationDelayTimer.Start (smallBearAnimationDelay.getRandom);
            });
        });

        SpineAnimationUtils.PlaySoundEvents (star.state);

        // The star layers four looping animations on tracks 0–3. Only track 0 is later replaced by
        // click sequences, and each sequence ends by setting track 0 back to looping "idle".
        star.state.SetAnimation(0, "idle", true);
        star.state.SetAnimation(1, "idle_vraschenie", true);
        star.state.SetAnimation(2, "morgaet", true);
        star.state.SetAnimation(3, "idle_lodki", true);

        SpineAnimationUtils.PlaySoundEvents (bearSmall.state);
        SpineAnimationUtils.PlaySoundEvents (bearBig.state);

        // Track 0 of the big bear is replaced by the roar on approach and restored to this looping
        // "idle" when the roar completes.
        bearBig.state.SetAnimation (0, "idle", true);
        // The first run uses the delay chosen when the timer was constructed. Later runs are
        // restarted from the callback.
        animationDelayTimer.Start();

        // The component is optional. Without it, no distance sound is set up.
        PlaySoundAccordingToDistance distanceSoundController = star.GetComponent<PlaySoundAccordingToDistance> ();
        if (distanceSoundController != null) {
            distanceSoundController.Init (scenarioController.manInRocket);
        }
    }

    void Update()
    {
        // The small-bear timer only advances and fires through this tick.
        animationDelayTimer.Update ();
    }

    public override void ProcessActiveScenario ()
    {
        // Each spot sets the character idle and shows its own bubble set. Parts of the scenario
        // not listed here belong to later scenes.
        switch (scenarioController.activeScenario) {
        case SceneController.EScenarioPart.JUST_CLIMBED_4Branch:
            scenarioController.SetIdleStateForMainCharacter ();
            scenarioController.SetLookDirectionForMainCharacter (false, true);
            scenarioController.SetActiveSpeechBubbles (scenarioController.bubbleStarClickable, scenarioController.leftArrowBubble, scenarioController.rightArrow);
            break;
        case SceneController.EScenarioPart.BRANCH4_STANDING_NEAR_KEY:
            scenarioController.SetIdleStateForMainCharacter ();
            scenarioController.SetActiveSpeechBubbles (scenarioController.handBubble, scenarioController.leftArrowBubble);
            break;
        case SceneController.EScenarioPart.BRANCH4_STANDING_UNDER_BEARS:
            scenarioController.SetIdleStateForMainCharacter ();
            // The eye bubble is offered only until its animation has played once. After that the
            // up arrow takes its place.
            if (eyeClickedWhileStandingUnderBears) {
                scenarioController.SetActiveSpeechBubbles (scenarioController.leftArrowBubble, scenarioController.rightArrow, scenarioController.upArrowBubble);
            } else {
                scenarioController.SetActiveSpeechBubbles (scenarioController.eyeBubble, scenarioController.leftArrowBubble, scenarioController.rightArrow);
            }
            break;
        case SceneController.EScenarioPart.BRANCH4_STANDING_NEAR_STAR:
            scenarioController.SetIdleStateForMainCharacter ();
            scenarioController.SetActiveSpeechBubbles (scenarioController.handUpBubble, scenarioController.rightArrow);
            break;
        // Any scenario part not handled by this scene is passed on through NextLevel(true).
        default:
            scenarioController.NextLevel (true);
            break;
        }

    }

    /// <summary>
    /// Dispatches first on the active spot and then on which bubble's cached GameObject was
    /// clicked. Clicks matching nothing do nothing. Every handler hides the bubbles first, so
    /// nothing is clickable while its animation runs. Bubbles come back through
    /// ShowActiveSpeechBubbles, SetActiveSpeechBubbles or a scenario change.
    /// </summary>
    public override void ProcessBubbleClick(GameObject clicledObj)
    {
        if (scenarioController.activeScenario == SceneController.EScenarioPart.JUST_CLIMBED_4Branch) {
            if (clicledObj == scenarioController.bubbleStarClickable.gameobjCach) {
                scenarioController.HideActiveBubbles ();
                // A look-around that leaves the spot unchanged: once it completes, the same
                // bubbles return and the character idles.
                mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "von_ona", false);
                JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "von_ona", () => {
                    scenarioController.ShowActiveSpeechBubbles ();
                    scenarioController.SetIdleStateForMainCharacter ();
                });
            } else if(clicledObj == scenarioController.rightArrow.gameobjCach)
            {
                // Walks right to the key spot while the camera plays the animation of the same
                // name. On completion the achievement check runs, keyed by that name, before the
                // spot changes.
                scenarioController.ResetOverridedScale ();
                scenarioController.HideActiveBubbles ();
                mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "13_to4ka1_2", false);
                CameraAnimation.instance.PlayCameraAnimationByAnimationName("13_to4ka1_2");
                SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "13_to4ka1_2", () => {
                    scenarioController.EvaluateAchievement ("13_to4ka1_2");
                    scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH4_STANDING_NEAR_KEY);
                });              
            }
            else if(clicledObj == scenarioController.leftArrowBubble.gameobjCach)
            {
                // Walks left to the spot under the bears, with a camera animation of the same
                // name.
                scenarioController.ResetOverridedScale ();
                scenarioController.HideActiveBubbles ();
                mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "13_to4ka1_3", false);
                CameraAnimation.instance.PlayCameraAnimationByAnimationName("13_to4ka1_3");
                SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "13_to4ka1_3", () => { 
                    scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH4_STANDING_UNDER_BEARS);
                });              
            }

        } else if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH4_STANDING_NEAR_KEY) {
            if (clicledObj == scenarioController.handBubble.gameobjCach) {
                scenarioController.HideActiveBubbles ();
                // Uses the flag's value before it is set, so only the very first click gets
                // "13_oblomok".
                string animationName = playSecondAnimationNearKey ? "13_oblomok2" : "13_oblomok"; 
                if (!playSecondAnimationNearKey) {
                    playSecondAnimationNearKey = true;
                }
                // The helper handles the return to idle, so the callback here only restores the
                // bubbles.
                scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle (animationName);
                JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, animationName, () => { 
                    scenarioController.ShowActiveSpeechBubbles();
                });              
            }
            else if(clicledObj == scenarioController.leftArrowBubble.gameobjCach)
            {
                scenarioController.HideActiveBubbles ();
                scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle ("13_to4ka2_1");
                // Walks back to the start spot. The camera is driven from the manInRocket skeleton
                // using the name "13_to4ka1_2" with the flag set to true.
                CameraAnimation.instance.PlayAllCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "13_to4ka1_2", true);
                JalbenorAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "13_to4ka2_1", () => {
                    scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.JUST_CLIMBED_4Branch);
                });              
            }
        }
        else if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH4_STANDING_UNDER_BEARS) {
            if (clicledObj == scenarioController.eyeBubble.gameobjCach) {
                scenarioController.HideActiveBubbles ();
                // The eye bubble plays "lestniza_oblomok" and disables itself, tagged with this
                // scenario part's name. The completion callback switches the bubble set directly
                // without changing the spot.
                scenarioController.deersBubble.PlayAnimationAndDisable ("lestniza_oblomok", SceneController.EScenarioPart.BRANCH4_STANDING_UNDER_BEARS.ToString ());
                SpineAnimationUtils.SetCallbackAfterAnimationComplete (scenarioController.deersBubble.animationState, "lestniza_oblomok", () =>
                {
                    eyeClickedWhileStandingUnderBears = true;
                    scenarioController.SetActiveSpeechBubbles (scenarioController.leftArrowBubble, scenarioController.rightArrow, scenarioController.upArrowBubble); 
                });
            }
            else if(clicledObj == scenarioController.rightArrow.gameobjCach)
            {
                scenarioController.HideActiveBubbles ();
                scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle ("13_to4ka3_1");
                // Walks right back to the start spot. The camera reuses "13_to4ka1_3" with the
                // flag set to true.
                CameraAnimation.instance.PlayCameraAnimationByAnimationName("13_to4ka1_3", true);
                SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "13_to4ka3_1", () => { 
                    scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.JUST_CLIMBED_4Branch);
                });              
            }
            else if(clicledObj == scenarioController.leftArrowBubble.gameobjCach)
            {
                scenarioController.HideActiveBubbles ();
                // Walks left to the star. PlayAnimationWithOnCompleteCallback both starts
                // "13_to4ka3_4" and waits for it.
                CameraAnimation.instance.PlayAllCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "13_to4ka3_4");
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (mainCharacterAnimState, "13_to4ka3_4", () => { 
                    scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH4_STANDING_NEAR_STAR);
                });              
            }
            else if (clicledObj == scenarioController.upArrowBubble.gameobjCach) {
                scenarioController.HideActiveBubbles ();
                // Compares before incrementing, so exactly moveToBearAttemptsNumber approaches
                // play before refusals begin.
                if (attemptsCounter == moveToBearAttemptsNumber) {
                    if (!achievementUnlocked) {
                        achievementUnlocked = true;
                        Native.PlayServices.UnlockAchievement ("ACHIEVEMENT_ID_PLACEHOLDER");
                    }
                    // Blinking is stopped before the refusal. The callback then idles the
                    // character and brings back the same bubbles.
                    scenarioController.StopManBlinking ();
                    SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (mainCharacterAnimState, "otrizanie", () => {
                        scenarioController.SetIdleStateForMainCharacter();
                        scenarioController.ShowActiveSpeechBubbles();
                    });
                } else {
                    attemptsCounter++;
                    SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (mainCharacterAnimState, "13_k_medvedyam", () => { 
                        SoundManager.instance.PlaySoundByClipName ("rik");
                        // The big bear's child collider stays off for the length of "13_ri4anie".
                        // It is switched on again when the roar completes and the bear returns to
                        // looping idle.
                        bearBig.GetComponentInChildren<Collider2D> ().enabled = false;
                        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (bearBig.state, "13_ri4anie", () => { 
                            bearBig.GetComponentInChildren<Collider2D> ().enabled = true;
                            bearBig.state.SetAnimation (0, "idle", true);});
                        // The character's retreat starts at the "ot_medvedya" event inside the
                        // bear's roar, not at its end, so the two overlap. Bubbles return only
                        // after the retreat finishes.
                        SpineAnimationUtils.RegisterAnimationEvent (bearBig.state, "ot_medvedya", () => {
                            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (mainCharacterAnimState, "13_ot_medvedya", () => {
                                scenarioController.SetIdleStateForMainCharacter();
                                scenarioController.ShowActiveSpeechBubbles();
                            });
                        }, 1);
                    });
                }
            }
        }
        else if (scenarioController.activeScenario == SceneController.EScenarioPart.BRANCH4_STANDING_NEAR_STAR) {
            if (clicledObj == scenarioController.handUpBubble.gameobjCach) {
                scenarioController.HideActiveBubbles ();
                // The star's track 0 becomes "13_smotrit" while the character plays "mne_naverkh".
                // Then the star runs "13_aga" and "13_k_4eloveku" in turn, is set back to looping
                // idle, and only the up arrow is offered.
                star.state.SetAnimation (0, "13_smotrit", false);
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (mainCharacterAnimState, "mne_naverkh", () => {
                    SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (star.state, "13_aga", () => { 
                        star.state.SetAnimation (0, "13_k_4eloveku", false);
                        SpineAnimationUtils.SetCallbackAfterAnimationComplete (star.state, "13_k_4eloveku", () => { 
                            star.state.SetAnimation (0, "idle", true);
                            scenarioController.SetActiveSpeechBubbles (scenarioController.upArrowBubble); 
                        });
                    });           
                });         
            }
            else if(clicledObj == scenarioController.rightArrow.gameobjCach)
            {
                scenarioController.HideActiveBubbles ();
                // Walks right back under the bears, with the camera driven by "13_to4ka3_4" and
                // the flag set to true.
                CameraAnimation.instance.PlayAllCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "13_to4ka3_4", true);
                scenarioController.PlayAnimationOnMainCharacterAndReturnToIdle ("13_to4ka4_3");
                SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "13_to4ka4_3", () => { 
                    scenarioController.ChangeActiveScenario(SceneController.EScenarioPart.BRANCH4_STANDING_UNDER_BEARS);
                });              
            } else if (clicledObj == scenarioController.upArrowBubble.gameobjCach) {
                scenarioController.HideActiveBubbles ();
                // After "13_posadka", branch 5 is activated, and the character, the star and the
                // camera all start "13_naverh" together. Completion is watched on the star's
                // track, which then idles and offers only the gear bubble.
                mainCharacterAnimState.SetAnimation (mainTrackIdxForAnims, "13_posadka", false);
                SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "13_posadka", () => {
                    scenarioController.ActivateBranch (5);
                    mainCharacterAnimState.SetAnimation (mainTrackIdxForAnims, "13_naverh", false);
                    star.state.SetAnimation (0, "13_naverh", false);
                    CameraAnimation.instance.PlayAllCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "13_naverh", false);
                    SpineAnimationUtils.SetCallbackAfterAnimationComplete (star.state, "13_naverh", () => {
                        scenarioController.SetIdleStateForMainCharacter();
                        star.state.SetAnimation(0, "idle", true);
                        scenarioController.SetActiveSpeechBubbles(scenarioController.gearBubble);
                    });
                });
            }

            // This is a separate if, not part of the chain above. The gear bubble is reached while
            // the spot is still BRANCH4_STANDING_NEAR_STAR, right after the ride up.
            if (clicledObj == scenarioController.gearBubble.gameobjCach) {
                scenarioController.HideActiveBubbles ();
                // "govorit" runs on track 2 on top of "rasskaz", which plays on
                // mainTrackIdxForAnims as the final argument of this call selects.
                mainCharacterAnimState.SetAnimation (2, "govorit", false);
                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (mainCharacterAnimState, "rasskaz", () => {
                    SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (star.state, "net", () => {
                        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback (mainCharacterAnimState, "vzyal", () => {
                            mainCharacterAnimState.SetAnimation(mainTrackIdxForAnims, "13_na_vetku", false);
                            CameraAnimation.instance.PlayCameraAnimationBySpineAnimationName(scenarioController.manInRocket, "13_na_vetku");
                            // The "razvorot" event inside "13_na_vetku" turns the character
                            // mid-animation instead of waiting for the animation to finish.
                            SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, "razvorot", () => {
                                scenarioController.SetLookDirectionForMainCharacter(false, true);
                            }, 1);
                            scenarioController.StopManBlinking();
                            // The z change is applied as "13_na_vetku" starts, before branch 6 is
                            // activated on completion.
                            Utility.SetZLocalPos (mainCharacterTransf, Z_POS_ON_6_BRANCH);
                            SpineAnimationUtils.SetCallbackAfterAnimationComplete (mainCharacterAnimState, "13_na_vetku", () => {
                                scenarioController.ActivateBranch (6);
                                star.state.SetAnimation (0, "13_poka", false);
                                // "13_nazad" is queued after "13_poka" on track 0 with no delay.
                                // The "man" event in the star's state then calls ChapterComplete,
                                // turns the character and switches to BRANCH6_JUST_CAME. The idle
                                // below is set immediately, before that event fires.
                                star.state.AddAnimation (0, "13_nazad", false, 0);
                                SpineAnimationUtils.RegisterAnimationEvent (star.state, "man", () => {
                                    ChaptersManager.ChapterComplete (false);
                                    scenarioController.SetLookDirectionForMainCharacter (true, true);
                                    scenarioController.ChangeActiveScenario (SceneController.EScenarioPart.BRANCH6_JUST_CAME);
                                }, 1);
                                scenarioController.SetIdleStateForMainCharacter ();
                            });
                        });
                    });
                }, mainTrackIdxForAnims);
            }
        }
    }
}
