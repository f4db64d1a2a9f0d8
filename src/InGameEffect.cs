using UnityEngine;

/**
 * In game effect
 * Specify class for all effects
 * IPoolObject -> Objbase -> MonoBehavior
 * IPoolObject Is a clear inteface to make object poolable
 */
public class InGameEffect : ObjBase, IPoolObject
{
    public virtual void OnCreation()
    {

    }

    /// <summary>
    /// An effect is free exactly when its GameObject is inactive; the cache is filled lazily
    /// because this may run before Awake.
    /// </summary>
    public virtual bool canBeUsed
    {
        get
        {
            if (gameObjectCached == null)
            {
                gameObjectCached = gameObject;
            }
            return !gameObjectCached.activeSelf;
        }
    }

    public virtual void SetPosition(Vector3 pos)
    {
        transf.position = pos;
    }

    /// <summary>
    /// Position is set before activation so the effect never shows a frame at its old place.
    /// </summary>
    public virtual void Play(Vector3 atPos)
    {
        SetPosition(atPos);
        gameObjectCached.SetActive(true);
    }
    public virtual void Play(Vector3 atPos, string text)
    {
        Play(atPos);
    }

    public virtual void Play(Vector3 atPos, Vector2 direction)
    {
        Play(atPos);
    }

    /// <summary>
    /// Does nothing here; subclasses that accept parameters override it.
    /// </summary>
    public virtual void Play(params Object[] parameters)
    {
    }

    public virtual void Stop()
    {

    }
}
