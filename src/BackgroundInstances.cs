/*
 * Holds the two background controllers of a prefab and exposes them, with its own Camera, as
 * static references, so other code can change both backgrounds' speed and visibility without
 * holding a reference. Init must run before any static method, because each one goes through
 * rotatableInstance and mainInstance.
 */
using UnityEngine;

public class BackgroundInstances : MonoBehaviour
{
    [SerializeField]
    private BackgroundController mainBackgroud;
    [SerializeField]
    private BackgroundController rotatableBackground;

    public static IRotatableBackground rotatableInstance { get; private set; }
    public static IMainBackground mainInstance { get; private set; }
    public static Camera backgroundCamera { get; private set; }

    public void Init()
    {
        // Keeps the background camera across scene loads; GameInit creates it only while
        // mainInstance is still null.
        DontDestroyOnLoad(gameObject);

        mainBackgroud.Init();
        rotatableBackground.Init();

        rotatableInstance = rotatableBackground;
        mainInstance = mainBackgroud;
        backgroundCamera = GetComponent<Camera>();
    }

    public static void SetSpeedCoefficient(float k)
    {
        rotatableInstance.SetSpeedCoefficient(k);
        mainInstance.SetSpeedCoefficient(k);
    }

    public static void ChangeBackgroundSpeedCoefficient(float changeBy)
    {
        rotatableInstance.SetSpeedCoefficient(rotatableInstance.speedCoefficient + changeBy) ;
        mainInstance.SetSpeedCoefficient(mainInstance.speedCoefficient + changeBy);
    }

    /// <summary>
    /// Scales each coefficient from its own current value: coefficients 1 and 2 with changeBy 0.5
    /// become 0.5 and 1, whereas ChangeBackgroundSpeedCoefficient(0.5) would give 1.5 and 2.5.
    /// </summary>
    public static void MultiplySpeedCoefficient(float changeBy)
    {
        rotatableInstance.SetSpeedCoefficient(rotatableInstance.speedCoefficient * changeBy);
        mainInstance.SetSpeedCoefficient(mainInstance.speedCoefficient * changeBy);
    }

    public static void ShowOnlyMainBackground()
    {
        rotatableInstance.ToggleObject(false);
        mainInstance.ToggleObject(true);
    }

    public static void ShowOnlyRotatableBackground()
    {
        rotatableInstance.ToggleObject(true);
        mainInstance.ToggleObject(false);
    }
}
