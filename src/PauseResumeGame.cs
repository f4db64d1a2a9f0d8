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
    /// The paused flag changes only in ToggleObjects, which is never called here. As it stands, the
    /// guard does not stop repeated pauses.
    /// </summary>
    public void OnPauseGame()
    {
        if (paused)
            return;

        ChaptersManager.ToggleCurrentChapterObject(false);
        TimersManager.TogglePauseState(true);
        UpdatableHolder.TogglePauseState(true);
        // Background sound keeps playing while paused. Only the other sounds get paused and then
        // resumed.
        SoundManager.instance.PauseAllExceptBackground();
    }

    public void OnResumeGame()
    {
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
