using UnityEngine;

/**
 * Specify class for all in game objects
 */
public class ObjBase : MonoBehaviour {

    //Transform and GameObject caches
    protected GameObject gameObjectCached;
    protected Transform transf;

    /**
     * Is used for initialization of Transform and GameObject 
     */
    protected virtual void CacheFields()
    {
        gameObjectCached = gameObject;
        transf = transform;
    }

    /**
     * Is used for initialization of fields and caches
     */
    protected virtual void Awake()
    {
        CacheFields();
    }

    /**
     * Is used for checking is the object active or not
     */
    public virtual bool isActive
    {
        get
        {
            if (gameObjectCached == null)
            {
                gameObjectCached = gameObject;
            }
            return gameObjectCached.activeSelf;
        }
    }

    /**
     * Is used for disabling of object
     */
    public virtual void ResetObject()
    {
        gameObjectCached.SetActive(false);
    }

    public virtual void OnPause()
    {

    }

    public virtual void OnResume()
    {

    }
}
