/*
 * A base component that switches its GameObject on and off. ToggleObject routes to the virtual
 * ActivateObject or DisableObject, so subclasses that override those also change what toggling
 * does.
 */
using UnityEngine;


public class SceneObjectBase : MonoBehaviour, ISceneObject
{
    public virtual void ActivateObject()
    {
        gameObject.SetActive(true);
    }

    public virtual void DisableObject()
    {
        gameObject.SetActive(false);
    }

    public virtual void ToggleObject(bool enabled)
    {
        if (enabled)
        {
            ActivateObject();
        }
        else
        {
            DisableObject();
        }
    }
}
