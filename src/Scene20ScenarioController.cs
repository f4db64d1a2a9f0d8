/*
 * Runs the scene through its ScenarioBuilder and loads the thank-you text's Spine data for the
 * saved language. Awake sets the background speed and music, sets up the objects and plays. Setup
 * swaps the text skeleton, anchors the camera to the bottom, prepares the builder's animations and
 * turns on sound events for both ships. Play attaches start handlers that play sounds when bubble
 * animations begin, and ManulUpdate reloads the text whenever the saved language differs from the
 * one last applied.
 */
using System;
using JetBrains.Annotations;
using Native;
using ScenarioBuilder_Namespace;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;

public class Scene20ScenarioController : ScenarionControllerWithSelfUpdate
{
    public float backgroundScrollSpeed;

    [SerializeField]
    [AudioResourcesFile]
    private string backgroundMusic;

    [SerializeField]
    [GetComponentInEditor]
    private ScenarioBuilder scenarioBuilder;

    [SerializeField] private SkeletonAnimation moonSunBubble;
    [SerializeField] private SkeletonAnimation jalbenorWithTreasureBubble;
    [SerializeField] private SkeletonAnimation sunShip;
    [SerializeField] private SkeletonAnimation moonShip;

    [SerializeField] private SkeletonAnimation thankYouText;

    /// <summary>
    /// Each entry pairs a SystemLanguage with skeleton data; the enum is compared as an int with
    /// SavedData.languageSelected.
    /// </summary>
    [SerializeField] private LocalizedSkeletonData[] thankYouTextLocalization;

    /// <summary>
    /// Language last applied; it changes only when a matching entry is found, so while the saved
    /// language has no entry, ManulUpdate calls ChangeLblLanguage again every frame.
    /// </summary>
    private int currentLanguage;

    [Serializable]
    class LocalizedSkeletonData
    {
        public SystemLanguage language;
        public SkeletonDataAsset skeletonData;
    }

    private void Awake()
    {
        BackgroundInstances.SetSpeedCoefficient(backgroundScrollSpeed);
        SoundManager.instance.MixNewBackgroundMusicFromCurVolLvl(backgroundMusic);

        SetupScenarioObjects();
        Play();
    }

    public override void SetupScenarioObjects()
    {
        base.SetupScenarioObjects();
        // The language is applied before the builder sets up animations.
        ChangeLblLanguage();

        CameraAnimation.instance.SetCameraAnchoredPosition(GameConstants.VECTOR3_ZERO, true,
            CameraAnimation.EAncorType.BOTTOM);
        scenarioBuilder.Init();
        scenarioBuilder.SetupAnimations();

        SpineAnimationUtils.PlaySoundEvents(sunShip.state);
        SpineAnimationUtils.PlaySoundEvents(moonShip.state);
    }

    public override void Play(Action onComplete = null)
    {
        // Any animation start on this bubble plays the sound, while the moon-sun handler below
        // checks the animation name.
        jalbenorWithTreasureBubble.state.Start += PlaySoundWhenMoonAndSunInFish;
        moonSunBubble.state.Start += ProcessMoonSunBubbleStartSound;
        scenarioBuilder.RunScenario(onComplete);
    }

    private void PlaySoundWhenMoonAndSunInFish(AnimationState state, int trackIndex)
    {
        SoundManager.instance.PlaySoundByClipName("outside_fish");
    }

    private void ProcessMoonSunBubbleStartSound(AnimationState state, int trackIndex)
    {
        // Inside a Start handler, GetCurrent on the same track returns the entry that has just
        // started.
        string animationName = state.GetCurrent(trackIndex).Animation.Name;

        if (animationName == "boryatsya")
        {
            SoundManager.instance.PlaySoundByClipName("inside_fish");
        }
        else if (animationName == "sna4ala_sun" || animationName == "sna4ala_moon")
        {
            // Either of the two starting animations plays the same clip; any other name plays
            // nothing.
            SoundManager.instance.PlaySoundByClipName("pravilno");
        }
    }

    public override void BubbleClicked(GameObject clickedObj)
    {
        IClickable clickableObj = clickedObj.GetComponent<IClickable>();
        if (clickableObj != null)
        {
            clickableObj.Clicked();
        }
    }

    private void ChangeLblLanguage()
    {
        for (int i = 0; i < thankYouTextLocalization.Length; i++)
        {
            // The first matching entry is applied and the loop breaks.
            if ((int) thankYouTextLocalization[i].language == SavedData.languageSelected)
            {
                currentLanguage = SavedData.languageSelected;
                // The track 0 animation name and loop flag are captured before Initialize(true)
                // rebuilds the skeleton and its state. A null track leaves the name null, so
                // nothing is replayed.
                var currentTrack = thankYouText.state.GetCurrent(0);
                string currentAnimation = currentTrack?.animation.name;
                bool isCurrentAnimationLooping = currentTrack != null && currentTrack.loop;
                
                thankYouText.skeletonDataAsset = thankYouTextLocalization[i].skeletonData;
                thankYouText.Initialize(true);
                
                //continue playing animation if locale was changed while subtitles were showing
                if (!string.IsNullOrEmpty(currentAnimation))
                    thankYouText.state.SetAnimation(0, currentAnimation, isCurrentAnimationLooping);
                break;
            }
        }
    }

    /// <summary>
    /// UsedImplicitly marks a method that is reached without a direct code reference.
    /// </summary>
    [UsedImplicitly]
    public void UnlockPeacemakerAchievement()
    {
        PlayServices.UnlockAchievement(
            "PEACEMAKER_OF_TWO_WORLDS_ACHIEVEMENT_ID");
    }

    public override void ManulUpdate()
    {
        // Checked every frame, so a language change while the scene is open swaps the text at
        // once.
        if (currentLanguage != SavedData.languageSelected)
        {
            ChangeLblLanguage();
        }
    }
}
