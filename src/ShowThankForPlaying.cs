/*
 * Fades every Spine skeleton and sprite under skeletonsParent to an alpha taken from a curve, then
 * hides them and shows the thank-you bubble. Activate collects the renderers, pauses the sprite
 * color animations and starts the timer that Awake created. Update advances the timer and applies
 * the alpha while it is active. The timer's completion callback deactivates the parent and plays
 * the bubble.
 */
using UnityEngine;
using Spine.Unity;

public class ShowThankForPlaying : MonoBehaviour {
    public Transform skeletonsParent;
    public SpeechBubbleController thankYouBubble;

    public float alphaFadeTime;
    public AnimationCurve alphaFadeCurve;

    BaseTimer timer;

    SkeletonRenderer[] allSkeletonsOnScene;
    SpriteColorAnimation[] spriteRenderers;

    Color tempColor;

    void Awake(){
        timer = new BaseTimer(alphaFadeTime, false);
    }

	public void Activate () {
        allSkeletonsOnScene = skeletonsParent.GetComponentsInChildren<SkeletonRenderer>();
        spriteRenderers = skeletonsParent.GetComponentsInChildren<SpriteColorAnimation>();
        foreach (var item in spriteRenderers)
        {
            item.Pause();
        }
        timer.Start(alphaFadeTime, () => {
            ShowThankYouBubble();
        });
	}

    void ShowThankYouBubble(){
        skeletonsParent.gameObject.SetActive(false); 
        thankYouBubble.PlayShowThenIdleAnimations();
    }

    void Update()
    {
        if (timer.isActive == true)
        {
            timer.Update();
            // Skeletons and sprites get the same alpha each frame, sampled from alphaFadeCurve at
            // the timer's progress.
            float alpha = alphaFadeCurve.Evaluate(timer.progress);
            foreach (var item in allSkeletonsOnScene)
            {
                item.skeleton.ChangeAlpha(alpha);
            }
            foreach (var item in spriteRenderers)
            {
                // Color is a struct, so the alpha is set on a copy and the whole color is written
                // back.
                tempColor = item.spriteRenderer.color;
                tempColor.a = alpha;
                item.spriteRenderer.color = tempColor;
            }

        }
    }
}
