/*
 * Tuning asset that SoundManager loads from Resources. It holds the default crossfade time and
 * fade-in curve, plus bubble clip paths relative to the Sounds folder. storyBubbles is played in a
 * cycle or by a clamped index.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SoundParams.asset", menuName = "Sound Params Scriptable Object")]
public class SoundParamsScriptableObj : ScriptableObject {
    
    public float musicMixTime;
    public AnimationCurve fadeInCurve;

    [Header("Bubbles")]
    [AudioResourcesFile]
    public string complexInteractiveBubble_Sound;
    [AudioResourcesFile]
    public string singleInteractiveBubble_Sound;
    [AudioResourcesFile]
    public string groupOfInteractiveBubbles_Sound;
    [AudioResourcesFile]
    public string[] storyBubbles;
    [AudioResourcesFile]
    public string correctSolutionInBubbleSound;
}
