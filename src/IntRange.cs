/*
 * Integer interval. GetRandom adds 1 to max because Unity's integer Random.Range excludes its
 * upper bound, so min 1 and max 3 yield 1, 2 or 3.
 */
using UnityEngine;

[System.Serializable]
public class IntRange{
	public int min;
	public int max;

	public IntRange (){
	}

	public float GetLerpValue(float t){
		return Mathf.Lerp(min,max,t);
	}

	public float GetInverseLerpValue(int value){
		return Mathf.InverseLerp(min,max,value);
	}

	public int GetRandom{
		get{
			return Random.Range(min, max+1);
		}
	}
}
