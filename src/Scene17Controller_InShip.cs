/*
 * Plays the in-ship story scene. ActivateScenario shows the object, loops one shared animation on
 * the sun, moon and treasure skeletons, places the main character and poses it at the first frame
 * of "17_rasskaz". ProcessActiveScenario waits one second and then runs a chain of completion
 * callbacks: the story, the sun and moon replies, the two thief bubbles, the opening of lyuk, and
 * finally the arrowDownWithTail bubble. Clicking that arrow plays "17_zaglyanul", whose "17_ztm"
 * event calls scenarioController.Scene17Complete.
 */
using Spine.Unity;
using UnityEngine;

public class Scene17Controller_InShip : BaseScenario10_17Controller
{
    /// <summary>
    /// Объекты со сцены
    /// </summary>
    [SceneSkeleton(parent = "ObjectsInShipPivot")]
    public SkeletonAnimation sun;
    
    [SceneSkeleton(parent = "ObjectsInShipPivot")]
    public SkeletonAnimation moon;
    
    [SceneSkeleton(parent = "ObjectsInShipPivot")]
    public SkeletonAnimation treasure;

    [SceneSkeleton(parent = "ObjectsInShipPivot")]
    public SkeletonAnimation lyuk;
    
    [SceneSpeechBubble] public SpeechBubbleController thiefMoonStory;
    [SceneSpeechBubble] public SpeechBubbleController thiefSunStory;
    [SceneSpeechBubble] public SpeechBubbleController arrowDownWithTail;
    
    private const string HERO_IN_SHIP_ANIM = "geroi_v_ribe";
    /// <summary>
    /// Local z given to the main character in this scene, while its x and y come from the sun's
    /// parent.
    /// </summary>
    private const float MAN_Z_POSITION     = 15.0f;

    public override void ActivateScenario()
    {
        Debug.Log("ActivateScenario");
        
        base.gameObject.SetActive(true);
        // The sun, moon and treasure all loop HERO_IN_SHIP_ANIM on the main track until the story
        // chain layers other animations over them.
        sun.state.SetAnimation(mainTrackIdxForAnims, HERO_IN_SHIP_ANIM, true);
        SpineAnimationUtils.PlaySoundEvents(sun.state);
        moon.state.SetAnimation(mainTrackIdxForAnims, HERO_IN_SHIP_ANIM, true);
        treasure.state.SetAnimation(mainTrackIdxForAnims, HERO_IN_SHIP_ANIM, true);

        //Anims//
        mainCharacterAnimState.ClearTracks();
        // All of the character's tracks are cleared first, so nothing from the previous scene
        // keeps playing. The events registered next start talking animations on track 3.
        SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState,
            "nachodka_sound",
            () => {
                SpineAnimationUtils.PlayAnimationGivenNumberOfTimes(mainCharacterAnimState, "govorit", 9, 3);
            });
        SpineAnimationUtils.PlayAnimationByEvent(mainCharacterAnimState,"lesenka_4el_sound", "govorit2", 3);

        mainCharacterTransf.localPosition = new Vector3(sun.transform.parent.localPosition.x , 
                                                        sun.transform.parent.localPosition.y, 
                                                        MAN_Z_POSITION);
        // Posing at time 0 without looping shows the first frame of "17_rasskaz" before the timed
        // story actually plays it.
        scenarioController.manInRocket.skeleton.PoseWithAnimation("17_rasskaz", 0f, false);
        
        scenarioController.PlayManEyesBlinkingAnim();

        SpineAnimationUtils.PlaySoundEvents(thiefMoonStory.animationState);
        SpineAnimationUtils.PlaySoundEvents(thiefSunStory.animationState);

    }

    public override void ProcessActiveScenario()
    {
        // The story starts after a one-second timer rather than at once.
        TimersManager.AddTimer(1f, ManTellsStoryToSunAndMoon);
    }

    private void ManTellsStoryToSunAndMoon()
    {
        scenarioController.StopManBlinking();
        
        // The character uses track 2 for the story. Then the sun's "net" on track
        // mainTrackIdxForAnims + 1 plays alongside the moon's "net" on track 1, whose completion
        // continues the chain.
        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "17_rasskaz", () =>
        {
            scenarioController.PlayManEyesBlinkingAnim();
            sun.state.SetAnimation(mainTrackIdxForAnims + 1, "net", false);

            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(moon.state, "net", () =>
            {
                SoundManager.instance.PlaySoundByClipName("vor_sun");
                thiefSunStory.PlayIdleAnimationAndDisable(null, false);

                // Each thief bubble waits for the previous one's idleAnim to complete, so the sun
                // thief's story plays before the moon thief's, and "vniz" comes last.
                SpineAnimationUtils.SetCallbackAfterAnimationComplete(thiefSunStory.animationState, thiefSunStory.idleAnim, ()=>
                {
                    scenarioController.StopManBlinking();
                    mainCharacterAnimState.SetAnimation(2, "17_slushaet", false);
                    thiefMoonStory.PlayIdleAnimationAndDisable(null, false);

                    SpineAnimationUtils.SetCallbackAfterAnimationComplete(thiefMoonStory.animationState, thiefMoonStory.idleAnim, ()=>
                    {
                        thiefSunStory.PlayAnimationAndDisable("vniz");

                        SpineAnimationUtils.SetCallbackAfterAnimationComplete(thiefSunStory.animationState, "vniz", ()=> {
                            lyuk.state.SetAnimation(mainTrackIdxForAnims, "open", false);

                            // The sun's "open" plays on track 1 while lyuk opens. After it,
                            // "17_aga" plays on track 2, and only then is the arrow bubble shown.
                            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(sun.state, "open", ()=>{                                
                                SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(mainCharacterAnimState, "17_aga", ()=>{
                                    scenarioController.PlayManEyesBlinkingAnim();                     
                                    scenarioController.SetActiveSpeechBubbles(new SpeechBubbleController[] {arrowDownWithTail});
                                }, 2);
                            }, 1);
                        });
                    });
                });
            }, 1);
        }, 2);
    }

    public override void ProcessBubbleClick(GameObject clicledObj)
    {
        // Only arrowDownWithTail is handled, and other clicked objects are ignored. "17_zaglyanul"
        // plays on track 1, and its "17_ztm" event ends the scene.
        if (clicledObj == arrowDownWithTail.gameobjCach)
        {
            scenarioController.StopManBlinking();
            scenarioController.HideActiveBubbles();
            mainCharacterAnimState.SetAnimation(1, "17_zaglyanul", false);

            SpineAnimationUtils.RegisterAnimationEvent(mainCharacterAnimState, "17_ztm", ()=> { scenarioController.Scene17Complete();});
        }
    }
}
