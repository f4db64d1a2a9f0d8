using UnityEngine;

namespace Valrerex
{
    /// <summary>
    /// Tweens the alpha of a colour holder from fromAlpha to toAlpha over animationTime, with an
    /// optional curve. Without an assigned holder it uses the one on its own object.
    /// </summary>
    public class AlphaColorAnimation : MonoBehaviour
    {
        public IColorHolder colorHolder;

        public float fromAlpha = 0;
        public float toAlpha = 1;

        public float animationTime;

        public AnimationCurve effectCurve;
        public bool useCurve = false;

        protected BaseTimer timer;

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
                timer = new BaseTimer(animationTime, false, null);
                if (colorHolder == null)
                    colorHolder = GetComponent<IColorHolder>();
            }
        }

        public void Animate()
        {
            Animate(null);
        }

        public void Animate(System.Action onComplete)
        {
            gameObject.SetActive(true);
            colorHolder.alpha = fromAlpha;
            timer.Start(animationTime, onComplete);
        }

        float timerProgress = 0;

        protected void Update()
        {
            if (timer.isActive)
            {
                timer.Update();
                timerProgress = useCurve ? effectCurve.Evaluate(timer.progress) : timer.progress;
                colorHolder.alpha = Mathf.Lerp(fromAlpha, toAlpha, timerProgress);
            }
        }
    }
}
