using Spine.Unity;
using UnityEngine;

/**
 * Plays the sequency of skeleton animations on each click.
 * Plays the sound for each animation for each click.
 */
public class AnimationSequencyInteractveWithSounds : AnimationsSequencyInteractive 
{
	[AudioResourcesFile]
	public string[] sounds;

	protected override void PlayInteractive()
	{
		// sounds must be at least as long as animationsList; the sound is picked before the base
		// call advances the index.
		SoundManager.instance.PlaySoundByClipPath (sounds[currentAnimationIndex]);
		base.PlayInteractive ();
	}
}
