/*
 * Spins the object about its local Z axis at a speed drawn once from speedRange, starting from a
 * random angle and turning in a random direction, each chosen with even odds in Awake.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour 
{
	public FloatRange speedRange;
	float speed;
	Transform transf;
	Vector3 direction;
	Vector3 angles;



	void Awake () 
	{
		transf = transform;
		speed = speedRange.getRandom;
		angles = Vector3.forward * Random.Range(0,360f);
		transf.localEulerAngles = angles;
		direction = Vector3.forward * (Random.Range(0,1f) >= .5f ? 1 : -1);
	}
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		angles += speed * direction * Time.deltaTime;
		transf.localEulerAngles = angles;
	}
}
