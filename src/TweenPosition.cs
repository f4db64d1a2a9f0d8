/*
 * Moves a Transform between fromPos and toPos over a BaseTimer. It writes localPosition, or the
 * RectTransform's anchoredPosition when anchoredPosition is set. Init, called from Awake and
 * guarded to act once, builds the timer and caches the transforms, so it must run before Animate.
 * Each Update lerps by the timer's progress, inverted for backward runs and optionally shaped by
 * effectCurve. When the timer ends, Update fires the end callbacks, then starts the timer again
 * for LOOP or reverses the direction for PING_PONG.
 */
using UnityEngine;

public class TweenPosition : MonoBehaviour 
{
	public enum EAnimationType
    {
        ONCE,
        LOOP,
        PING_PONG,
    }

    public Transform transf;

    public Vector3 fromPos;
    public Vector3 toPos;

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

    public bool anchoredPosition = false;
    private RectTransform rectTransf;

    protected bool inited = false;

    protected bool forwardDirection = true;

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
                // A delayed start calls the parameterless Animate, which runs from fromPos using
                // animationTime.
                TimersManager.AddTimer(startDelay, Animate);
            }
    }

	public void Init()
    {
        if (!inited)
        {
            inited = true;
            obj = gameObject;
            animationTime += randomizeAnimationTimeBy.getRandom;
            timer = new BaseTimer(animationTime, false, OnAnimationEnd);
            if (transf == null)
                transf = transform;
            // The RectTransform is looked up only here, so anchoredPosition must already be set
            // when Init runs; otherwise rectTransf stays null when SetPosition uses it.
            if (anchoredPosition)
            {
                rectTransf = transf.GetComponent<RectTransform>();
            }
        }
    }

    public void RegisterCallbackOnAnimationEnd(System.Action callback)
    {
        onAnimationEnd = callback;
    }

    public void AddOnAnimationEndCallback(System.Action callback)
    {
        onAnimationEnd += callback;
    }

    public void Animate()
    {
        Animate(animationTime, fromPos, null);
    }

    /// <summary>
    /// The direction stays in force for later runs until it is changed here or by PING_PONG.
    /// </summary>
    public void Animate(bool forward)
    {
        forwardDirection = forward;
        Animate();
    }

    /// <summary>
    /// In anchored mode only the x and y of pos reach anchoredPosition.
    /// </summary>
    void SetPosition(Vector3 pos)
    {
        if (anchoredPosition)
        {
            rectTransf.anchoredPosition = pos;
        }
        else
        {
            transf.localPosition = pos;
        }
    }
    	
    public void Animate(float time, Vector3 startPos, System.Action callback = null)
    {
        obj.SetActive(true);
        // startPos overwrites fromPos, so it stays the lerp endpoint for later runs.
        fromPos = startPos;
        // A backward run shows its own start, toPos, at once.
        SetPosition(forwardDirection ? startPos : toPos);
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
            // With fromPos (0,0,0) and toPos (4,0,0) at progress 0.25, a forward run sets x to 1
            // and a backward run sets x to 3.
            timerProgress = forwardDirection ? timer.progress : 1 - timer.progress;
            SetPosition(Vector3.Lerp(fromPos, toPos, (useCurve ? effectCurve.Evaluate(timerProgress) : timerProgress)));

            if (timer.isActive == false)
            {
                OnAnimationEnd();
                // OnAnimationEnd runs before the type check, so disableObjectAtEnd and the end
                // callbacks also take effect at the end of every LOOP and PING_PONG cycle.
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
