/// <summary>
/// Pools hand out only objects whose canBeUsed is true; OnCreation runs once on each new object.
/// </summary>
public interface IPoolObject
{
    bool canBeUsed { get; }
    void OnCreation();
}
