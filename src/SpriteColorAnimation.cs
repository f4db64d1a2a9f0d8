using UnityEngine;

/// <summary>
/// Tweens a SpriteRenderer color from fromColor to toColor over animationTime, with an optional
/// curve; backward runs from toColor to fromColor.
/// </summary>
public class SpriteColorAnimation : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;

    public Color fromColor;
    public Color toColor;

    public float animationTime;

    public bool disableObjectAtEnd = false;

    public AnimationCurve effectCurve;
    public bool useCurve = false;

    protected BaseTimer timer;

    protected GameObject obj;

    protected bool forwardDirection = true;

    protected bool inited = false;

    protected void Awake()
    {
        Init();
    }

    public void Init()
    {
        if (!inited)
        {
            inited = true;
            obj = gameObject;
            timer = new BaseTimer(animationTime, false, null);
            if (spriteRenderer == null)
                spriteRenderer = GetComponent<SpriteRenderer>();
        }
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
        forwardDirection = forward;
        obj.SetActive(true);
        // Snaps to the start color at once so the first frame doesn't show the previous color.
        spriteRenderer.color = forwardDirection ? fromColor : toColor;
        timer.Start(time, onComplete);
    }

    float timerProgress = 0;

    protected void Update()
    {
        if (timer.isActive)
        {
            timer.Update();
            timerProgress = forwardDirection ? timer.progress : 1 - timer.progress;
            spriteRenderer.color = Color.Lerp(fromColor, toColor, (useCurve ? effectCurve.Evaluate(timerProgress) : timerProgress));

            // A callback that started a new run keeps the timer active: that run ends later.
            if (timer.isActive == false && disableObjectAtEnd)
            {
                obj.SetActive(false);
            }
        }
    }
}
