using UnityEngine;

//The parameters of the Star on Christmas Tree interactive level.
[CreateAssetMenu(fileName = "StarOnTreeParams.asset", menuName = "Create StarOnTreeParams")]
public class StarOnTreeParamsScriptableObject : ScriptableObject
{
    //The "falling" star scaling parameters curve.
    public FadeParamsBase scaleParams;
    //The time of star scale animation.
    public float scaleTime;

    //The time of the star falling.
    public float fallTime;

    //RigidBody parameters of the star.
    public float force;
    public float mass;
    public float gravityScale;

    //The max range of the clicking on the star, added to the star initial position.
    public Vector3Range directionRange;

    //Effect prefab path.
    [GameEffectAttr]
    public string effectOnClick;
    [GameEffectAttr]
    public string trailEffect;
}
