/*
 * Serializable float interval. Lerp and GetInverseLerpValue convert between a 0..1 fraction and
 * the range, with Mathf clamping both. getRandom samples between min and max, both included.
 */
using UnityEngine;

[System.Serializable]
public class FloatRange{
	public float min;
	public float max;

	public FloatRange (){
	}

    public FloatRange(float _min, float _max)
    {
        min = _min;
        max = _max;
    }

    public float Lerp(float t){
		return Mathf.Lerp(min,max,t);
	}

	public float GetInverseLerpValue(float value){
		return Mathf.InverseLerp(min,max,value);
	}

	public float getRandom{
		get{
			return Random.Range(min,max);
		}
	}
}
