/*
 * Steps a chapter through its scenes: Awake starts the tree music, shows the main background,
 * builds a tween for a mixer parameter and activates the scene 5 object. The public methods swap
 * scene objects and music inside black-out animations. Each swap happens in the callback of the
 * first black-out call, and a second call runs the effect again afterwards. The single tween built
 * in Awake is played forward on entering scene 6 and in reverse on leaving it. Flags set along the
 * way can be read through the query methods at the end.
 */
using UnityEngine;
using UnityEngine.Audio;

public class GameController5_9 : MonoBehaviour
{
    [SerializeField]
    private bool is7Scene;

    /// <summary>
    /// Becomes true only inside the Scene7_5Complete callback, when scene 5 is shown again;
    /// IsThis8Scene returns it.
    /// </summary>
    private bool _thisIs8Scene;
    /// <summary>
    /// Starts true when is7Scene is ticked in the inspector, and is also set once GotoScene5From6
    /// has been called.
    /// </summary>
    private bool    _isFromStation;

    public SceneObjectBase scene5GameObject;
    public SceneObjectBase scene6GameObject;
    public GameObject scene7_5GameObject;
    public GameObject scene8_5GameObject;
    public GameObject scene8_5_1GameObject;

    public float backgroundSpeed;

    [Header("Audio")]
    [AudioResourcesFile]
    public string backgroundClipOnTree;
    [AudioResourcesFile]
    public string sunAndMoonFightInFishClip;
    [AudioResourcesFile]
    public string backgroundClip_JalbenorStealingTheShips;
    public AnimationCurve fadeInMusicClipCurve;
    public float mixAudioClipsTime;

    public AudioMixerGroup audioMixerGroupForMusicInFish;
    public string audioMixerParameter;
    public float mixerGroupFadeTime;
    public FloatRange cutoffFrequencyRange;

    /// <summary>
    /// Created once in Awake and replayed by GotoScene6 and GotoScene5From6, so those methods need
    /// Awake to have run first.
    /// </summary>
    private Tweener mixerGroupAnimation;

    #region Scenes

    void Awake()
    {
        SoundManager.instance.MixNewBackgroundMusicFromCurVolLvl(backgroundClipOnTree, fadeInMusicClipCurve, mixAudioClipsTime);


        BackgroundInstances.ShowOnlyMainBackground();
        BackgroundInstances.mainInstance.SetSpeedCoefficient(backgroundSpeed);

        mixerGroupAnimation = new Tweener();
        // Plays once over mixerGroupFadeTime, shaped by fadeInMusicClipCurve; each progress value
        // reaches UpdateAudioMixerGroupParameters.
        mixerGroupAnimation.TweenValue(new FadeParamsBase(fadeInMusicClipCurve), mixerGroupFadeTime, true, Tweener.EAnimationType.ONCE);
        mixerGroupAnimation.AddOnUpdateListener(UpdateAudioMixerGroupParameters);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (is7Scene)
        {
            _isFromStation = true;
        }

        this.scene5GameObject.ActivateObject();
        CameraAnimation.instance.SetCorrectOrthoSize();
        CameraAnimation.instance.SetCameraAnchoredPosition(Vector3.zero, true, CameraAnimation.EAncorType.BOTTOM);
    }

    private void UpdateAudioMixerGroupParameters(float progress)
    {
        // Turns tween progress into a value inside cutoffFrequencyRange and writes it to the named
        // exposed parameter of the group's mixer.
        audioMixerGroupForMusicInFish.audioMixer.SetFloat(audioMixerParameter, cutoffFrequencyRange.Lerp(progress));
    }

    public void Scene5Complete()
    {
        // The scene change sits in the callback of this black-out call; the nested call with false
        // flags and no callback runs the effect again after the swap.
        SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(delegate()
        {
            GotoScene6();

            SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, false);
        }, true, false);
    }

    private void GotoScene6()
    {
        // Play new background music on audio mixer group
        SoundManager.instance.SetAudioMixerGroupForBackgroundMusic(audioMixerGroupForMusicInFish);
        // Start animation
        mixerGroupAnimation.TweenValue(true);
        // The tween only advances while it is registered with the UpdatableHolder, which is
        // created if none exists.
        SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate(mixerGroupAnimation);

        this.scene5GameObject.DisableObject();
        this.scene6GameObject.ActivateObject();
    }

    public void GotoScene5From6()
    {
        SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(delegate()
        {
            mixerGroupAnimation.TweenValue(false);
            // Once the reversed tween completes, background music is taken off the fish mixer
            // group.
            mixerGroupAnimation.AddOnCompleteListener(SoundManager.instance.ClearAudioMixerGroupForBackgroundMusic);
            SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate(mixerGroupAnimation);

            this.scene6GameObject.DisableObject();
            this.scene5GameObject.ActivateObject();

            SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, false);
        }, true, false);

        // Set right away, not in the callback, so isFromStation turns true before the scene swap
        // runs.
        _isFromStation = true;
    }

    public void MoveTo7Scene()
    {
        ChaptersManager.ChapterComplete(true);
    }

    public void Goto7_5Scene()
    {
        JalbenorInteractiveController.instance.DisableAll();

        // The volume drops linearly from 1 to 0 over the black-out's own animation time, so the
        // fade-out lasts exactly as long as the effect.
        SoundManager.instance.FadeBackgroundMusicVolume(AnimationCurve.Linear(0f, 1f, 1f, 0f), SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.getAnimationTime);
        SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(delegate()
        {
            // The new clip rises from 0 to 1 over the same duration.
            SoundManager.instance.SetNewBackgroundMusic(sunAndMoonFightInFishClip, AnimationCurve.Linear(0f, 0f, 1f, 1f), SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.getAnimationTime);
            this.scene5GameObject.DisableObject();
            this.scene7_5GameObject.SetActive(true);

            SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, false);
        }, true, false);
    }

    private bool _seeTheMoon;
    public void SeeTheMoon()
    {
        _seeTheMoon = true;
    }

    private bool _seeTheSun;
    public void SeeTheSun()
    {
        _seeTheSun = true;
    }

    /// <summary>
    /// True only after both SeeTheSun and SeeTheMoon have been called, in either order; neither
    /// flag is ever reset.
    /// </summary>
    public bool Level5FullComplete()
    {
        return _seeTheSun && _seeTheMoon;
    }

    public void Scene7_5Complete()
    {
        SoundManager.instance.FadeBackgroundMusicVolume(AnimationCurve.Linear(0f, 1f, 1f, 0f), SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.getAnimationTime);
        SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(delegate()
        {
            _thisIs8Scene = true;
            this.scene7_5GameObject.SetActive(false);
            this.scene5GameObject.ActivateObject();
            SoundManager.instance.SetNewBackgroundMusic(backgroundClip_JalbenorStealingTheShips, AnimationCurve.Linear(0f, 0f, 1f, 1f), SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.getAnimationTime);
            SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, false);
        }, true, false);
    }

    public void StartScene8_5()
    {
        // Loads sub-chapter 1 through ChaptersManager instead of switching scene objects in this
        // controller.
        ChaptersManager.LoadSubChapter(1);
    }

    #endregion

    public bool isFromStation()
    {
        return _isFromStation;
    }

    public bool IsThis7Scene()
    {
        return is7Scene;
    }

    public bool IsThis8Scene()
    {
        return _thisIs8Scene;
    }
}
