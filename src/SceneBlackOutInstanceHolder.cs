/*
 * Keeps the first ISceneBlackOut registered as the global instance. A later, different instance is
 * treated as a duplicate and its GameObject is destroyed, while registering the held instance
 * again does nothing.
 */
using UnityEngine;

public static class SceneBlackOutInstanceHolder
{
    public static ISceneBlackOut BLACK_OUT_EFFECT
    {
        get;
        private set;
    }

    public static void SetBlackOutEffect(ISceneBlackOut newInstance)
    {
        if (BLACK_OUT_EFFECT != null)
        {
            if (BLACK_OUT_EFFECT == newInstance)
            {
                return;
            }

            // newInstance must be a MonoBehaviour here. Otherwise the as cast yields null and
            // reading gameObject throws.
            Debug.Log(string.Format("BlackOutEffect is not null deleting new ({0})", ((newInstance as MonoBehaviour).gameObject).name));
            GameObject.Destroy((newInstance as MonoBehaviour).gameObject);
            return;
        }
        BLACK_OUT_EFFECT = newInstance;
    }
}
