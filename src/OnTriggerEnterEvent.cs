/*
 * Invokes a UnityEvent when a 2D trigger is entered. It can be limited to targetCollider and
 * limited to one firing until ResetTriggeredState clears the flag.
 */
using UnityEngine;
using UnityEngine.Events;
public class OnTriggerEnterEvent : MonoBehaviour
{
    public Collider2D targetCollider;
    public bool oneTime;

    public UnityEvent onTriggerEnter;
    private bool triggered;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (oneTime && triggered) return;
        if (targetCollider != null && other != targetCollider) return;

        // triggered is set even when oneTime is off, so turning oneTime on later blocks firing
        // until a reset.
        triggered = true;

        onTriggerEnter.Invoke();
    }

    public void ResetTriggeredState()
    {
        triggered = false;
    }
}
