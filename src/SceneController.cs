/*
 * Drives one scene built from branch chapter objects, each loaded from chapterObjects and run by a
 * BaseScenario10_17Controller. Awake picks the starting branch from the current chapter and
 * preloads neighbouring branches. It also sets up the main character's skin, scale, bones and
 * blink timer. The current controller gets two kinds of input: ChangeActiveScenario stores a new
 * EScenarioPart and calls its ProcessActiveScenario, and Update sends clicks on Bubble-tagged
 * objects to its ProcessBubbleClick. Controllers call back here to show or hide speech bubbles,
 * turn and animate the character, change scenario, or move on with NextLevel, which advances
 * currentBranch to the next chapter object.
 */
using Spine;
using Spine.Unity;
using System.Collections;
using UnityEngine;

public class SceneController : MonoBehaviour
{
    /// <summary>
    /// These are the scenario steps across all branches. Each value's name is also passed through
    /// ToString to every shown bubble's show animation, so renaming a value changes the string the
    /// bubbles receive.
    /// </summary>
    public enum EScenarioPart
    {
        //Branch1
        START_FLY,
        LANDED,
        LEFT_ARROW_CLICKED_AFTER_LANDING,
        STANDING_NEAR_STAR,                                  //Standing under the star ship and you consider the star on a tree
        BACK_TO_LANDING_ZONE,                                //You're back to the place where you've just landed
        TALKING_TO_STAR,                                     //You're talking to star and it says something to you
        STAR_MOVING_FOR_STAIRS,                              //The star is moving to the stairs and following you
        MAN_TELLS_THE_STORY,                                 //The man tells the story
        UP_ARROW,                                            //The up arrow is activate. If you click on it your character is climbing the stairs.
        MOVING_BY_STAIRS,

        //Branch2
        JUST_CLIMBED_TO_THE_SECOND_BRANCH,
        MOVING_TO_HOUSE_BRANCH_2,
        STANDING_UNDER_HOUSE_BRANCH_2,

        //Branch3
        MAN_MOVES_TO_THIRD_BRANCH,
        JUST_CLIMBED_TO_THE_THIRD_BRANCH,
        STANDING_NEAR_STAR_BRANCH_3,

        STANDING_NEAR_DEERS,
        LEFT_EDGE_OF_THE_THIRD_BRANCH,
        STANDING_NEAR_DEERS_WITH_BUSH,

        //Branch4
        JUST_CLIMBED_4Branch,
        BRANCH4_STANDING_NEAR_KEY,
        BRANCH4_STANDING_UNDER_BEARS,
        BRANCH4_STANDING_NEAR_STAR,

        //Branch6
        BRANCH6_JUST_CAME,

        //Branch8
        BRANCH8_JUST_CAME,
        BRANCH8_POINT2,
        BRANCH8_NEAR_STARS,
        BRANCH8_LEFT_EDGE,

        //Branch9
        BRANCH9_JUST_CAME,
        BRANCH9_SUN_POINT2,
        BRANCH9_MOON_POINT3,

        SCENE17_IN_SHIP,

        NONE
    }

    /// <summary>
    /// Handed to BackgroundInstances as its speed coefficient in Awake.
    /// </summary>
    public float backgroundScrollSpeed;
    public RandomFloat eyeBlinkDelay;
    /// <summary>
    /// Drives repeated blinking. Its callback restarts it with a fresh random delay, and it only
    /// advances through the Update call in this component's Update.
    /// </summary>
    private BaseTimer eyeBlinkTimer;

    public SkeletonAnimation objectsOnTree;
    public SkeletonAnimation manInRocket;
    [SpineBone(dataField = "manInRocket")] public string boneNameToRotateCharacter;         //bone that we want to rotate over 
    [SpineBone(dataField = "manInRocket")] public string headBoneName;
    /// <summary>
    /// These bones are looked up in Awake from the two inspector bone names and the bone named
    /// telo, so they are set at runtime rather than in the inspector.
    /// </summary>
    [HideInInspector] public Bone headBoneOfMainCharacter;
    [HideInInspector] public Bone boneToRotateMainCharacter;
    [HideInInspector] public Bone bodyBoneMainCharacter;

    [Header("Speech Bubbles:")]
    public SpeechBubbleController eyeBubble;
    public SpeechBubbleController leftArrowBubble;
    public SpeechBubbleController rightArrow;
    public SpeechBubbleController upArrowBubble;
    public SpeechBubbleController talkToStarBubble;
    public SpeechBubbleController gearBubble;
    public SpeechBubbleController starBubble;
    public SpeechBubbleController arrowToHouse;
    public SpeechBubbleController arrowLeftWithTail;
    public SpeechBubbleController arrowRightWithTail;
    public SpeechBubbleController starWithStairsBubble;
    public SpeechBubbleController storyAboutTheFlyBubble;
    public SpeechBubbleController actionStairs;
    public SpeechBubbleController deersBubble;
    public SpeechBubbleController handBubble;
    public SpeechBubbleController handUpBubble;
    public SpeechBubbleController bubbleStarClickable;

    /// <summary>
    /// Indexed by branch. currentBranch, NextLevel, ActivateBranch and UnloadChapterObject all
    /// index into it, so every index a chapter reaches must hold an entry.
    /// </summary>
    [SerializeField] private ChapterObjectData10_17[] chapterObjects;

    [Header("Audio")]
    [SerializeField] [AudioResourcesFile] private string backgroundMusic;
    [SerializeField] private float backgroundMusicFadeInTime;

    /// <summary>
    /// Only ChangeActiveScenario sets this, so every change also runs the unload checks and the
    /// current controller's processing.
    /// </summary>
    public EScenarioPart activeScenario
    {
        get;
        private set;
    }

    public const int BACKGROUND_Z = 15;
    /// <summary>
    /// The body animations use this track. Blinking uses track 1 and the talking animations use
    /// track 2, so those layer over it.
    /// </summary>
    public const int mainTrackIdxForAnims = 0;
    private const int MAN_CHARACTER_Z = 11;
    private const float CHARACTER_SCALE = 0.23f;

    /// <summary>
    /// This stays null until SetActiveSpeechBubbles is first called. The show and hide methods read
    /// it, so a controller must set bubbles before calling them.
    /// </summary>
    private SpeechBubbleController[] currentSpeechBubbles;              //Active speech bubbbles
    /// <summary>
    /// Index into chapterObjects of the branch whose controller is current.
    /// </summary>
    private int currentBranch;
    private BaseScenario10_17Controller currentScenarioController;
    private AchievementData curiousAchievementData;

    private RaycastHit2D hit2D;

    public float allLevelsCompleteFadeOutTime = 0.33f;

    void Awake()
    {
        // Saved achievement progress is loaded, or fresh progress is created when nothing is
        // saved.
        curiousAchievementData = SavedData.GetAchievementData();
        if (curiousAchievementData == null)
        {
            curiousAchievementData = new AchievementData(4);
        }

        BackgroundInstances.ShowOnlyMainBackground();
        BackgroundInstances.SetSpeedCoefficient(backgroundScrollSpeed);

        // When the timer fires, morgaet plays once on track 1 and the timer starts again with a
        // new random delay, so blinks keep coming at random intervals.
        eyeBlinkTimer = new BaseTimer(eyeBlinkDelay.getRandom, false, () =>
        {
            manInRocket.state.SetAnimation(1, "morgaet", false);
            eyeBlinkTimer.Start(eyeBlinkDelay.getRandom);
        });

        SpineAnimationUtils.PlaySoundEvents(objectsOnTree.state);
        // Initialize runs before the bone lookups below because FindBone needs the built skeleton.
        manInRocket.Initialize(false);

        boneToRotateMainCharacter = manInRocket.skeleton.FindBone(boneNameToRotateCharacter);
        headBoneOfMainCharacter = manInRocket.skeleton.FindBone(headBoneName);
        bodyBoneMainCharacter = manInRocket.skeleton.FindBone("telo");
        objectsOnTree.state.SetAnimation(0, "idle", true);

        // The chapter number picks the starting branch. Chapter 6 starts at index 0 with index 1
        // preloaded, chapter 7 at index 2 with 1 and 3 preloaded, and chapter 8 at index 4 with 3,
        // 5 and 6 preloaded. Any other chapter loads no branch here. Preloaded entries are only
        // loaded and inited, while the starting one is also set up for its chapter.
        if (ChaptersManager.getCurrentChapter == 6)
        {
            currentBranch = 0;
            SetupCurrentBranchAsChapter();
            chapterObjects[1].LoadChapterObject(transform).Init(this);               //Branch2 is ready.
            // Chapter 6 fades the music in over backgroundMusicFadeInTime along a linear curve.
            // Chapters 7 and 8 mix it in from the current volume instead.
            SoundManager.instance.SetNewBackgroundMusic(backgroundMusic, AnimationCurve.Linear(0, 0, 1, 1), backgroundMusicFadeInTime);
        }
        else if (ChaptersManager.getCurrentChapter == 7)
        {
            SetManSlotsColor();
            currentBranch = 2;
            SetupCurrentBranchAsChapter();
            chapterObjects[1].LoadChapterObject(transform).Init(this);               //Branch2 is ready.
            chapterObjects[3].LoadChapterObject(transform).Init(this);               //Branch4 is ready.
            SoundManager.instance.MixNewBackgroundMusicFromCurVolLvl(backgroundMusic, true);
        }
        else if (ChaptersManager.getCurrentChapter == 8)
        {
            SetManSlotsColor();
            currentBranch = 4;
            SetupCurrentBranchAsChapter();
            chapterObjects[3].LoadChapterObject(transform).Init(this);               //Branch4 is ready.
            chapterObjects[5].LoadChapterObject(transform).Init(this);               //Branch6 is ready.
            chapterObjects[6].LoadChapterObject(transform).Init(this);               //Branch8 is ready.
            SoundManager.instance.MixNewBackgroundMusicFromCurVolLvl(backgroundMusic, true);
        }

        // The skin comes from the saved SelectedMan index, or 0 when none is saved.
        manInRocket.GetComponent<CustomSkin>().SetSkinByIndex(PlayerPrefs.GetInt("SelectedMan", 0), manInRocket);
        SpineAnimationUtils.PlaySoundEvents(manInRocket.state);
        // Each of the three named events on the man plays govorit2 once on track 2, over the body
        // animation on track 0.
        SpineAnimationUtils.PlayAnimationByEvent(manInRocket.state, "naverkh_4el_sound", "govorit2", 2, false);
        SpineAnimationUtils.PlayAnimationByEvent(manInRocket.state, "von_ona_sound", "govorit2", 2, false);
        SpineAnimationUtils.PlayAnimationByEvent(manInRocket.state, "detal_4el_sound", "govorit2", 2, false);

        SetMainCharacterScale();
    }

    public void SetMainCharacterScale()
    {
        // Both axes of the root bone get CHARACTER_SCALE, so the whole skeleton shrinks uniformly
        // to 0.23.
        manInRocket.skeleton.FindBone("root").scaleX = CHARACTER_SCALE;
        manInRocket.skeleton.FindBone("root").scaleY = CHARACTER_SCALE;
    }

    public void EvaluateAchievement(string animName)
    {
        // Once the achievement is unlocked, calls do nothing. Otherwise the step is logged and
        // evaluated, the platform achievement is unlocked when the data reports completion, and
        // progress is saved after every evaluated step, whether or not it unlocked.
        if (!curiousAchievementData.isUnlocked)
        {
            Debug.Log(string.Format("EvaluateAchievement part: {0}", animName));

            if (curiousAchievementData.EvaluateAchievement(animName))
            {
                Native.PlayServices.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
            }

            SavedData.SaveAchievemntData(curiousAchievementData);
        }
    }

    private void SetupCurrentBranchAsChapter()
    {
        // The current branch is loaded and inited, then set up for a chapter start, rather than
        // activated and processed as NextLevel does.
        currentScenarioController = chapterObjects[currentBranch].LoadChapterObject(transform);
        currentScenarioController.Init(this);
        currentScenarioController.SetupSceneForChapter();
    }

    private void SetManSlotsColor()
    {
        foreach (Slot slot in manInRocket.skeleton.Slots)
        {
            // These five slots are skipped and keep their alpha. Every other slot is set fully
            // opaque.
            if (slot.data.name == "detal" || slot.data.name == "rot3" || slot.data.name == "rot2" || slot.data.name == "rot1" || slot.data.name == "veki")
            {
                continue;
            }
            else
            {
                slot.a = 1;                                             //No more transparent parts of man
            }
        }
    }
    public void UnloadChapterObject(int atIndex)
    {
        chapterObjects[atIndex].UnloadChapterObject();
    }

    public void Scene17Complete()
    {
        ChaptersManager.ChapterComplete(true);
    }

    public void Activate17Scene()
    {
        // The black-out animates first and Load17Scene starts from its callback, so the scene swap
        // happens while the screen is covered.
        SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(() => StartCoroutine(Load17Scene()), true, false);
    }

    private IEnumerator Load17Scene()
    {
        // Destroy takes effect at the end of the frame. The wait lets the tree objects actually go
        // before UnloadUnusedAssets releases what they used.
        Destroy(objectsOnTree.transform.parent.gameObject);
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
        yield return new WaitForEndOfFrame();

        // NextLevel(false) loads the next branch without processing it. ChangeActiveScenario then
        // processes it once, with SCENE17_IN_SHIP already active.
        NextLevel(false);
        ChangeActiveScenario(EScenarioPart.SCENE17_IN_SHIP);
        CameraAnimation.instance.PlayCameraAnimationByAnimationName("MoveToScene17");
        SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(() => { }, false, false);
    }

    public void NextLevel(bool changeScenario = true)
    {
        // Moves to the next chapter object, for example from index 2 to 3, then loads, inits and
        // activates it. With changeScenario true it also processes the current activeScenario at
        // once, which lets a controller that does not handle a part pass it on.
        currentBranch++;

        currentScenarioController = chapterObjects[currentBranch].LoadChapterObject(transform);
        currentScenarioController.Init(this);
        currentScenarioController.ActivateScenario();

        if (changeScenario)
            currentScenarioController.ProcessActiveScenario();
    }

    public void ActivateBranch(int index)
    {
        // Loads and inits a branch without making it current, so it is ready before NextLevel
        // reaches that index.
        chapterObjects[index].LoadChapterObject(transform).Init(this);
    }

    #region Interactive Objects Managing
    /// <summary>
    /// Sets new speech bubbles to the scene and activating them
    /// </summary>
    public void SetActiveSpeechBubbles(params SpeechBubbleController[] activeBubbles)
    {
        currentSpeechBubbles = activeBubbles;
        ShowActiveSpeechBubbles();
    }

    public void ShowActiveSpeechBubbles()
    {
        // More than one bubble plays the group sound. A single bubble, or an empty set, plays the
        // single sound.
        if (currentSpeechBubbles.Length > 1)
        {
            SoundManager.instance.PlayInteractiveBubblesSound_Group();
        }
        else
        {
            SoundManager.instance.PlayInteractiveBubblesSound_Single();
        }


        for (int i = 0; i < currentSpeechBubbles.Length; i++)
            currentSpeechBubbles[i].PlayShowAnimation(activeScenario.ToString(), true);
    }

    public void HideActiveBubbles()
    {
        for (int i = 0; i < currentSpeechBubbles.Length; i++)
            currentSpeechBubbles[i].PlayHideAnimation();
    }

    public void HideActiveBubbles(System.Action onCompleteCallback)
    {
        HideActiveBubbles();
        // The callback is tied to the first bubble's fade-out animation, so at least one bubble
        // must be active when this is called.
        SpineAnimationUtils.SetCallbackAfterAnimationComplete(currentSpeechBubbles[0].animationState, currentSpeechBubbles[0].fadeOutAnimation, onCompleteCallback);
    }
    #endregion

    #region ScenarioManagement
    private void SetLocalZForTransform(Transform transf, float z)
    {
        Vector3 newPos = transf.localPosition;
        newPos.z = z;
        transf.localPosition = newPos;
    }

    public void ChangeActiveScenario(EScenarioPart newScenario)
    {
        // Every chapter object is given the new scenario to check for unloading before the
        // scenario becomes active and before the current controller runs.
        for (int i = 0; i < chapterObjects.Length; i++)
        {
            chapterObjects[i].CheckUnloadState(newScenario);
        }

        activeScenario = newScenario;
        currentScenarioController.ProcessActiveScenario();
    }
    #endregion

    #region Character Management
    /// <summary>
    /// Sets direction where should the main character look after rotating.
    /// </summary>
    /// <param name="right">If true the main character will look to the right</param>
    /// <param name="worldScale">Mirrors for world scale if true.</param>
    public void SetLookDirectionForMainCharacter(bool right, bool worldScale = true, string rotateByBone = null)
    {
        if (rotateByBone != null)
        {
            SetLookDirectionForMainCharacter(right, manInRocket.skeleton.FindBone(rotateByBone), worldScale, true);
        }
        else
        {
            SetLookDirectionForMainCharacter(right, boneToRotateMainCharacter, worldScale, true);
        }
    }

    /// <summary>
    /// Sets direction where should the main character look after rotating.
    /// </summary>
    /// <param name="right">If true the main character will look to the right</param>
    /// <param name="worldScale">Mirrors for world scale if true.</param>
    public void SetLookDirectionForMainCharacter(bool right, Bone bone, bool worldScale = true, bool xAxisIsHorizontal = true)
    {
        // The direction is 1 for right and -1 for left. With worldScale set, the mirroring of the
        // bone's parents is taken into account. For example, a bone under a mirrored parent that
        // is asked to face right gets direction -1.
        float direction = right ? 1 : -1;

        // Bones without a parent skip this step and keep the plain direction.
        if (worldScale && bone.Parent != null)
            direction *= Mathf.Sign(bone.Parent.WorldScaleX);

        if (xAxisIsHorizontal)
        {
            // The override is 1 when the bone's own scale already points the wanted way and -1
            // when it must be mirrored. For example, scaleX 0.5 with direction -1 gives -1.
            bone.scaleXOverride = Mathf.Sign(bone.scaleX) == direction ? 1 : -1;
        }
        else
        {
            bone.scaleYOverride = Mathf.Sign(bone.scaleX) == direction ? 1 : -1;
        }

    }

    public void ResetOverridedScale()
    {
        // Clears the override only on the rotate bone, which undoes the default form of
        // SetLookDirectionForMainCharacter. A bone chosen by name keeps its override.
        boneToRotateMainCharacter.ResetOverridedScale();
    }

    public void SetIdleStateForMainCharacter()
    {
        // The body track returns to looping idle, and blinking restarts without an immediate
        // blink.
        manInRocket.state.SetAnimation(mainTrackIdxForAnims, "idle", true);
        PlayManEyesBlinkingAnim(false);
    }

    public void PlayManEyesBlinkingAnim(bool playImmediately = true)
    {
        // A running timer is left alone, so repeated calls do not restart the countdown.
        if (eyeBlinkTimer.isActive)
            return;

        // An immediate blink plays only when track 1 is free, so a blink in progress is not cut
        // off.
        if (playImmediately && manInRocket.state.GetCurrent(1) == null)
        {
            manInRocket.state.SetAnimation(1, "morgaet", false);
        }

        eyeBlinkTimer.Start();
    }

    public void StopManBlinking()
    {
        eyeBlinkTimer.Pause();
    }

    public void PlayAnimationOnMainCharacterAndReturnToIdle(string animNam, int track = mainTrackIdxForAnims, bool resetScaleOverride = true)
    {
        // By default the scale override is cleared first, so the animation plays with its own
        // facing.
        if (resetScaleOverride)
        {
            ResetOverridedScale();
        }

        manInRocket.state.SetAnimation(track, animNam, false);
        // Idle is always queued on the main track, even when the animation went to another track.
        // In that case idle follows whatever track 0 is playing.
        manInRocket.state.AddAnimation(mainTrackIdxForAnims, "idle", true, 0);
    }

    public void PointOnArrowAndReturnBubbles()
    {
        // The bubbles return after von_ona completes. currentSpeechBubbles is unchanged, so the
        // same set is shown again.
        PlayAnimationOnMainCharacterAndReturnToIdle("von_ona", mainTrackIdxForAnims, true);
        JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(manInRocket.state, "von_ona", () =>
        {
            ShowActiveSpeechBubbles();
        });
    }
    #endregion

    #region Updates
    void Update()
    {
        eyeBlinkTimer.Update();

        // A left-button press casts a 2D ray. Bubble-tagged hits go to the current controller with
        // the collider's object, and Interactive-tagged hits go to the IInteractiveObject on the
        // hit transform, which must be present. Misses and other tags are ignored.
        if (Input.GetMouseButtonDown(0))
        {
            hit2D = JalbenorUtils.Raycast2D();
            if (hit2D.transform != null)
            {
                if (hit2D.transform.CompareTag("Bubble"))
                    currentScenarioController.ProcessBubbleClick(hit2D.collider.gameObject);
                else if(hit2D.transform.CompareTag("Interactive"))
                {
                    hit2D.transform.GetComponent<IInteractiveObject>().OnInteraction();
                }
            }
        }
    }
    #endregion
}
