/*
 * Starts a looped clip once two Spine bones come closer than minVolumeDistance. After that it sets
 * the clip's volume from their distance every frame. Disabling the component stops the source and
 * clears its clip, so its SoundObject reports canBeUsed again.
 */
using UnityEngine;
using Spine.Unity;

public class PlaySoundAccordingToDistance : MonoBehaviour {

	public float minVolumeDistance;
	public float maxVolumeDistance;
	public SpineBonePositionHolder soundSourceBone;
	public SpineBonePositionHolder targetBone;
	[AudioResourcesFile]
	public string clipPath = null;

	AudioSource audioSource = null;
	float currentDistance;

	/// <summary>
	/// Must run before Update, because calculatePosition reads the bones that Init looks up.
	/// </summary>
	public void Init(SkeletonAnimation targetBoneSkeleton) {
		soundSourceBone.Init();
		targetBone.Init(targetBoneSkeleton);
	}

	private void Update() {
		if (audioSource == null) {
			currentDistance = (soundSourceBone.calculatePosition - targetBone.calculatePosition).magnitude;
			if (currentDistance < minVolumeDistance) {
				audioSource = SoundManager.instance.PlaySoundLoopedByClipPath(clipPath);
				// InverseLerp clamps to 0..1, so the volume goes from 0 at minVolumeDistance up to
				// 0.5 at maxVolumeDistance or beyond. With min 2, max 10 and distance 6 it is
				// 0.25.
				audioSource.volume = Mathf.InverseLerp(minVolumeDistance, maxVolumeDistance, currentDistance) * 0.5f;
			}
		} else {
			// Once started, the sound is not stopped by distance, only by OnDisable.
			currentDistance = (soundSourceBone.calculatePosition - targetBone.calculatePosition).magnitude;
			audioSource.volume = Mathf.InverseLerp(minVolumeDistance, maxVolumeDistance, currentDistance) * 0.5f;
		}
	}

	private void OnDisable() {
		if (audioSource != null) {
			audioSource.Stop();
			audioSource.clip = null;
			audioSource = null;
		}
	}
}
