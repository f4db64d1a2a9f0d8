/// <summary>
/// Contract for scene objects that can be switched on, off, or set by flag.
/// </summary>
public interface ISceneObject
{
    void ActivateObject();
    void DisableObject();
    void ToggleObject(bool enabled);
}
