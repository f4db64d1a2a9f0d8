/*
 * Acts as an external logic step that reports completion after a fixed delay. It also exposes
 * methods that play every listed camera animation through the shared CameraAnimation instance,
 * passing false or true as the second argument.
 */
using Spine.Unity;
using UnityEngine;
using ScenarioBuilder_Namespace;

public class CameraAnimationLogicUnit : MonoBehaviour, ILogicUnit
{
    [StringOptionsContainer(dataField = "cameraAnimation")]
    public string[] cameraAnimations;
    public float logicDelay;

    public void PlayAnimationsForwad()
    {
        for (int i = 0; i < cameraAnimations.Length; i++)
        {
            CameraAnimation.instance.PlayAnimation(cameraAnimations[i], false, null);
        }
    }

    public void PlayAnimationsBackward()
    {
        for (int i = 0; i < cameraAnimations.Length; i++)
        {
            CameraAnimation.instance.PlayAnimation(cameraAnimations[i], true, null);
        }
    }

    #region ILogicUnit implementation
    /// <summary>
    /// Waits logicDelay seconds on a TimersManager timer, then reports a null result; no camera
    /// animation is played here.
    /// </summary>
    public void RunLogic(System.Action<string> listener)
    {
        TimersManager.AddTimer(logicDelay, () => 
        {
            listener(null);
        });
    }
    #endregion
}
