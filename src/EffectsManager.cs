/*
 * Keeps one scene-wide effects manager that owns a pool built from the configured effect entries.
 * It hands out pooled InGameEffect objects by name and forwards play, pause, resume and clear
 * calls to them. Awake runs Init only while no instance is registered, and any other manager that
 * wakes later destroys its own GameObject, so calls go through the first manager's pool. Each play
 * method fetches a pooled object by name and only logs a warning when the lookup returns null.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * Effect manager
 * Used for manage game effects.
 * Contain pool of all effects
 */
public class EffectsManager : SafeInstanceMono_FindBeforeCreate<EffectsManager> 
{
	//Holder of effects
	public EffectInfo[] effectsInfo ;
	//Transform of effect manager
	private Transform transf;
    //Poll of all effects
    private MultipleObjectsPool<EffectInfo, InGameEffect> effectsPool;

    /// <summary>
    /// Returns null when no entries are configured and skips entries without a prefab, so the array
    /// can be shorter than effectsInfo; names come from the prefab objects' names.
    /// </summary>
    public string[] getAllEffectsNames
    {
        get
        {
            if (effectsInfo == null)
            {
                return null;
            }
            List<string> names = new List<string>();
            foreach (EffectInfo effectInfo in effectsInfo)
            {
                if (effectInfo.effectPrefab != null)
                {
                    names.Add(effectInfo.effectPrefab.name);
                }
            }
            return names.ToArray();
        }
    }

    protected override void Init()
    {        
		// Init sets the shared instance itself, so a second manager's Awake finds it and destroys
		// its own GameObject.
		_instance = this;
        //create transform
        transf = transform;
        //create pool
        effectsPool = new MultipleObjectsPool<EffectInfo, InGameEffect>(effectsInfo, transf);
    }

	protected virtual void Awake () 
    {
		if(_instance == null)
        {
			Init();
		}else if(_instance != this)
        {
			Destroy(gameObject);
		}
	}

    /**
     * Return InGameEffect by ID
     */
    public T GetEffect<T>(string name) where T : InGameEffect
    {
		// The cast throws InvalidCastException if the object found under that name is not a T; a
		// null lookup result comes back as null.
		return (T) effectsPool.GetObjectFromPoolByName(name);
	}

	public InGameEffect GetEffect(string name){
		return effectsPool.GetObjectFromPoolByName(name);
    }

    /**
     * Play effect by ID
     */
    public void PlayEffect(string name, Vector3 atPos, string text)
    {
        InGameEffect igef = effectsPool.GetObjectFromPoolByName(name);
        if (igef != null)
        {
            igef.Play(atPos, text);
        }
        else
        {
            Debug.LogWarning("There is no effects with ID = " + name);
        }
    }

    /**
     * Play effect by ID
     */
    public void PlayEffectAtPos(string name, Vector3 atPos)
    {
        InGameEffect igef = effectsPool.GetObjectFromPoolByName(name);
        if (igef != null)
        {
            igef.Play(atPos);
        }
        else
        {
            Debug.LogWarning("There is no effects with ID = " + name);
        }
    }

    /**
    * Play effect by ID with parameters
    */
    public void PlayEffectWithParams(string name, params Object[] parameters)
    {
        InGameEffect igef = effectsPool.GetObjectFromPoolByName(name);
        if (igef != null)
        {
            igef.Play(parameters);
        }
        else
        {
            Debug.LogWarning("There is no effects with ID = " + name);
        }
    }


    /**
     * Play effect by ID with direction
     */
    public void PlayEffectAtPos(string name, Vector3 atPos, Vector2 direction) {
		InGameEffect igef = effectsPool.GetObjectFromPoolByName(name);
		if(igef != null){
			igef.Play(atPos, direction);
		}else{
			Debug.LogWarning("There is no effects with ID = " + name);
		}
	}

	/// <summary>
	/// Only effects whose GameObject is active are paused; inactive pooled objects are left as they
	/// are.
	/// </summary>
	public void PauseEffects(){
		List<InGameEffect> all = effectsPool.GetAllObjectsInPool();
		foreach(InGameEffect effect in all){
			if(effect.isActive){
				effect.OnPause();
			}
		}
	}

	public void ResumeEffects(){
        List<InGameEffect> all = effectsPool.GetAllObjectsInPool();
		foreach(InGameEffect effect in all){
			if(effect.isActive){
				effect.OnResume();
			}
		}
	}

    /// <summary>
    /// ResetObject deactivates each active effect, and an inactive object reports canBeUsed as
    /// true, so the pool treats it as free again.
    /// </summary>
    public void ClearAllEffects()
    {
        List<InGameEffect> all = effectsPool.GetAllObjectsInPool();
        foreach (InGameEffect effect in all)
        {
            if (effect.isActive)
            {
                effect.ResetObject();
            }
        }
    }
}
