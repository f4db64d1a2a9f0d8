/*
 * A clickable object that follows the pointer once clicked, until the left mouse button is
 * released or it is disabled. Clicked starts the drag and then raises the inherited click event.
 * LateUpdate moves the object each frame, keeping the grab offset and the z value read in Awake.
 * The generic listener methods are redirected to the stop-dragging event, while click listeners
 * still use onClick.
 */
using UnityEngine;
using UnityEngine.Events;

public class DraggableObject : ClickableObject
{
  bool dragging;
  [SerializeField]
  UnityEvent onStopDragging;
  [SerializeField]
  bool _enabled;

  public Transform transfCach { get; protected set; }
  [SerializeField]
  bool useWorldPosition;

  void Awake()
  {
    transfCach = transform;
    // The z value is read once, and every later move writes it back, so dragging never changes
    // depth.
    zPos = (useWorldPosition) ? transfCach.position.z : transfCach.localPosition.z;
  }

  Vector3 position;
  float zPos;
  public void SetLocalPosition(Vector2 pos)
  {
    position = pos;
    position.z = zPos;
    transfCach.localPosition = position;
  }

  Vector3 offset;

  public void ToggleEnabledState(bool enabled)
  {
    _enabled = enabled;
    // Disabling mid-drag ends the drag and fires onStopDragging. Enabling again has no effect
    // until the next click.
    if (dragging && _enabled == false)
    {
      DraggingStopped();
    }
  }

  public void StartDragging()
  {
    // Clicks while disabled or already dragging are ignored, so a second click does not reset the
    // offset.
    if (_enabled && dragging == false)
    {
      dragging = true;
      if (useWorldPosition)
      {
        // The offset keeps the grab point under the pointer. For example, an object at (2,1)
        // grabbed with the pointer at (1.5,1) gets offset (0.5,0), so it stays 0.5 to the right of
        // the pointer.
        offset = transfCach.position - JalbenorUtils.mainCamera.ScreenToWorldPoint(Input.mousePosition);
      }
      else
      {
        offset = transfCach.localPosition - PointerInParentSpace();
      }
    }
  }

  // The pointer in the space of localPosition: the parent's, or the world's for a root object.
  Vector3 PointerInParentSpace()
  {
    Vector3 pointer = JalbenorUtils.mainCamera.ScreenToWorldPoint(Input.mousePosition);
    return (transfCach.parent != null) ? transfCach.parent.InverseTransformPoint(pointer) : pointer;
  }

  /// <summary>
  /// These overrides send IUnityEventHolder listeners to onStopDragging instead of onClick.
  /// </summary>
  public override void AddListener(UnityAction listener)
  {
    onStopDragging.AddListener(listener);
  }
  public override void RemoveListener(UnityAction listener)
  {
    onStopDragging.RemoveListener(listener);
  }
  public override void RemoveAllListeners()
  {
    onStopDragging.RemoveAllListeners();
  }
  public override void Clicked()
  {
    StartDragging();
    base.Clicked();
  }
  public void DraggingStopped()
  {
    dragging = false;
    onStopDragging.Invoke();
  }


  void LateUpdate()
  {
    if (dragging)
    {

      if (useWorldPosition)
      {
        position = JalbenorUtils.mainCamera.ScreenToWorldPoint(Input.mousePosition);
        position += offset;
        position.z = zPos;
        transfCach.position = position;
      }
      else
      {
        position = PointerInParentSpace();
        position += offset;
        position.z = zPos;
        transfCach.localPosition = position;
      }


      // The release is checked after the move, so the final frame still places the object before
      // the stop listeners run.
      if (Input.GetMouseButtonUp(0))
      {
        DraggingStopped();
      }
    }
  }
}
