/*
 * Pauses and resumes gameplay as one step: it toggles a set of scene objects and the current
 * chapter object, pauses timers and updatables, and pauses sounds other than the background.
 * instance holds the component whose Awake ran last.
 */
using UnityEngine;

public class PauseResumeGame : MonoBehaviour, IGameStateToggle 
{
    public static IGameStateToggle instance { get; private set; }

    [SerializeField]
    GameObject[] toggleObjects;
    bool paused = false;

    void Awake()
    {
        instance = this;    
    }

    /// <summary>
    /// The toggle objects are hidden while paused; the paused flag set with them stops a repeated
    /// pause.
    /// </summary>
    public void OnPauseGame()
    {
        if (paused)
            return;

        ToggleObjects(false);
        ChaptersManager.ToggleCurrentChapterObject(false);
        TimersManager.TogglePauseState(true);
        UpdatableHolder.TogglePauseState(true);
        SoundManager.instance.PauseAllExceptBackground();
    }

    /// <summary>
    /// Undoes each pause step in the same order, showing the objects again and resuming timers,
    /// updatables and paused sounds.
    /// </summary>
    public void OnResumeGame()
    {
        ToggleObjects(true);
        ChaptersManager.ToggleCurrentChapterObject(true);
        TimersManager.TogglePauseState(false);
        UpdatableHolder.TogglePauseState(false);
        SoundManager.instance.ResumeAllPaused();
    }

    void ToggleObjects(bool enable)
    {
        for (int i = 0; i < toggleObjects.Length; i++)
        {
            toggleObjects[i].SetActive(enable);
        }
        paused = !enable;
    }
}
