/*
 * Logs the name of each collider that enters this object's trigger.
 */
using UnityEngine;
using Spine;

public class Scene3ForestController : MonoBehaviour
{
	void OnTriggerEnter (Collider other)
	{
		Debug.Log ("Forest controller: " + other.name);
	}
}
