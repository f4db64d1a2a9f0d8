using Spine.Unity;
using UnityEngine;


/**
 * Plays the sequency of skeleton animations on each click.
 * When the end of sequency is reached sequency plays for start
 */
public class AnimationsSequencyInteractive : MonoBehaviour, IInteractiveObject 
{
	/// <summary>
	/// Plays animationsList in order, one per interaction, wrapping back to the first.
	/// </summary>
	[GetComponentInEditor(componentType = typeof(SkeletonAnimation), showInEditor = true)]
	public SkeletonAnimation targetSkeleton;
	[SpineAnimation(dataField = "targetSkeleton")]
	public string[] animationsList;
	public int trackIndex = 0;
	public bool looped = false;
	public bool startFirst = false;

	public bool waitUntilCurrentInteractiveEnd = false;

	protected int currentAnimationIndex = 0;
	/// <summary>
	/// Blocks input only for non-looping sequences with waiting on, while the track still has an
	/// entry.
	/// </summary>
	protected virtual bool interactiveIsPlaying
	{
		get{
			return looped == false && 
			       waitUntilCurrentInteractiveEnd && 
				   targetSkeleton.state.GetCurrent(trackIndex) != null;
		}
	}
	protected void Awake()
	{
		currentAnimationIndex = 0;
		targetSkeleton.Initialize (false);
		SpineAnimationUtils.PlaySoundEvents (targetSkeleton.state);

		if (startFirst) 
		{
			// The first animation plays at once and the index moves on, wrapping as a tap does, so
			// the first tap plays the second entry.
			targetSkeleton.state.SetAnimation(trackIndex, animationsList[currentAnimationIndex], looped);
			currentAnimationIndex = (currentAnimationIndex + 1) % animationsList.Length;
		}
	}

	public virtual void OnInteraction()
	{
		if (interactiveIsPlaying) 
		{
			return;
		}

		PlayInteractive ();
	}

	protected virtual void PlayInteractive()
	{
		targetSkeleton.state.SetAnimation(trackIndex, animationsList [currentAnimationIndex], looped);
		currentAnimationIndex++;
		// Wraps to 0 after the last entry; with a single animation the same one repeats each tap.
		if (currentAnimationIndex == animationsList.Length) 
		{
			currentAnimationIndex = 0;
		}
	}
}
