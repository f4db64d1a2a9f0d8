/*
 * Caches its GameObject in Awake, optionally deactivates it there, and offers methods to activate
 * or deactivate it.
 */
using UnityEngine;

public class ToggleObject : MonoBehaviour {

	public bool disableAtAwake=false;

	private GameObject gameobjCached;

	void Awake()
	{
		gameobjCached = gameObject;
		if (disableAtAwake) {
			DisableGameobject ();
		}
	}

	public void ActivateGameobject()
	{
		gameobjCached.SetActive (true);
	}

	public void DisableGameobject()
	{
		gameobjCached.SetActive (false);
	}
}
