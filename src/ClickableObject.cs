/*
 * Exposes one serialized UnityEvent through both IClickable and IUnityEventHolder, so a listener
 * added through either interface can be removed through the other. Clicked invokes every listener,
 * however it was registered.
 */
using UnityEngine;
using UnityEngine.Events;

public class ClickableObject : MonoBehaviour, IClickable, IUnityEventHolder
{
  [SerializeField]
  protected UnityEvent onClick;

  #region IClickable
  public virtual void AddOnClickListener(UnityAction listener)
  {
    onClick.AddListener(listener);
  }
  public virtual void RemoveOnClickListener(UnityAction listener)
  {
    onClick.RemoveListener(listener);
  }
  public virtual void Clicked()
  {
    onClick.Invoke();
  }
  #endregion

  #region IUnityEventHolder
  public virtual void AddListener(UnityAction listener)
  {
    onClick.AddListener(listener);
  }
  public virtual void RemoveListener(UnityAction listener)
  {
    onClick.RemoveListener(listener);
  }
  /// <summary>
  /// This also clears listeners added through AddOnClickListener, because both interfaces share
  /// onClick. Listeners wired in the Inspector are persistent and stay.
  /// </summary>
  public virtual void RemoveAllListeners()
  {
    onClick.RemoveAllListeners();
  }
  #endregion
}
