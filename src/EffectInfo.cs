using UnityEngine;

/**
 * Effect inspector
 */
[System.Serializable]
public class EffectInfo: IPoolObjectData
{
	//Effect prefab to show 
	public GameObject effectPrefab;
	//Determine amount of precreated effects
	public int precreatedCount = 5;
	
	/// <summary>
	/// Pool accessors; precreatedCount sets how many instances exist before first use.
	/// </summary>
	public GameObject getPrefab
	{
		get{
			return effectPrefab;
		}
	}

	public int getStartCount
	{
		get{
			return precreatedCount;
		}
	}
}
