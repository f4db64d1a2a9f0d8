/*
 * Plays looped moon and sun sounds and fades their volumes as the view moves toward either one,
 * toward the edge, or back to the center. Init must run before any other call: it builds one
 * fade-params object per source and starts both loops at volumeAtCenter. Each fade rewrites the
 * range of that source's shared params, takes a MusicFader from SoundManager and registers it with
 * an UpdatableHolder that drives it. Stopping a sound clears its source field, and after that any
 * move toward it does nothing.
 */
using UnityEngine;

public class MoonAndSunAudio : MonoBehaviour
{
	private const float ZERO = 0.0f;

	public float volumeAtCenter;
	public float volumeAtEdge;
	public float fadeOutTime;
	public float sceneStartFadeInTime;

	public AnimationCurve fadeInCurve;

	[AudioResourcesFile] public string moonAudioClip;
	[AudioResourcesFile] public string sunAudioClip;

	private AudioSource moonAudioSource;
	private AudioSource sunAudioSource;

	private FadeParamsWithLerp moonFadeParams;
	private FadeParamsWithLerp sunFadeParams;

	public void Init()
	{
		moonFadeParams = new FadeParamsWithLerp(fadeInCurve, new FloatRange(ZERO, volumeAtCenter));
		sunFadeParams = new FadeParamsWithLerp(fadeInCurve, new FloatRange(ZERO, volumeAtCenter));

		moonAudioSource = SoundManager.instance.PlaySoundLoopedByClipPath(moonAudioClip, volumeAtCenter);
		sunAudioSource = SoundManager.instance.PlaySoundLoopedByClipPath(sunAudioClip, volumeAtCenter);
	}

	public void ToogleMoonAndSunAudio(bool enabled)
	{
		if (enabled)
		{
			moonFadeParams.ChangeRange(ZERO, volumeAtCenter);
			sunFadeParams.ChangeRange(ZERO, volumeAtCenter);
		}
		else
		{
			moonFadeParams.ChangeRange(volumeAtCenter, ZERO);
			sunFadeParams.ChangeRange(volumeAtCenter, ZERO);
		}

		FadeSound(moonAudioSource, moonFadeParams, sceneStartFadeInTime);
		FadeSound(sunAudioSource, sunFadeParams, sceneStartFadeInTime);
	}

	public void MovingToSun(float overTime)
	{
		FadeToVolume(sunAudioSource, sunFadeParams, overTime, volumeAtEdge);
		FadeToVolume(moonAudioSource, moonFadeParams, overTime, ZERO);
	}

	public void MovingToMoon(float overTime)
	{
		FadeToVolume(moonAudioSource, moonFadeParams, overTime, volumeAtEdge);
		FadeToVolume(sunAudioSource, sunFadeParams, overTime, ZERO);
	}

	public void MoveFromTreeEdgeToCenter(float overTime)
	{
		FadeToVolume(sunAudioSource, sunFadeParams, overTime, volumeAtCenter);
		FadeToVolume(moonAudioSource, moonFadeParams, overTime, volumeAtCenter);
	}

	public void FadeOutAndStopMoon()
	{
		FadeOutAndStopSound(moonAudioSource, moonFadeParams);
		moonAudioSource = null;
	}

	public void FadeOutAndStopSun()
	{
		FadeOutAndStopSound(sunAudioSource, sunFadeParams);
		sunAudioSource = null;
	}

	public void FadeOutAndStopSound(AudioSource source, FadeParamsWithLerp fadeParams)
	{
		// This fade always starts from volumeAtEdge, not from the source's current volume.
		fadeParams.ChangeRange(volumeAtEdge, ZERO);

		FadeSound(source, fadeParams, fadeOutTime).AddListenerOnComplete(
			delegate (AudioSource fadedSource)
			{
				// Runs once the fade reaches zero; the clip is cleared as well as stopped.
				fadedSource.Stop();
				fadedSource.clip = null;
			});
	}

	private void FadeToVolume(AudioSource source, FadeParamsWithLerp fadeParams, float overTime, float targetVolume)
	{
		if (source == null)
		{
			return;
		}

		// The range starts at the live volume, e.g. a source at 0.6 with target 0 fades from 0.6
		// to 0 over overTime seconds.
		fadeParams.ChangeRange(source.volume, targetVolume);

		FadeSound(source, fadeParams, overTime);
	}

	public MusicFader FadeSound(AudioSource source, FadeParamsWithLerp fadeParams, float overTime)
	{
		MusicFader fader = SoundManager.instance.GetMusicFader();
		fader.FadeAudioSource(source, fadeParams, overTime, true);

		// The returned fader lets callers attach completion listeners, as FadeOutAndStopSound
		// does.
		SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.AddToUpdate(fader);

		return fader;
	}
}
