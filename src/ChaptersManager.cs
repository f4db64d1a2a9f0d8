/*
 * Loads chapters as prefabs from Resources and tracks which chapter the player is on. Every public
 * entry point is static and goes through the single instance that Init registers, so Init must run
 * before any of them. Most loads run behind the blackout effect. Its callback starts
 * LoadChapterCoroutine, which tears down the previous chapter, instantiates the new prefab and
 * then animates the blackout again. The chapterLoading flag refuses a second load until the
 * coroutine finishes, and NeedGameUnlock sends requests for paid chapters to the purchase dialog
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChaptersManager : MonoBehaviour {
	public enum EChapterLoadedState{
		NONE,
		LOADED,
		RELOADED,
		SUBCHAPTER_LOADED,
	}

	private GameObject currentScene;
	private bool chapterLoading;
	/// <summary>
	/// Chapter numbers fill the placeholders: chapter 4 gives Chapters/Chapter_4, and subchapter 5
	/// of chapter 8 gives Chapters/Chapter_8.5.
	/// </summary>
	private const string CHAPTERS_FOLDER_FORMAT = "Chapters/Chapter_{0}";
	private const string SUBCHAPTERS_FOLDER_FORMAT = "Chapters/Chapter_{0}.{1}";

	public const string CHAPTERS_OBJECTS_FOLDER = "Chapters/ChaptersObjects/";

	public const int TRIAL_END_CHAPTER = 6;

	/// <summary>
	/// Maps a chapter number to the prefab folder it loads from. Chapters 7 and 8 both load
	/// Chapter_6, and a chapter not listed here loads its own number. Subchapter loads do not use
	/// this map.
	/// </summary>
	private static readonly Dictionary<int, int> specialChaptersRules = new Dictionary<int, int> {{7, 6}, {8, 6}};
	private const int LAST_CHAPTER = 11;
	
	public static int getCurrentChapter{
		get{ return currentChapter; }
	}

	public static EChapterLoadedState currentChapterLoadedState{get; private set;}

	private static ChaptersManager instance;
	private static int currentChapter;

	/// <summary>
	/// Registers this component as the instance that every static method uses; calling any of them
	/// before Init dereferences a null instance.
	/// </summary>
	public void Init(){
		instance = this;
		currentChapterLoadedState = EChapterLoadedState.NONE;
	}

	public static void ToggleCurrentChapterObject(bool enabled){
		if(instance.currentScene != null){
			instance.currentScene.SetActive(enabled);
		}
	}

	/// <summary>
	/// Advances to the next chapter and, by default, loads it behind the blackout. Nothing happens
	/// on the last chapter or while a load is running. If the new number needs the full version,
	/// NeedGameUnlock resets the chapter to 5 and the dialog is shown instead. With loadNext false,
	/// the advanced chapter is only saved.
	/// </summary>
	public static void ChapterComplete(bool loadNext = true){
		if(currentChapter == LAST_CHAPTER)
			return;

		if(instance.chapterLoading == false){
			currentChapter++;

			if(NeedGameUnlock(currentChapter)){
				instance.ShowBuyFullVersionDialog();
				return;
			}

			SavedData.SetCurrentChapter(currentChapter);

			if(loadNext){
				instance.chapterLoading = true;
				SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(StartLoadChapter);
			}
		}
	}

	/// <summary>
	/// Runs as the blackout callback and resolves the folder through specialChaptersRules, so
	/// currentChapter 8 loads Chapters/Chapter_6. The blackout is animated again once the new
	/// chapter has been instantiated.
	/// </summary>
	private static void StartLoadChapter(){
		int chapterFolderToLoad = 0;
		
		if(!specialChaptersRules.TryGetValue(currentChapter, out chapterFolderToLoad))
			chapterFolderToLoad = currentChapter;
		
		instance.StartCoroutine(instance.LoadChapterCoroutine( string.Format(CHAPTERS_FOLDER_FORMAT, chapterFolderToLoad), delegate {
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, true);
		}));		
	}

	/// <summary>
	/// Loads currentChapter again, so the chapter object is rebuilt from its prefab.
	/// </summary>
	public static void ReloadCurrentChapter(){
		if(instance.chapterLoading == false){
			instance.chapterLoading = true;
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(StartLoadChapter);
		}
	}

	/// <summary>
	/// Uses currentChapter directly, without specialChaptersRules, and leaves currentChapter
	/// unchanged.
	/// </summary>
	public static void LoadSubChapter(int subChupterNumber){
		if(instance.chapterLoading == false){
			instance.chapterLoading = true;

			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(delegate {
				instance.StartCoroutine(instance.LoadChapterCoroutine(string.Format(SUBCHAPTERS_FOLDER_FORMAT, currentChapter, subChupterNumber), delegate {
					SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, true);
				}));
			});
		}
	}

	/// <summary>
	/// The unlock check runs before the loading flag is set, so a refused request leaves the
	/// manager free for the next load.
	/// </summary>
	public static void LoadChapterWithBlackout(int chapterNumber){
		if(instance.chapterLoading == false){
			if(NeedGameUnlock(chapterNumber)){
				instance.ShowBuyFullVersionDialog();
				return;
			}

			currentChapter = chapterNumber;
			instance.chapterLoading = true;
			SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(StartLoadChapter);
		}
	}

	/// <summary>
	/// Works like LoadChapterWithBlackout but starts loading at once with no blackout, and the
	/// caller's callback takes the place of the blackout fade.
	/// </summary>
	public static void LoadChapter(int chapterNumber, Action onChapterLoaded = null){
		if(instance.chapterLoading == false){
			if(NeedGameUnlock(chapterNumber)){
				instance.ShowBuyFullVersionDialog();
				return;
			}

			currentChapter = chapterNumber;
			instance.chapterLoading = true;

			int chapterFolderToLoad = 0;

			if(!specialChaptersRules.TryGetValue(currentChapter, out chapterFolderToLoad))
				chapterFolderToLoad = currentChapter;

			instance.StartCoroutine(instance.LoadChapterCoroutine( string.Format(CHAPTERS_FOLDER_FORMAT, chapterFolderToLoad),onChapterLoaded));
		}
	}

	/// <summary>
	/// Not a pure query. When the chapter is at or past TRIAL_END_CHAPTER and the full version has
	/// not been bought, it also moves currentChapter back to 5 and saves that before returning
	/// true.
	/// </summary>
	public static bool NeedGameUnlock(int chapterNumber){
		if(chapterNumber >= TRIAL_END_CHAPTER && IAPController.instance.isFullVersionPurchased == false){
			currentChapter = 5;
			SavedData.SetCurrentChapter(currentChapter);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Tears down the running chapter the same way a load does, but loads nothing. It opens the
	/// main menu's purchase dialog instead and animates the blackout again.
	/// </summary>
	private void ShowBuyFullVersionDialog(){
		SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.ClearUpdatableObjects();
		TimersManager.instance.StopAllTimers();
		SoundManager.instance.ClearAudioMixerGroupForBackgroundMusic();

		BackgroundInstances.ShowOnlyMainBackground();
		
		if(currentScene != null){
			Destroy(currentScene);
			StartCoroutine(UnloadUnusedAsset());
		}

		MainMenuController.instance.ShowBuyFullVersionDialog();
		SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT.Animate(null, false, true);
	}

	private IEnumerator LoadChapterCoroutine( string chapterFilePath, Action onChapterLoaded) {
		Debug.Log("Loading chapter at path : " + chapterFilePath + " currentChapter: " + currentChapter);

		//savee chapter
		SavedData.SetCurrentChapter(currentChapter);

		chapterLoading = true;
		// Clears updatables, timers and the music mixer group so nothing from the old chapter
		// keeps running in the new one.
		SafeInstanceMono_CreateIfNull<UpdatableHolder>.instance.ClearUpdatableObjects();
		TimersManager.instance.StopAllTimers();
		SoundManager.instance.ClearAudioMixerGroupForBackgroundMusic();

		// Destroy takes effect at the end of the frame, so the wait lets the old chapter actually
		// go away before unused assets are unloaded.
		if(currentScene != null){
			Destroy(currentScene);
			yield return new WaitForEndOfFrame();
		}

		Resources.UnloadUnusedAssets();
		yield return new WaitForEndOfFrame();
		
		BackgroundInstances.ShowOnlyMainBackground();

		GameObject loaded = Resources.Load<GameObject>(chapterFilePath);

		if(loaded == null)
			Debug.LogError("Can't load chapter object at path : " + chapterFilePath);

		currentScene = Instantiate(loaded);
		yield return new WaitForEndOfFrame();

		// The flag is cleared only after the new object exists; the public load methods test it to
		// refuse overlapping loads.
		chapterLoading = false;

		// Unpauses updatables, timers and paused sounds for the new chapter.
		UpdatableHolder.TogglePauseState(false);
		TimersManager.TogglePauseState(false);

		SoundManager.instance.FreePausedSounds();

		if(onChapterLoaded != null)
			onChapterLoaded();
		
		yield return null;

	}

	public static void UnloadUnusedResources(){
		instance.StartCoroutine(instance.UnloadUnusedAsset());
	}

	/// <summary>
	/// Waits for the end of the frame so objects destroyed earlier in that frame are gone before
	/// unused assets are released.
	/// </summary>
	private IEnumerator UnloadUnusedAsset(){
		yield return new WaitForEndOfFrame();
		Resources.UnloadUnusedAssets();
	}
}
