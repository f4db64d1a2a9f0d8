using UnityEngine.Events;

/// <summary>
/// An object that fires its click listeners when Clicked is called.
/// </summary>
public interface IClickable
{
    void AddOnClickListener(UnityAction listener);
    void RemoveOnClickListener(UnityAction listener);
    void Clicked();
}
