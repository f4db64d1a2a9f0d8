/// <summary>
/// Which camera animation an AnimationData builds: a move or an orthographic size change.
/// </summary>
public enum ECameraAnimationType
{
    MOVEMENT,
    ORTHO_SIZE
}
