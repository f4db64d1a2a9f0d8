/*
 * Drives the opening chapter as four scenes shown one after another. Init hides them all, each
 * SceneNComplete hides the finished scene and shows the next, and Scene4Complete hands over to
 * ChaptersManager. The changes from 2 to 3 and from 4 back to 3 run behind the blackout effect.
 * Background music changes with the scene, and in scene 4 a looping tweener drives the music
 * volume from a curve.
 */
using UnityEngine;

public class GameController : MonoBehaviour {
	public Camera myCamera;

	public GameObject scene1;
	public GameObject scene2;
	public SceneObjectBase scene3;
	public SceneObjectBase scene4;

	public float startBackgroundSpeed;

	[Header("Audio")]
	[AudioResourcesFile]
	public string backgroundMusicAtStart;
	public AnimationCurve musicfadeInCurve;
	public AnimationCurve musicfadeOutCurve;
	public float musicfadeInTime;
	public float changeMusicTime;

	[AudioResourcesFile]
	public string backgroundMusicAfterShipCrash;
	public float fadeInTimeOnSecondScene;

	[Header("In tree trunk")]
	[AudioResourcesFile]
	public string backgroundMusicInTheTrunk;
	[SerializeField]
	private AnimationCurve musiInTheTrunkVolumeCurve;

	private Tweener musicInTrunkTweener;

	private RaycastHit2D hit;
	private bool forward;
	
	/// <summary>
	/// Static, so it outlives this component; it is false only for the first Init in the process.
	/// </summary>
	private static bool startFirstSceneAfterLoadAutomatically;

	public void Init(){
		SoundManager.instance.MixNewBackgroundMusic(backgroundMusicAtStart, musicfadeInCurve, musicfadeInTime);
		BackgroundInstances.mainInstance.SetSpeedCoefficient(startBackgroundSpeed);
		BackgroundInstances.ShowOnlyMainBackground();
		Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
		
		scene1.SetActive(false);
		scene2.SetActive(false);
		scene3.DisableObject();
		scene4.DisableObject();

		// On the first Init, scene 1 is left to an external Start1Scene call and the flag is set.
		// Every later Init starts scene 1 itself.
		if(startFirstSceneAfterLoadAutomatically){
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, false);
			Start1Scene();
		}else{
			startFirstSceneAfterLoadAutomatically = true;
		}
	}

	public void MuteBackgroundMusicOnCrash(){
		SoundManager.instance.FadeBackgroundMusicVolume(musicfadeOutCurve, changeMusicTime);
	}
	public void PlayBackgroundMusicAfterCrash(){
		SoundManager.instance.SetNewBackgroundMusic(backgroundMusicAfterShipCrash, AnimationCurve.Linear (0, 0, 1, 1), fadeInTimeOnSecondScene);
	}

	public void Start1Scene(){
		scene1.SetActive(true);
	}

	public void Scene1Complete(){
		scene1.SetActive(false);
		scene2.SetActive(true);
	}

	public void Scene2Complete(){
		SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(delegate {
			scene2.SetActive(false);
			scene3.ActivateObject();
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false);
		}, true);
	}

	public void Scene3Complete(){
		scene3.DisableObject();
		scene4.ActivateObject();

		// The tweener is built once and reused. It loops over the trunk clip's length and feeds
		// the curve's value into the background music volume, so each later visit only restarts
		// it.
		if(musicInTrunkTweener == null){
			musicInTrunkTweener = new Tweener(new FadeParamsBase(musiInTheTrunkVolumeCurve), SoundManager.instance.GetClipLengthInSecondsByClipPath(backgroundMusicInTheTrunk), true, Tweener.EAnimationType.LOOP);
			musicInTrunkTweener.AddOnUpdateListener(SoundManager.instance.SetBackgroundMusicVolumeWithSoundLvl);
			MonoWrapperForIUpdatable.Create(musicInTrunkTweener, true, true);
		}
		
		musicInTrunkTweener.TweenValue(true);

		SoundManager.instance.SetNewBackgroundMusic(backgroundMusicInTheTrunk);
	}

	/// <summary>
	/// Stops the volume tweener so it no longer drives the music, which is mixed back in from the
	/// current volume.
	/// </summary>
	public void BackTo3Scene(){
		if(musicInTrunkTweener != null){
			musicInTrunkTweener.Stop();
		}

		SoundManager.instance.MixNewBackgroundMusicFromCurVolLvl(backgroundMusicAfterShipCrash, musicfadeInCurve, changeMusicTime);

		SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(delegate {
			scene4.DisableObject();
			scene3.ActivateObject();
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false);
		}, true);
	}

	public void Scene4Complete(){
		ChaptersManager.ChapterComplete();
	}


	/// <summary>
	/// A tap is forwarded without a check, so objects tagged Interactive must carry an
	/// IInteractiveObject component.
	/// </summary>
	public void Update(){
		if(Input.GetMouseButtonDown(0)){
			hit = JalbenorUtils.Raycast2D();
			if(hit){
				GameObject hittedGameObj = hit.transform.gameObject;
				if(hittedGameObj.CompareTag("Interactive")){
					hittedGameObj.GetComponent<IInteractiveObject>().OnInteraction();
				}
			}
		}
	}
}
