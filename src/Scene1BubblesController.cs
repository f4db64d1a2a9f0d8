/*
 * Runs the first scene's interactive loop. ActionBubble children are shown, the player taps one,
 * and the ship plays the matching action, then a 'problem big' sequence, then a reaction, before
 * the bubbles return. StartShowBubble opens each round and ProcessTouch accepts a tap. Every later
 * step is chained through Spine Complete events or SpineAnimationUtils completion callbacks,
 * ending in AnimationReactionComplete, which calls StartShowBubble again. Once touchCounter
 * reaches touchesNumberBeforeCrash the chain ends in GotoScene2 instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;


public class Scene1BubblesController : MonoBehaviour
{

    #region consts

    /// <summary>
    /// Bubble actions play on this track, apart from the track 0 animations; ClearTracks in
    /// StartAnimateProblemBig stops them again.
    /// </summary>
    public const int SHIP_ANIMATION_TRACK_ID = 9;

    #endregion


    #region configurable fields

    public SkeletonAnimation kuthShip;
    public GameObject shipPiece;
    public GameObject kuthShipGameObject;

    public SkeletonAnimation informationBubbleJalbenor;
    public GameObject shipFire;
    public SkeletonAnimation shipRedLightSkeleton;

    public GameObject shipChart;
    public GameObject ovalGameObject;
    private SkeletonAnimation _ovalSkeleton;

    public GameObject panelGameObject;
    private SkeletonAnimation _panelSkeleton;

    public Camera myCamera;
    /// <summary>
    /// Counts accepted bubble presses and is never reset here. It picks the reaction_N animation
    /// and, at touchesNumberBeforeCrash, sends the loop to GotoScene2.
    /// </summary>
    public int touchCounter;


    private bool needProcessTouch;

    /// <summary>
    /// Fire-shrink timer armed by RelePlusAnimation. Update adds frame time to
    /// startPlusAnimationTime and, at 2 seconds, plays 'menshe' on the fire, which is deactivated
    /// when that animation completes.
    /// </summary>
    private bool relePlusAnimation;
    private float startPlusAnimationTime;

    /// <summary>
    /// True while the bubbles are offered, from StartShowBubble to StartHideBubbles. During that
    /// time Update plays 'morgaet' on the ship after every 5 seconds of accumulated time.
    /// </summary>
    private bool needCheckPlayerAction;
    private float playerIdleTime;

    private GameObject pressedBubble;

    private List<Transform> childsObj = new List<Transform>();
    private int touchesNumberBeforeCrash = 4;

    private const string actionBubbleNamePrefix = "ActionBubble";

    private List<Collider2D> colliders;

    /// <summary>
    /// Stays true only while every press hits the same bubble. The first press on a different
    /// bubble clears it for good, so the achievement can no longer unlock.
    /// </summary>
    private bool checkAchievementState = true;

    public float increaseBackgroundSpeedFactor;

    [Header("Sounds")]
    [AudioResourcesFile]
    public string sirenSound;
    #endregion

    public GameObject helpHandGameObject;
    private SkeletonAnimation _helpHandSkeleton;

    #region MonoBehaviour methods

    /// <summary>
    /// Initializes the two skeletons whose state is used later and caches the oval and panel
    /// skeletons. It then gathers every direct child whose name starts with ActionBubble into
    /// childsObj and colliders, hiding each until StartShowBubble.
    /// </summary>
    void Awake()
    {
        informationBubbleJalbenor.Initialize(false);
        shipRedLightSkeleton.Initialize(false);

        SpineAnimationUtils.PlaySoundEvents(informationBubbleJalbenor.state);

        _ovalSkeleton = ovalGameObject.GetComponent<SkeletonAnimation>();
        _panelSkeleton = panelGameObject.GetComponent<SkeletonAnimation>();
        colliders = new List<Collider2D>();

        foreach (Transform child in gameObject.transform)
        {
            if (child.name.StartsWith(actionBubbleNamePrefix))
            {
                childsObj.Add(child);
                colliders.Add(child.GetComponent<Collider2D>());
                child.gameObject.SetActive(false);
            }
        }
    }

    private void ToggleBubbleColliders(bool enable)
    {
        foreach (var collider in colliders)
        {
            collider.enabled = enable;
        }
    }

    private void RelePlusAnimationFireAnimationComplete(Spine.AnimationState state, int trackIndex, int loop)
    {
        shipFire.GetComponent<SkeletonAnimation>().state.Complete -= RelePlusAnimationFireAnimationComplete;
        shipFire.SetActive(false);
    }

    void Update()
    {
        // Example: with frames of 0.02 s, 250 frames reach 5 s; the ship plays 'morgaet' on track
        // 0 and the count restarts from zero.
        if (needCheckPlayerAction)
        {
            playerIdleTime += (Time.deltaTime % 60);
            if (playerIdleTime >= 5f)
            {
                playerIdleTime = 0f;
                kuthShip.state.SetAnimation(0, "morgaet", false);
            }
        }

        if (relePlusAnimation)
        {
            startPlusAnimationTime += (Time.deltaTime % 100);
            if (startPlusAnimationTime >= 2f)
            {
                relePlusAnimation = false;
                shipFire.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "menshe", false);
                shipFire.GetComponent<SkeletonAnimation>().state.Complete += RelePlusAnimationFireAnimationComplete;
            }
        }

        // A mouse press that hits a collider goes straight to ProcessTouch, and the rest of Update
        // is skipped for that frame. Touches are checked only on the frame the first touch ends.
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit2D hit = JalbenorUtils.Raycast2D();

            if (hit && hit.collider != null)
            {
                ProcessTouch(hit.transform.gameObject);
                return;
            }

        }
        GameObject touchedObj = null;

        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Ended)
            {
                RaycastHit2D hit = JalbenorUtils.Raycast2D();
                
                if ((hit) && (hit.collider != null))
                {
                    needProcessTouch = true;
                }
            }
        }
        if (needProcessTouch)
        {
            ProcessTouch(touchedObj);
            needProcessTouch = false;
            return;
        }
    }
    #endregion

    /// <summary>
    /// Opens a round: restarts the idle timer, fades in the oval and panel if hidden, fades in and
    /// enables every bubble, and starts the help hand. On returns from AnimationReactionComplete
    /// the panel has been deactivated but the oval is still active, so only the panel fades in
    /// again.
    /// </summary>
    public void StartShowBubble()
    {
        SoundManager.instance.PlayInteractiveBubblesSound_Complex();
        needCheckPlayerAction = true;
        playerIdleTime = 0f;

        if (!ovalGameObject.activeSelf)
        {
            ovalGameObject.SetActive(true);
            _ovalSkeleton.state.SetAnimation(0, "fade_in", false);
            _ovalSkeleton.state.AddAnimation(0, "idle", true, 0f);
        }

        if (!panelGameObject.activeSelf)
        {
            panelGameObject.SetActive(true);
            _panelSkeleton.state.SetAnimation(0, "fade_in", false);
            _panelSkeleton.state.AddAnimation(0, "idle", true, 0f);
        }

        foreach (Transform child in childsObj)
        {
            GameObject childObj = child.gameObject;
            childObj.gameObject.SetActive(true);
            childObj.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "fade_in", false);
            childObj.GetComponent<SkeletonAnimation>().state.AddAnimation(0, "idle", true, 0f);
        }
        ToggleBubbleColliders(true);

        kuthShip.state.SetAnimation(0, "smotrit_na_knopki", false);

        // The help hand skeleton is cached on the first round only, and ProcessTouch uses this
        // reference.
        if (!_helpHandSkeleton)
        {
            _helpHandSkeleton = helpHandGameObject.GetComponent<SkeletonAnimation>();
        }
        helpHandGameObject.SetActive(true);
        _helpHandSkeleton.state.SetAnimation(0, "fade_in", false);
        _helpHandSkeleton.state.Complete += HelpHandFadeInComplete;
    }

    /// <summary>
    /// Complete fires for every animation on the help hand, so only the end of 'fade_in' switches
    /// it to the looping 'help'.
    /// </summary>
    private void HelpHandFadeInComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (!state.GetCurrent(trackIndex).Animation.Name.Equals("fade_in"))
        {
            return;
        }

        _helpHandSkeleton.state.SetAnimation(0, "help", true);
    }

    /// <summary>
    /// Accepts only objects whose name starts with the ActionBubble prefix; null or anything else
    /// returns before the counter changes.
    /// </summary>
    public void ProcessTouch(GameObject obj)
    {
        if (!obj)
        {
            return;
        }

        if (!obj.name.StartsWith(actionBubbleNamePrefix))
        {
            return;
        }

        _helpHandSkeleton.state.SetAnimation(0, "fade_out", false);

        touchCounter++;

        // Example: pressing ActionBubble2 four times keeps the flag true and unlocks the
        // achievement on the fourth press. Pressing 2, 2, 3 clears the flag on the third press.
        if (checkAchievementState)
        {
            if (pressedBubble != null && pressedBubble != obj)
            {
                checkAchievementState = false;
            }
            else if (touchCounter >= touchesNumberBeforeCrash)
            {
                Native.PlayServices.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
            }
        }

        pressedBubble = obj;
        StartHideBubbles();
    }
    bool _needStartAnimateShip;
    /// <summary>
    /// Closes a round: stops the idle timer, disables the bubble colliders so further taps miss,
    /// and fades out the oval, panel and bubbles. _needStartAnimateShip makes only the first bubble
    /// fade-out completion start the ship action.
    /// </summary>
    private void StartHideBubbles()
    {
        Debug.Log("1. Start hide bubbles called");
        needCheckPlayerAction = false;
        ToggleBubbleColliders(false);

        _ovalSkeleton.state.SetAnimation(0, "fade_out", false);
        _panelSkeleton.state.SetAnimation(0, "fade_out", false);
        _panelSkeleton.state.Complete += PanelFadeOutComplete;

        _needStartAnimateShip = true;

        foreach (Transform child in childsObj)
        {
            child.gameObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "fade_out", false);
            child.gameObject.GetComponent<SkeletonAnimation>().state.Complete += HideBubblesEnd;
        }


    }

    /// <summary>
    /// Unsubscribes before deactivating, so later panel completions such as 'fade_in' do not hide
    /// it again.
    /// </summary>
    private void PanelFadeOutComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        _panelSkeleton.state.Complete -= PanelFadeOutComplete;
        panelGameObject.SetActive(false);
    }

    private void HideBubblesEnd(Spine.AnimationState state, int trackIndex, int loop)
    {
        if(_needStartAnimateShip)
        {
            _needStartAnimateShip = false;
            StartAnimateShip();
        }
    }

    private void RelePlusAnimation()
    {
        relePlusAnimation = true;
        startPlusAnimationTime = 0f;
    }

    string _currentAnimationName = string.Empty;

    /// <summary>
    /// Maps the pressed bubble's name, ActionBubble1 to ActionBubble6, to one ship animation on
    /// SHIP_ANIMATION_TRACK_ID. The name is kept in _currentAnimationName so EndAnimateShip can
    /// ignore other completions. ActionBubble3 also arms the fire-shrink timer.
    /// </summary>
    private void StartAnimateShip()
    {
        string animationName = pressedBubble.name;
        // Cancels a fire-shrink timer still pending from an earlier press before a new one may be
        // armed.
        relePlusAnimation = false;

        if (animationName.Equals("ActionBubble1"))
        {
            kuthShip.state.SetAnimation(SHIP_ANIMATION_TRACK_ID, "ru4ka_treug", false);
            _currentAnimationName = "ru4ka_treug";
        }
        else if (animationName.Equals("ActionBubble2"))
        {
            kuthShip.state.SetAnimation(SHIP_ANIMATION_TRACK_ID, "ru4ka_krug", false);
            _currentAnimationName = "ru4ka_krug";
        }
        else if (animationName.Equals("ActionBubble3"))
        {
            kuthShip.state.SetAnimation(SHIP_ANIMATION_TRACK_ID, "ru4ka_krestik", false);
            _currentAnimationName = "ru4ka_krestik";
            RelePlusAnimation();
        }
        else if (animationName.Equals("ActionBubble4"))
        {
            kuthShip.state.SetAnimation(SHIP_ANIMATION_TRACK_ID, "knopka_treug", false);
            _currentAnimationName = "knopka_treug";
        }
        else if (animationName.Equals("ActionBubble5"))
        {
            kuthShip.state.SetAnimation(SHIP_ANIMATION_TRACK_ID, "knopka_krug", false);
            _currentAnimationName = "knopka_krug";
        }
        else if (animationName.Equals("ActionBubble6"))
        {
            kuthShip.state.SetAnimation(SHIP_ANIMATION_TRACK_ID, "knopka_krestik", false);
            _currentAnimationName = "knopka_krestik";
        }

        kuthShip.state.Complete += EndAnimateShip;
    }

    /// <summary>
    /// Runs once the action animation ends. It unsubscribes, raises the background speed, then
    /// either ends the loop or continues into 'problem big'. Example: with the threshold of 4,
    /// presses 1 to 3 continue and the fourth goes to GotoScene2.
    /// </summary>
    private void EndAnimateShip(Spine.AnimationState state, int trackIndex, int loop)
    {
        if (state.GetCurrent(trackIndex) == null
            || !state.GetCurrent(trackIndex).Animation.Name.Equals(_currentAnimationName))
        {
            return; // It's not my animation 
        }

        kuthShip.state.Complete -= EndAnimateShip;
        
        BackgroundInstances.MultiplySpeedCoefficient(increaseBackgroundSpeedFactor);

        if (touchCounter >= touchesNumberBeforeCrash)
        {
            foreach (Transform child in childsObj)
            {
                child.gameObject.SetActive(false);
                panelGameObject.SetActive(false);
                ovalGameObject.SetActive(false);
            }
            GotoScene2();
            return;
        }

        StartAnimateProblemBig();
    }

    /// <summary>
    /// Clears every ship track, including the action track, and plays 'problem big' on the ship,
    /// red light, ship piece and chart (the chart on track 1). The red light then loops 'kr_svet',
    /// and the siren is played by the callback set on that animation's start.
    /// </summary>
    private void StartAnimateProblemBig()
    {
        kuthShip.state.ClearTracks();
        kuthShip.state.SetAnimation(0, "problem big", false);
        shipRedLightSkeleton.state.SetAnimation(0, "problem big", false);
        shipRedLightSkeleton.state.AddAnimation(0, "kr_svet", true, 0f);
        SpineAnimationUtils.SetCallbackAtAnimationStart(shipRedLightSkeleton.state, "kr_svet", () =>
        {
            SoundManager.instance.PlaySoundByClipPath(sirenSound);
        }
            , true);

        shipPiece.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "problem big", false);
        shipChart.GetComponent<SkeletonAnimation>().state.SetAnimation(1, "problem big", false);

        kuthShip.state.Complete += EndAnimationProblemBig;

        // If the fire is showing, for example from an earlier round, it shrinks with 'menshe' and
        // HideShipFire deactivates it.
        if (shipFire.activeSelf)
        {
            shipFire.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "menshe", false);
            shipFire.GetComponent<SkeletonAnimation>().state.Complete += HideShipFire;
        }
    }

    private void HideShipFire(Spine.AnimationState state, int trackIndex, int loop)
    {
        shipFire.GetComponent<SkeletonAnimation>().state.Complete -= HideShipFire;
        shipFire.SetActive(false);
    }

    /// <summary>
    /// Runs once the ship's 'problem big' ends. It loops 'idle' and 'buben4ik' on tracks 4 and 5,
    /// grows the fire into its looping animation, and plays 'statika' before StartAnimateReacton.
    /// </summary>
    private void EndAnimationProblemBig(Spine.AnimationState state, int trackIndex, int loop)
    {
        if (state.GetCurrent(trackIndex) == null
            || !state.GetCurrent(trackIndex).Animation.Name.Equals("problem big"))
        {
            return; // It's not my animation 
        }

        kuthShip.state.Complete -= EndAnimationProblemBig;

        kuthShip.state.SetAnimation(4, "idle", true);
        kuthShip.state.SetAnimation(5, "buben4ik", true);
        shipFire.SetActive(true);
        shipFire.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "bolshe", false);
        shipFire.GetComponent<SkeletonAnimation>().state.AddAnimation(0, "fire", true, 0f);

        SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(kuthShip.state, "statika", StartAnimateReacton);
    }

    /// <summary>
    /// The animation name follows the count, so touchCounter 2 gives 'reaction_2'. Because the
    /// fourth press goes to GotoScene2, this path reaches only reaction_1 to reaction_3 with the
    /// default threshold.
    /// </summary>
    private void StartAnimateReacton()
    {
        var animationName = String.Format("reaction_{0}", touchCounter);
        ovalGameObject.SetActive(true);
        SoundManager.instance.PlayStoryBubbleSound();
        _ovalSkeleton.state.SetAnimation(0, "fade_in", false);
        _ovalSkeleton.state.AddAnimation(0, "idle", true, 0f);
        informationBubbleJalbenor.gameObj_Cached.SetActive(true);
        informationBubbleJalbenor.state.SetAnimation(0, animationName, false);
        informationBubbleJalbenor.state.Complete += AnimationReactionComplete;
    }

    /// <summary>
    /// Only the end of a 'reaction' animation closes the info bubble. After 'statika2' plays on the
    /// ship, StartShowBubble starts the next round.
    /// </summary>
    private void AnimationReactionComplete(Spine.AnimationState state, int trackIndex, int loop)
    {
        if(state.GetCurrent(trackIndex).Animation.name.StartsWith("reaction"))
        {
            informationBubbleJalbenor.state.Complete -= AnimationReactionComplete;
            informationBubbleJalbenor.gameObj_Cached.SetActive(false);
            SpineAnimationUtils.PlayAnimationWithOnCompleteCallback(kuthShip.state, "statika2",StartShowBubble);
        }
    }

    /// <summary>
    /// Ends the loop: starts the crash on the ship's Scene1KuthShipController, plays 'big_tryaska'
    /// and hides the information bubble.
    /// </summary>
    void GotoScene2()
    {
        (kuthShip.GetComponent<Scene1KuthShipController>()).StartCrash();
        SoundManager.instance.PlaySoundByClipName("big_tryaska");
        informationBubbleJalbenor.gameObj_Cached.SetActive(false);
    }
}
