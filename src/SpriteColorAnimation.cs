using UnityEngine;

/// <summary>
/// Tweens a SpriteRenderer color from fromColor to toColor over animationTime, with an optional
/// curve; backward runs from toColor to fromColor.
/// </summary>
public class SpriteColorAnimation : ColorTween
{
    public SpriteRenderer spriteRenderer;

    protected override void FindRenderer()
    {
        if (spriteRenderer == null)
            spriteRenderer = GetComponent<SpriteRenderer>();
    }

    protected override void SetColor(Color color)
    {
        spriteRenderer.color = color;
    }

    /// <summary>
    /// Shows fromColor at once, before any run.
    /// </summary>
    public void SetFromColor()
    {
        spriteRenderer.color = fromColor;
    }

    public void Pause()
    {
        timer.Pause();
    }

    /// <summary>
    /// Runs in the direction of the previous run, forward at first.
    /// </summary>
    public void Animate()
    {
        Animate(animationTime, forwardDirection);
    }

    public void Animate(System.Action callback, bool forward = true)
    {
        Animate(animationTime, forward, callback);
    }

    public void Animate(float time, bool forward, System.Action onComplete = null)
    {
        StartRun(time, forward, onComplete);
    }
}
