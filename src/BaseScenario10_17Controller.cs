/*
 * Base component for scenario controllers. Init stores the SceneController and sets inited, and
 * the protected properties read the active scenario and the rocket character's Spine state and
 * transform through it, so Init must run before they are used; the other virtual hooks do nothing
 * until overridden.
 */
using Valrerex;
using Spine;
using UnityEngine;
using AnimationState = Spine.AnimationState;

public class BaseScenario10_17Controller : MonoBehaviour
{
    protected bool inited;
    protected SceneController scenarioController;

    protected string scenarioStateAsString => scenarioController.activeScenario.ToString();
    protected AnimationState mainCharacterAnimState => scenarioController.manInRocket.state;
    protected Transform mainCharacterTransf => scenarioController.manInRocket.transform;
    protected const int mainTrackIdxForAnims = SceneController.mainTrackIdxForAnims;

    public virtual void Init(SceneController scenarioControllerVal)
    {
        inited = true;
        scenarioController = scenarioControllerVal;
    }

    public virtual void ActivateScenario()
    {
        
    }

    /// <summary>
    /// Default chapter setup is just activation, so a subclass that overrides ActivateScenario
    /// changes this too.
    /// </summary>
    public virtual void SetupSceneForChapter()
    {
        ActivateScenario();
    }

    public virtual void ProcessActiveScenario()
    {
        
    }

    public virtual void ProcessBubbleClick(GameObject clicledObj)
    {
        
    }
}
