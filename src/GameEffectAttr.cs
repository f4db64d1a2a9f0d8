using UnityEngine;

/**
 * GameEffectAttr means specific suffix which have to be on the string in the code
 */
public class GameEffectAttr : PropertyAttribute {

}

/**
 * RandomEffect means you can type more then one effectID in the string inspector 
 * and they will be created randomly
 */
[System.Serializable]
public class RandomEffect
{
	public string[] effects;

	/// <summary>
	/// Throws if effects is empty; Random.Range with an int upper bound excludes it, so every index
	/// is valid.
	/// </summary>
	public string getRandomEffect
	{
		get{
			return effects [Random.Range (0, effects.Length)];
		}
	}
}
