/*
 * Base for scenario controllers: the play, click, bubble, mouse-down and per-frame hooks are empty
 * virtuals for subclasses to override, while setup and disable just switch this object's active
 * state.
 */
using UnityEngine;

public class BaseScenarioController : MonoBehaviour 
{
	void Start () 
    {
	
	}
	
	public virtual void Play(System.Action onComplete = null)
    {        
    }

    public virtual void SetupScenarioObjects()
    {
        gameObject.SetActive(true);
    }

    public virtual void DisableScenarioObjects()
    {
        gameObject.SetActive(false);
    }

    public virtual void OnObjectClick(GameObject clickedObj)
    {        
    }

    public virtual void BubbleClicked(GameObject clickedObj)
    {
    }

    public virtual void MouseDown(RaycastHit2D hitResult)
    {        
    }

    public virtual void ManulUpdate()
    {
    }
}
