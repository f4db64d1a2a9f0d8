/*
 * Runs one scene through a ScenarioBuilder found on the same object. Awake sets the background
 * scroll speed and music, prepares the objects, applies the saved man skin, and then plays,
 * completing the chapter when the builder's scenario ends. Play first hooks Spine event and
 * animation-start callbacks that add sounds and talking animations, and then hands control to the
 * builder. EvaluateAchievement counts calls toward an unlock, and clicked bubbles forward to their
 * IClickable component.
 */
using System;
using Native;
using ScenarioBuilder_Namespace;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;

public class Scene19ScenarioController : ScenarionControllerWithSelfUpdate
{
    public float backgroundScrollSpeed;

    [SerializeField]
    [AudioResourcesFile]
    private string backgroundMusic;

    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation mainCharacter;

    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation choiceBubble;

    [SerializeField] private CustomSkin manCharacterSkinComponent;

    private int achievementCounter;
    private bool achievementUnlocked;

    [SerializeField]
    [GetComponentInEditor]
    private ScenarioBuilder scenarioBuilder;

    private void Awake()
    {
        BackgroundInstances.SetSpeedCoefficient(backgroundScrollSpeed);
        SoundManager.instance.MixNewBackgroundMusicFromCurVolLvl(backgroundMusic);

        SetupScenarioObjects();
        // The PlayerPrefs key SelectedMan falls back to skin index 0 when nothing has been saved.
        manCharacterSkinComponent.SetSkinByIndex(PlayerPrefs.GetInt("SelectedMan", 0));
        Play(() => { ChaptersManager.ChapterComplete(true); });
    }

    public override void SetupScenarioObjects()
    {
        // The camera is anchored to the top before the base setup and the builder's animations
        // run.
        CameraAnimation.instance.SetCameraAnchoredPosition(GameConstants.VECTOR3_ZERO, true, CameraAnimation.EAncorType.TOP);
        base.SetupScenarioObjects();
        scenarioBuilder.Init();
        scenarioBuilder.SetupAnimations();
    }

    public override void Play(Action onComplete = null)
    {
        mainCharacter.state.Event += ProcessManEvents;
        // The callback fires each time this animation starts and adds a sound and the repeated
        // talking animation on top of it.
        SpineAnimationUtils.SetCallbackAtAnimationStart(mainCharacter.state, "19_otdai_lodki",
            () =>
            {
                SoundManager.instance.PlaySoundByClipName("otdai_lodki");
                SpineAnimationUtils.PlayAnimationGivenNumberOfTimes(
                    mainCharacter.state, "govorit", 9, 2);
            }, true);
        SpineAnimationUtils.SetCallbackAtAnimationStart(choiceBubble.state, "fade_in",
            () => { SoundManager.instance.PlayInteractiveBubblesSound_Complex(); });
        scenarioBuilder.RunScenario(onComplete);
    }

    private void ProcessManEvents(AnimationState evenAnimState, int trackIndex, Event e)
    {
        if (e.Data.name == "ura_man_sound")
        {
            // This runs on track 2, so govorit2 plays once and govorit is queued after it with no
            // delay without replacing what other tracks play.
            mainCharacter.state.SetAnimation(2, "govorit2", false);
            mainCharacter.state.AddAnimation(2, "govorit", false, 0);
        }
        else if (e.Data.name == "nachodka_sound")
        {
            SpineAnimationUtils.PlayAnimationGivenNumberOfTimes(
                mainCharacter.state, "govorit", 9, 2);
        }
    }

    public void EvaluateAchievement()
    {
        // Once unlocked, the counter stops, so the unlock call happens at most once per instance:
        // the third call unlocks, and a fourth call does nothing.
        if (!achievementUnlocked)
        {
            achievementCounter++;

            if (achievementCounter == 3)
            {
                PlayServices.UnlockAchievement("SCIENTIST_SCHOLARSHIP_ACHIEVEMENT_ID");
                achievementUnlocked = true;
            }
        }
    }

    public override void BubbleClicked(GameObject clickedObj)
    {
        // A clicked object without an IClickable component is ignored.
        IClickable clickableObj = clickedObj.GetComponent<IClickable>();

        if (clickableObj != null)
        {
            clickableObj.Clicked();
        }
    }
}
