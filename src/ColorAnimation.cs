using UnityEngine;

/// <summary>
/// Tweens the colour of the MeshRenderer's material from fromColor to toColor over animationTime,
/// with an optional curve. Registered as the scene blackout: forward fades to black.
/// </summary>
public class ColorAnimation : MonoBehaviour, ISceneBlackOut
{
    public MeshRenderer meshRenderer;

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

    public float getAnimationTime { get { return animationTime; } }

    public bool isPlaying { get { return timer.isActive; } }

    public GameObject gameObjCached { get { return obj; } }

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
            if (meshRenderer == null)
                meshRenderer = GetComponent<MeshRenderer>();
        }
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
        forwardDirection = forward;
        this.disableObjectAtEnd = disableObjectAtEnd;
        obj.SetActive(true);
        meshRenderer.material.color = forward ? fromColor : toColor;
        timer.Start(animationTime, onComplete);
    }

    float timerProgress = 0;

    protected void Update()
    {
        if (timer.isActive)
        {
            timer.Update();
            timerProgress = forwardDirection ? timer.progress : 1 - timer.progress;
            meshRenderer.material.color = Color.Lerp(fromColor, toColor, (useCurve ? effectCurve.Evaluate(timerProgress) : timerProgress));

            // A callback that started a new run keeps the timer active: that run ends later.
            if (timer.isActive == false && disableObjectAtEnd)
            {
                obj.SetActive(false);
            }
        }
    }
}
