/*
 * Forwards each interaction to a UnityEvent whose listeners are set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class InteractiveObjWithUnityEvent : MonoBehaviour, IInteractiveObject 
{
	public UnityEvent actionOnInteraction;
	
	public void OnInteraction()
	{
		actionOnInteraction.Invoke ();
	}
}
