using UnityEngine;

/// <summary>
/// The colour tween that ColorAnimation and SpriteColorAnimation share: from fromColor to toColor
/// over animationTime, with an optional curve; backward runs from toColor to fromColor.
/// </summary>
public abstract class ColorTween : MonoBehaviour
{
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

    protected abstract void FindRenderer();

    protected abstract void SetColor(Color color);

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
            FindRenderer();
        }
    }

    protected void StartRun(float time, bool forward, System.Action onComplete)
    {
        forwardDirection = forward;
        obj.SetActive(true);
        // Snaps to the start color at once so the first frame doesn't show the previous color.
        SetColor(forwardDirection ? fromColor : toColor);
        timer.Start(time, onComplete);
    }

    float timerProgress = 0;

    protected void Update()
    {
        if (timer.isActive)
        {
            timer.Update();
            timerProgress = forwardDirection ? timer.progress : 1 - timer.progress;
            SetColor(Color.Lerp(fromColor, toColor, (useCurve ? effectCurve.Evaluate(timerProgress) : timerProgress)));

            // A callback that started a new run keeps the timer active: that run ends later.
            if (timer.isActive == false && disableObjectAtEnd)
            {
                obj.SetActive(false);
            }
        }
    }
}
