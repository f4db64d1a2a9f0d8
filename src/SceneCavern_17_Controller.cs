/*
 * Runs a chapter as three sub-scenarios in fixed order: hollow, tree trunk, then labyrinth.
 * Scene18ScenarioController owns that order: each completion callback runs the black-out, disables
 * the current objects, sets up and plays the next sub-scenario, and runs the effect again, while
 * finishing the labyrinth completes the chapter. Its Update raycasts mouse presses and routes hits
 * by tag to the current sub-scenario or an IInteractiveObject. In the labyrinth the player drags
 * the man with physics; touching a side exit runs a ScenarioBuilder and then returns, and the main
 * exit ends the chapter.
 */
using System;
using ScenarioBuilder_Namespace;
using Spine;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Plays one animation on the man and reports completion when a named Spine event fires, not when
/// the animation ends.
/// </summary>
public class ScenarioInHollowScene18 : BaseScenarioController
{
    [SceneSkeleton(parent = "ScenePivot")]
    public SkeletonAnimation man;

    public override void SetupScenarioObjects()
    {
        base.SetupScenarioObjects();
        CameraAnimation.instance.SetCameraAnchoredPosition(GameConstants.VECTOR3_ZERO, true,
            CameraAnimation.EAncorType.BOTTOM);
    }

    public override void Play(Action onComplete = null)
    {
        // The skeleton is built only if that has not happened yet, so repeated calls reuse it.
        if (man.skeleton == null)
        {
            man.Initialize(false);
        }

        SpineAnimationUtils.PlaySoundEvents(man.state);
        man.state.SetAnimation(0, "18_duplo", false);
        JalbenorAnimationUtils.RegisterAnimationEvent(man.state, "zatemnenie_10k", () => { onComplete(); });
    }
}

/// <summary>
/// The man becomes dynamic while the pointer holds the selection collider, and FixedUpdate pulls
/// him toward the pointer. His collider bounds are tested against four exit colliders on each
/// physics step.
/// </summary>
public class ScenarioInLabyrinth18 : BaseScenarioController
{
    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation manCharacter;

    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation manCharacterInTent;

    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation manCharacterInForest;

    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation manCharacterInLake;


    /// <summary>
    /// The editor picker offers only animations whose names start with i; the next field is limited
    /// to names starting with 18.
    /// </summary>
    [SpineAnimation(dataField = nameof(manCharacter), startsWith = "i")]
    public string manIdle;

    [SpineAnimation(dataField = nameof(manCharacter), startsWith = "18")]
    public string manSelectedInLabyrinth;


    [SerializeField] private Rigidbody2D manCharacterRb;
    private Transform manCharacterTransform;
    private Collider2D manCharCollider;
    [SerializeField] private GameObject manSelectionCollider;

    /// <summary>
    /// Gates all input in this class; it is false while a side scenario or its black-out runs and
    /// after the main exit.
    /// </summary>
    private bool manMovementEnabled;

    [Header("Labyrinth exits colliders")]
    [SerializeField] private Collider2D lakeCollider;

    [SerializeField] private Collider2D forestCollider;
    [SerializeField] private Collider2D tentCollider;
    [SerializeField] private Collider2D labyrinthExit;

    [Header("Positions after scenarios")]
    public Vector2 posAfterForest;

    public Vector2 posAfterLake;
    public Vector2 posAfterTent;


    [Header("Scenario builders")] [SerializeField]
    private ScenarioBuilder forestScenario;

    [SerializeField] private ScenarioBuilder lakeScenario;
    [SerializeField] private ScenarioBuilder tentScenario;

    [Header("Parent objects for scenes")] [SerializeField]
    private GameObject labyrinthObjectsParent;

    [Header("Mans on tent scene")] [SerializeField]
    private CustomSkin[] mansSkinsOnTentScene;

    /// <summary>
    /// True only while dragging; the rigidbody is non-kinematic only in this state.
    /// </summary>
    private bool manSelected;
    private Action onScenarioComplete;
    private RaycastHit2D hitResult;


    /// <summary>
    /// Nothing animates here: the callback is stored for the main exit, and dragging is enabled.
    /// </summary>
    public override void Play(Action onComplete = null)
    {
        onScenarioComplete = onComplete;
        manMovementEnabled = true;
    }

    public override void SetupScenarioObjects()
    {
        base.SetupScenarioObjects();

        // The camera returns to its default ortho size and is centred before the labyrinth is
        // shown.
        CameraAnimation.instance.ToggleCameraOthoSizeBetweenDefaultAndCalculated(false);
        CameraAnimation.instance.SetCameraLocalPosition(GameConstants.VECTOR3_ZERO);
        manCharCollider = manCharacterRb.GetComponent<Collider2D>();
        SpineAnimationUtils.PlaySoundEvents(manCharacterInLake.state);
        manCharacterTransform = manCharacterRb.transform;

        // The labyrinth starts visible, with the man idle and not selected.
        labyrinthObjectsParent.SetActive(true);
        SetManNotSelectedState();

        // All three side builders are initialized up front, and each one's SetupAnimations runs
        // only when its exit is reached.
        forestScenario.Init();
        lakeScenario.Init();
        tentScenario.Init();

        //Set mans skins on tent scene
        var selectedMan = PlayerPrefs.GetInt("SelectedMan", 0);
        // Fills the tent slots with every skin index except the player's own, in ascending order.
        // For example, with selectedMan 1 and three slots, manId gives 0, then skips 1 and gives
        // 2, then gives 3.
        var manId = 0;
        for (var i = 0; i < mansSkinsOnTentScene.Length; i++)
        {
            if (manId == selectedMan)
            {
                manId++;
            }

            mansSkinsOnTentScene[i].SetSkinByIndex(manId);
            manId++;
        }

        SpineAnimationUtils.PlayAnimationByEvent(manCharacterInTent.state, "lesenka_4el_sound", "govorit", 3, false);
        SpineAnimationUtils.PlayAnimationByEvent(manCharacterInForest.state, "lesenka_4el_sound", "govorit", 2, false);
        JalbenorUtils.SetZWorldPos(manCharCollider.transform.position.z, lakeCollider.transform, forestCollider.transform,
            tentCollider.transform);
    }

    private void SetManNotSelectedState()
    {
        manSelected = false;
        // While kinematic, the body ignores physics forces, so the man stays put until selected.
        manCharacterRb.isKinematic = true;
        manCharacter.state.SetAnimation(0, manIdle, true);
    }

    private void DisableManMovement()
    {
        SetManNotSelectedState();
        manMovementEnabled = false;
    }

    /// <summary>
    /// Clicks do nothing while movement is disabled. A click on the selection collider selects the
    /// man, and any other click deselects him.
    /// </summary>
    public override void OnObjectClick(GameObject clickedObj)
    {
        if (!manMovementEnabled)
        {
            return;
        }

        if (clickedObj == manSelectionCollider)
        {
            if (!manSelected)
            {
                manCharacterRb.isKinematic = false;
                manCharacter.state.SetAnimation(0, manSelectedInLabyrinth, true);
                manSelected = true;
            }
        }
        else
        {
            if (manSelected)
            {
                SetManNotSelectedState();
            }
        }
    }

    /// <summary>
    /// Movement is disabled first, which clears manSelected and stops FixedUpdate's exit checks, so
    /// one overlap triggers only one transition.
    /// </summary>
    private void MoveFromLabyrinthTo(ScenarioBuilder currentScenario, Vector2 characterPos, bool rotatableBackground,
        bool flipPositiveDir = true, CameraAnimation.EAncorType cameraAnchorType = CameraAnimation.EAncorType.BOTTOM)
    {
        DisableManMovement();

        SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(() =>
        {
            // The rotatable background is used for the forest and tent exits; flipPositiveDir is
            // false only for the tent.
            if (rotatableBackground)
            {
                BackgroundInstances.ShowOnlyRotatableBackground();
                BackgroundInstances.rotatableInstance.FlipDirection(flipPositiveDir, true);
            }
            
            labyrinthObjectsParent.SetActive(false);
            CameraAnimation.instance.SetCameraAnchoredPosition(GameConstants.VECTOR3_ZERO, true, cameraAnchorType);
            currentScenario.SetupAnimations();
            currentScenario.gameObjCached.SetActive(true);
            // The man is moved while the screen is covered, so he stands at characterPos when the
            // labyrinth reappears.
            JalbenorUtils.Set2DPosition(manCharacterTransform, characterPos);
            
            // When the side scenario finishes, its own object is passed back so it can be hidden.
            currentScenario.RunScenario(() => { BackToLabytinth(currentScenario.gameObjCached); });
            
            SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate();
        });
    }

    private void BackToLabytinth(GameObject currentScenarioObj)
    {
        // The labyrinth is restored under the black-out, and dragging is enabled again; the man
        // was already deselected when the labyrinth was left.
        SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(() =>
        {
            BackgroundInstances.ShowOnlyMainBackground();
            CameraAnimation.instance.SetCameraLocalPosition(GameConstants.VECTOR3_ZERO);
            labyrinthObjectsParent.SetActive(true);
            currentScenarioObj.SetActive(false);
            manMovementEnabled = true;
            
            SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate();
        });
    }

    private void CheckLabyrinthExits()
    {
        // Exits are tested in a fixed order: forest, lake, tent, then the main exit. The first
        // overlap wins and returns, so a man touching two exits takes the earlier one.
        if (manCharCollider.bounds.Intersects(forestCollider.bounds))
        {
            MoveFromLabyrinthTo(forestScenario, posAfterForest, true);
            return;
        }

        if (manCharCollider.bounds.Intersects(lakeCollider.bounds))
        {
            MoveFromLabyrinthTo(lakeScenario, posAfterLake, false, true, CameraAnimation.EAncorType.TOP);
            return;
        }

        if (manCharCollider.bounds.Intersects(tentCollider.bounds))
        {
            MoveFromLabyrinthTo(tentScenario, posAfterTent, true, false);
            return;
        }

        if (manCharCollider.bounds.Intersects(labyrinthExit.bounds))
        {
            // Disabling first ends dragging, so FixedUpdate stops calling this before the
            // completion callback runs.
            DisableManMovement();
            onScenarioComplete();
        }
    }

    public override void ManulUpdate()
    {
        if (!manMovementEnabled)
        {
            return;
        }

        // While the button is held, a raycast runs every frame.
        if (Input.GetMouseButton(0))
        {
            hitResult = JalbenorUtils.Raycast2D();

            if (manSelected)
            {
                //If man was selected, and we clicked somewhere out of selection collider - deselect him

                if (hitResult.collider == null || hitResult.collider.gameObject != manSelectionCollider)
                {
                    SetManNotSelectedState();
                }
            }
            else //if we're trying to select the man
            {
                // With the man not selected, only a hit on the selection collider changes
                // anything, because OnObjectClick deselects only a selected man.
                if (hitResult.collider != null)
                {
                    OnObjectClick(hitResult.collider.gameObject);
                }
            }
        }

        // Releasing the button always drops the man and makes him kinematic again.
        if (manSelected && Input.GetMouseButtonUp(0))
        {
            SetManNotSelectedState();
        }
    }

    private void FixedUpdate()
    {
        if (manSelected)
        {
            // MovePosition moves the body to the pointer's world point on the physics step, and
            // the exits are then checked at the new position.
            manCharacterRb.MovePosition(JalbenorUtils.mainCamera.ScreenToWorldPoint(Input.mousePosition));
            CheckLabyrinthExits();
        }
    }
}

/// <summary>
/// Plays one shared animation on the man and both trunk skeletons, then shows a down-arrow bubble,
/// and completes when that bubble is clicked.
/// </summary>
public class ScenarioInTreeTrunkScene18 : BaseScenarioController
{
    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation man;

    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation treeTrunk;

    [SceneSkeleton(childOfThisObject = true)]
    public SkeletonAnimation treeTrunkBackground;

    [SceneSpeechBubble] 
    public SpeechBubbleController arrowDownWithTail;

    private Action onScenarioComplete;

    public override void Play(Action onComplete = null)
    {
        onScenarioComplete = onComplete;
        // The background idle loops on track 1, alongside the shared animation queued during
        // setup.
        treeTrunkBackground.state.SetAnimation(1, "idle", true);
    }

    public override void SetupScenarioObjects()
    {
        base.SetupScenarioObjects();
        CameraAnimation.instance.SetCameraAnchoredPosition(GameConstants.VECTOR3_ZERO, true,
            CameraAnimation.EAncorType.BOTTOM);
        SpineAnimationUtils.PlaySoundEvents(man.state);
        // The same animation runs on all three states, and ShowBubble is passed as the callback
        // that shows the arrow.
        JalbenorAnimationUtils.PlaySingleAnimationOnMultipleObjects("18_v_stvole", ShowBubble, 0, 0, man.state,
            treeTrunk.state, treeTrunkBackground.state);
    }

    public override void BubbleClicked(GameObject obj)
    {
        // Only the arrow bubble's cached GameObject counts; clicks on other bubbles are ignored.
        if (arrowDownWithTail.gameobjCach == obj)
        {
            SceneBubblesController.instance.HideActiveBubbles();
            onScenarioComplete();
        }
    }

    public void ShowBubble()
    {
        // The man is switched to idle before the bubble appears.
        man.state.SetAnimation(0, "idle", true);
        SceneBubblesController.instance.SetActiveSpeechBubbles(arrowDownWithTail);
    }
}

public class Scene18ScenarioController : MonoBehaviour
{
    public float backgroundScrollSpeed;

    [SerializeField]
    [AudioResourcesFile]
    private string backgroundMusic;

    public SceneBubblesController sceneBubbles;
    public ScenarioInHollowScene18 inHollow;
    public ScenarioInTreeTrunkScene18 inTreeTrunk;
    public ScenarioInLabyrinth18 inLabyrinth;

    /// <summary>
    /// The sub-scenario that receives input and completion; it is compared by reference to choose
    /// the next one.
    /// </summary>
    private BaseScenarioController currentScenario;
    private RaycastHit2D hitResult;

    private void Awake()
    {
        BackgroundInstances.ShowOnlyMainBackground();
        BackgroundInstances.SetSpeedCoefficient(backgroundScrollSpeed);
        sceneBubbles.Init();
        SoundManager.instance.MixNewBackgroundMusicFromCurVolLvl(backgroundMusic);

        // Awake starts the hollow scenario directly rather than through SetupNextScenario.
        currentScenario = inHollow;
        inHollow.SetupScenarioObjects();
        inHollow.Play(ScenarioComplete);
    }

    private void ScenarioComplete()
    {
        // The labyrinth is last: finishing it completes the chapter without a black-out.
        if (currentScenario == inLabyrinth)
        {
            ChaptersManager.ChapterComplete(true);
            return;
        }

        SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(() =>
        {
            // Under the black-out, the old objects are disabled, the next sub-scenario is chosen
            // and set up, and it is played with this same method as its callback.
            currentScenario.DisableScenarioObjects();
            SetupNextScenario();
            currentScenario.Play(ScenarioComplete);
            SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate();
        });
    }

    private void SetupNextScenario()
    {
        // The order is null, then hollow, then tree trunk, then labyrinth, and whatever is
        // selected is set up.
        if (currentScenario == null)
        {
            currentScenario = inHollow;
        }
        else if (currentScenario == inHollow)
        {
            currentScenario = inTreeTrunk;
        }
        else if (currentScenario == inTreeTrunk)
        {
            currentScenario = inLabyrinth;
        }

        currentScenario.SetupScenarioObjects();
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            hitResult = JalbenorUtils.Raycast2D();

            // A miss skips the tag routing, but MouseDown below still receives the empty hit.
            if (hitResult.transform != null)
            {
                if (hitResult.transform.CompareTag("Bubble"))
                {
                    currentScenario.BubbleClicked(hitResult.transform.gameObject);
                }
                else if (hitResult.transform.CompareTag("Interactive"))
                {
                    // Objects tagged "Interactive" are expected to carry an IInteractiveObject
                    // component.
                    hitResult.transform.GetComponent<IInteractiveObject>().OnInteraction();
                }
                else
                {
                    currentScenario.OnObjectClick(hitResult.transform.gameObject);
                }
            }

            currentScenario.MouseDown(hitResult);
        }

        // Runs every frame for the current sub-scenario; the labyrinth uses it for drag input.
        currentScenario.ManulUpdate();
    }
}
