using UnityEngine.Events;

/// <summary>
/// Lets a scenario unit add listeners to an object's event, or clear them.
/// </summary>
public interface IUnityEventHolder
{
    void AddListener(UnityAction listener);
    void RemoveListener(UnityAction listener);
    void RemoveAllListeners();
}
