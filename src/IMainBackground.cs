/// <summary>
/// A moving background whose speed can be scaled and which can be shown or hidden.
/// </summary>
public interface IMainBackground
{
    float speedCoefficient { get; }
    void SetSpeedCoefficient(float k);
    void ToggleObject(bool enabled);
}
