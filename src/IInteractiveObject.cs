/// <summary>
/// Found by the tap dispatchers on the hit object and told that it was tapped.
/// </summary>
public interface IInteractiveObject
{
    void OnInteraction();
}
