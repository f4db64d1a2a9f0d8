/*
 * Serializable box between two corners. GetLerpedValue interpolates from min to max, getRandom
 * picks each axis independently, and GetCenterPoint averages the corners, so (0,0,0) and (2,4,6)
 * give (1,2,3).
 */
using UnityEngine;

[System.Serializable]
public class Vector3Range{
	public Vector3 min;
	public Vector3 max;

	public Vector3Range (Vector3 _min, Vector3 _max) {
		min = _min;
		max = _max;
	}

	public Vector3 GetLerpedValue(float t){
		return Vector3.Lerp(min,max,t);
	}

	public Vector3 getRandom{
		get{
			return new Vector3(Random.Range(min.x,max.x),Random.Range(min.y,max.y),Random.Range(min.z,max.z));
		}
	}

	public Vector3 GetCenterPoint{
		get{
			return (min+max)/2;
		}
	}
}
