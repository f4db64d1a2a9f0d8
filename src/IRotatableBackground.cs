/// <summary>
/// A background that can also reverse its move direction.
/// </summary>
public interface IRotatableBackground : IMainBackground
{
    void FlipDirection(bool positive, bool rotateBackground = true);
}
