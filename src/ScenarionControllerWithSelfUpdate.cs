/*
 * Drives a scenario controller from its own Update. Each left-button press casts a 2D ray and
 * routes a hit by tag to bubble, interactive or generic click handling, then always reports the
 * raw hit. ManulUpdate runs every frame.
 */
using UnityEngine;

public class ScenarionControllerWithSelfUpdate : BaseScenarioController 
{
    RaycastHit2D hitResult;
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            hitResult = JalbenorUtils.Raycast2D();

            if (hitResult.transform != null)
            {
                if (hitResult.transform.CompareTag("Bubble"))
                {
                    BubbleClicked(hitResult.transform.gameObject);
                }
                else if (hitResult.transform.CompareTag("Interactive"))
                {
                    // Objects tagged "Interactive" must have an IInteractiveObject component, or
                    // this throws.
                    hitResult.transform.GetComponent<IInteractiveObject>().OnInteraction();
                }
                else
                {
                    OnObjectClick(hitResult.transform.gameObject);
                } 
            }

            // Runs for every press, even when nothing was hit, so an override must handle a hit
            // whose transform is null.
            MouseDown(hitResult);
        }

        ManulUpdate();
    }
}
