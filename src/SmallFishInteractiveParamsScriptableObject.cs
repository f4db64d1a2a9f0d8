using UnityEngine;

//Interactive parameters for the small interactive fish.
[CreateAssetMenu(fileName = "SmallFishInteractiveParams.asset", menuName = "Create SmallFishInteractiveParams")]
public class SmallFishInteractiveParamsScriptableObject : ScriptableObject
{
    /// <summary>
    /// movementTime gives a random duration per fish; movementOffset is added to the start
    /// position.
    /// </summary>
    public FloatRange movementTime;
    public FadeParamsBase movementCurveParams;
    public Vector3 movementOffset;
}
