/*
 * Ties Spine animation-start events on two bubble sets to SoundManager sounds, subscribing once in
 * Awake. Each start on a story bubble plays the story sound at once. Fade-in starts on small
 * interactive bubbles are only counted. LateUpdate then plays one single or one group sound for
 * that frame and resets the count.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class BubblesSoundController : MonoBehaviour {

	public SkeletonAnimation[] smallInteractiveBubbles;
	public SkeletonAnimation[] storyBubbles;

	int interactiveBubblesActivatedInOneFrame;

	string animationName;

	void Awake () {
		int i = 0;
		for (i = 0; i < storyBubbles.Length; i++) {
			storyBubbles [i].state.Start += PlayStoryBubbleSound;
		}
		for (i = 0; i < smallInteractiveBubbles.Length; i++) {
			smallInteractiveBubbles [i].state.Start += PlaySmallInteractiveBubbleSound;
		}
	}

	void PlayStoryBubbleSound(Spine.AnimationState state, int trackIndex){
		SoundManager.instance.PlayStoryBubbleSound ();
	}

	void PlaySmallInteractiveBubbleSound(Spine.AnimationState state, int trackIndex){
		animationName = state.GetCurrent (trackIndex).Animation.Name;
		if (animationName == "fade_in" || animationName == "fide_in") {
			interactiveBubblesActivatedInOneFrame++;
		} 
	}

	public void PlayCorrectSolutionInCompltexBubbleSound(){
		SoundManager.instance.PlayComplexBubbleCorrectSolutionSound ();
	}

	void LateUpdate ()
	{
		// A count of 1 plays the single sound, 2 or more play one group sound, and 0 plays
		// nothing.
		if (interactiveBubblesActivatedInOneFrame == 1) {
			interactiveBubblesActivatedInOneFrame = 0;
			SoundManager.instance.PlayInteractiveBubblesSound_Single ();
		} else if (interactiveBubblesActivatedInOneFrame > 1) {
			interactiveBubblesActivatedInOneFrame = 0;
			SoundManager.instance.PlayInteractiveBubblesSound_Group ();
		}
	}
}
