/*
 * A serializable min–max pair whose getRandom property returns a new UnityEngine.Random.Range(min,
 * max) value on each read.
 */
using UnityEngine;
[System.Serializable]
public class RandomFloat
{
    public float min;
    public float max;
    public RandomFloat(float _min, float _max)
    {
        min = _min;
        max = _max;
    }
    public float getRandom
    {
        get
        {
            return UnityEngine.Random.Range(min, max);
        }
    }
}
