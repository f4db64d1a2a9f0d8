using UnityEngine;

/// <summary>
/// Tweens the colour of the MeshRenderer's material from fromColor to toColor over animationTime,
/// with an optional curve. Registered as the scene blackout: forward fades to black.
/// </summary>
public class ColorAnimation : ColorTween, ISceneBlackOut
{
    public MeshRenderer meshRenderer;

    public float getAnimationTime { get { return animationTime; } }

    public bool isPlaying { get { return timer.isActive; } }

    public GameObject gameObjCached { get { return obj; } }

    protected override void FindRenderer()
    {
        if (meshRenderer == null)
            meshRenderer = GetComponent<MeshRenderer>();
    }

    protected override void SetColor(Color color)
    {
        meshRenderer.material.color = color;
    }

    /// <summary>
    /// Fades back in and hides the object at the end.
    /// </summary>
    public void Animate()
    {
        Animate(null, false, true);
    }

    /// <summary>
    /// The callback runs when the tween ends; disableObjectAtEnd applies to this run.
    /// </summary>
    public void Animate(System.Action onComplete, bool forward = true, bool disableObjectAtEnd = false)
    {
        this.disableObjectAtEnd = disableObjectAtEnd;
        StartRun(animationTime, forward, onComplete);
    }
}
