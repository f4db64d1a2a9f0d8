using Spine.Unity;
using UnityEngine;

//Interactive object used to implement all the basic interactive object functionality.
public class InteractiveObject : MonoBehaviour, IInteractiveObject 
{
    //Skeleton animation of the interactive object which will be played on interaction.
    [GetComponentInEditor(showInEditor = true)]
    public SkeletonAnimation skeletonAnim;
    [SpineAnimation(dataField = "skeletonAnim")]
    public string animationOnInteraction;
    
    public int trackIndex;
    
    //The animation which will be played after interaction is complete. Can be empty.
    [SpineAnimation(dataField = "skeletonAnim")]
    public string animationAfterInteraction;
    //If the animation after interaction plays in loop.
    public bool nextAnimLooped;

    /** 
    * If this animation is playing, will not allow to play again.
    * Used for cases when the object is in process of making something, like fish in sea, inflating balloon, etc.
    */
    [SpineAnimation(dataField = "skeletonAnim")]
    public string blockIfThisAnimationPlaying;

    //Sound to play after interaction.
    [AudioResourcesFile]
    [SerializeField]
    private string sound;

    protected virtual void Awake()
    {
        // Falls back to a child skeleton when none was assigned.
        if (skeletonAnim == null)
        {
            skeletonAnim = GetComponentInChildren<SkeletonAnimation>();
        }
    }

    public virtual void OnInteraction()
    {
        if (skeletonAnim == null)
        {
            Debug.LogWarning("Can't find skeleton on interactive object " + gameObject.name);
            return;
        }

        //If playing animation is configured - check if it's playing. If it is not - don't play the interaction.
        if (!string.IsNullOrEmpty(blockIfThisAnimationPlaying) && skeletonAnim.state.IsThisAnimationPlayingOnAnyTrack(blockIfThisAnimationPlaying))
        {
            return;
        }

        //If the animation plying on interaction is not already playing.
        if (skeletonAnim.state.GetCurrent(trackIndex) == null || skeletonAnim.state.GetCurrent(trackIndex).animation.name != animationOnInteraction)
        {
            PlayAnimationOnInteraction();
        }
    }

    /** 
    * Play the interaction animation and add the animation to play after to the animation queue.
    * Also plays the sound and starts the interaction
    */
    protected virtual void PlayAnimationOnInteraction()
    {
        if (!string.IsNullOrEmpty(sound))
        {
            SoundManager.instance.PlaySoundByClipPath(sound);
        }

        //Sets the animation to "animationOnInteraction" and adds "animationAfterInteraction" to animation queue if this one is not empty.
        skeletonAnim.state.SetAnimation(trackIndex, animationOnInteraction, false);
        if (!string.IsNullOrEmpty(animationAfterInteraction))
        {
            // Queued with zero delay, so it follows right after the interaction animation ends.
            skeletonAnim.state.AddAnimation(trackIndex, animationAfterInteraction, nextAnimLooped, 0);
        }
    }
}
