/// <summary>
/// Pauses and resumes the running chapter.
/// </summary>
public interface IGameStateToggle
{
    void OnPauseGame();
    void OnResumeGame();
}
