/*
 * Fades a TextMesh colour between fromColor and toColor over a BaseTimer, started by autoStart
 * (optionally delayed) or through the Animate overloads. Init sets obj, timer and textMesh, so it
 * must run before Animate; Awake calls it, and its guard makes repeat calls do nothing. Update
 * advances the timer and lerps the colour by its progress, inverted for backward runs. When the
 * timer ends, Update fires the end callbacks, then starts the timer again for LOOP or flips the
 * direction first for PING_PONG.
 */
using UnityEngine;

public class TextMeshColorAnimation : MonoBehaviour
{
    public enum EAnimationType
    {
        ONCE,
        LOOP,
        PING_PONG,
    }

    public TextMesh textMesh;

    public Color fromColor;
    public Color toColor;

    public float animationTime;

    public RandomFloat randomizeAnimationTimeBy;

    public bool disableObjectAtEnd = false;

    public AnimationCurve effectCurve;
    public bool useCurve = false;

    public EAnimationType animationType = EAnimationType.ONCE;

    public bool autoStart = false;
    public float startDelay = 0;

    protected BaseTimer timer;
    protected System.Action onAnimationEnd;

    protected GameObject obj;

    protected bool forwardDirection = true;

    protected bool inited = false;

    protected void Awake()
    {
        Init();
        if (autoStart)
            if (startDelay <= 0)
            {
                Animate();
            }
            else
            {
                TimersManager.AddTimer(startDelay, Animate);
            }
    }

	public void Init()
    {
        if (!inited)
        {
            inited = true;
            obj = gameObject;
            // The random amount is added only once because of the guard: 1.0 plus a drawn 0.2
            // gives 1.2 seconds for every later plain run.
            animationTime += randomizeAnimationTimeBy.getRandom;
            timer = new BaseTimer(animationTime, false, OnAnimationEnd);
            if (textMesh == null)
                textMesh = GetComponent<TextMesh>();
        }
    }

    public void Pause()
    {
        timer.Pause();
    }

    public void RegisterCallbackOnAnimationEnd(System.Action callback)
    {
        // Replaces all registered end callbacks, whereas AddOnAnimationEndCallback appends one.
        onAnimationEnd = callback;
    }

    public void AddOnAnimationEndCallback(System.Action callback)
    {
        onAnimationEnd += callback;
    }

    public void Animate()
    {
        Animate(animationTime, null);
    }

    /// <summary>
    /// The direction is set first, so a backward run shows toColor at once and fades toward
    /// fromColor.
    /// </summary>
    public void Animate(System.Action callback, bool forward = true)
    {
        forwardDirection = forward;
        Animate(animationTime, fromColor, callback);
    }

    public void Animate(float time, System.Action callback = null)
    {
        Animate(time, fromColor, callback);
    }

    public void Animate(float time, Color startColor, System.Action callback = null)
    {
        obj.SetActive(true);
        // The given start colour overwrites fromColor, so it stays the lerp endpoint for later
        // runs too.
        fromColor = startColor;
        textMesh.color = forwardDirection ? fromColor : toColor;
        timer.Start(time, callback);
    }

    protected void OnAnimationEnd()
    {
        if (onAnimationEnd != null)
        {
            onAnimationEnd();
        }

        if (disableObjectAtEnd)
        {
            obj.SetActive(false);
        }
    }

    float timerProgress = 0;

    protected void Update()
    {
        if (timer.isActive)
        {
            timer.Update();
            // Backward runs invert progress: 0.25 becomes 0.75, which is close to toColor.
            timerProgress = forwardDirection ? timer.progress : 1 - timer.progress;
            textMesh.color = Color.Lerp(fromColor, toColor, (useCurve ? effectCurve.Evaluate(timerProgress) : timerProgress));

            if (timer.isActive == false)
            {
                OnAnimationEnd();
                // ONCE stops here. LOOP calls Start again in the same direction, and PING_PONG
                // reverses the direction before calling it.
                if (animationType == EAnimationType.LOOP)
                {
                    timer.Start();
                }
                else if (animationType == EAnimationType.PING_PONG)
                {
                    forwardDirection = !forwardDirection;
                    timer.Start();
                }
            }
        }
    }
}
