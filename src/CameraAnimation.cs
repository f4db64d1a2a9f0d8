/*
 * Plays camera animations that are configured in the inspector, either moves or orthographic-size
 * changes, on a single camera reached through a lazily found singleton. Each AnimationData entry
 * is looked up by animation name, and optionally by Spine skeleton, and builds one
 * BaseCameraAnimation that it caches. That animation's positions or sizes are adjusted to the
 * camera's orthographic size at the moment it is built. Playing it adds it to activeAnimations,
 * and Update advances that list every frame, dropping an entry once its Update returns true.
 * Anchor offsets keep the bottom or top edge of the view fixed when the current orthographic size
 * differs from the default.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;
using System;

public class CameraAnimation : MonoBehaviour 
{
	/// <summary>
	/// Searched in list order; name-only lookups use the first entry whose animationName matches.
	/// </summary>
	public List<AnimationData> cameraAnimationsData;

    [SerializeField]
    private Camera cameraComponent;
	private Transform cameraTransf;
    /// <summary>
    /// Animations advanced every frame by Update; an entry stays until its own Update returns true.
    /// </summary>
    private List<BaseCameraAnimation> activeAnimations;
    private static CameraAnimation _instance;
    private bool inited;
    [SerializeField]
    private CameraScaler cameraScaler;

    /// <summary>
    /// Goes through instance, so reading it can trigger the scene lookup and Init.
    /// </summary>
    public static float calculatedOrthoSize => instance.cameraScaler.calculatedOrthoSize;


    /// <summary>
    /// Reference size that every anchor offset is measured against.
    /// </summary>
    private float defaultCameraOrthoSize;
    /// <summary>
    /// Loop counters kept as fields; i_cached is shared by GetAnimationData and PlayAllAnimations,
    /// so those two loops must not run inside each other.
    /// </summary>
    private int i_cached;
    private int i;

    public static CameraAnimation instance
    {
        get
        {
            // The first access before Awake finds the component in the scene and initializes it
            // early; the inited flag then turns the later Awake into a no-op.
            if (_instance == null)
            {
                _instance = FindObjectOfType<CameraAnimation>();
                _instance.Init();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (inited)
        {
            return;
        }
        inited = true;

        _instance = this;
        activeAnimations = new List<BaseCameraAnimation>(2);
        // Takes the scaler's constant when a CameraScaler is assigned, otherwise the camera's size
        // at the moment of initialization.
        defaultCameraOrthoSize = cameraScaler != null ? cameraScaler.CAMERA_ORTHO_SIZE : cameraComponent.orthographicSize;
        cameraTransf = cameraComponent.transform;
	}

	/// <summary>
	/// Returns the first entry with an exactly equal name, or null when none matches.
	/// </summary>
	private AnimationData GetAnimationData(string animationName)
	{
		for(i_cached = 0; i_cached < cameraAnimationsData.Count; i_cached++)
		{
			if(cameraAnimationsData[i_cached].animationName == animationName)
			{
				return cameraAnimationsData[i_cached];
			}
		}

		return null;
	}

    public void SetCorrectOrthoSize()
    {
        cameraScaler.SetCorrectOrthoSize();
    }

    public void ToggleCameraOthoSizeBetweenDefaultAndCalculated(bool useDefaultOrthSize)
    {
        // Needs cameraScaler assigned, since both branches read from it.
        cameraComponent.orthographicSize = useDefaultOrthSize ? cameraScaler.CAMERA_ORTHO_SIZE : cameraScaler.calculatedOrthoSize;
    }

    public void SetCameraLocalPosition(Vector3 pos)
    {
        cameraTransf.localPosition = pos;
    }

    public enum EAncorType
    {
        NONE,
        BOTTOM,
        TOP
    }

    /// <summary>
    /// orthographicSize is half the view height, so the bottom edge sits at y minus size. With
    /// default 5 and current 6, BOTTOM raises y by 1 (y+1-6 = y-5), keeping the bottom edge where
    /// it was, and TOP lowers y by 1. NONE returns the position unchanged.
    /// </summary>
    public Vector3 GetAnchoredCameraPosition(Vector3 position, EAncorType anchorType = EAncorType.BOTTOM)
    {
        if (anchorType == EAncorType.BOTTOM)
        {
            position.y += cameraComponent.orthographicSize - defaultCameraOrthoSize;
        }
        else if (anchorType == EAncorType.TOP)
        {
            position.y -= cameraComponent.orthographicSize - defaultCameraOrthoSize;
        }
        return position;
    }

    /// <summary>
    /// Applies the same offset as GetAnchoredCameraPosition, then writes the local or world
    /// position depending on local.
    /// </summary>
    public void SetCameraAnchoredPosition (Vector3 position, bool local = true, EAncorType anchorType = EAncorType.BOTTOM)
    {
        if (anchorType == EAncorType.BOTTOM)
        {
            position.y += cameraComponent.orthographicSize - defaultCameraOrthoSize;
        }
        else if(anchorType == EAncorType.TOP)
        {
            position.y -= cameraComponent.orthographicSize - defaultCameraOrthoSize;
        }

        if (local)
        {
            cameraTransf.localPosition = position;
        }
        else
        {
            cameraTransf.position = position;
        }
    }

    public void SetCamereToAnimationStartOrEnd(string animationName, bool setToStart = true)
    {
        AnimationData animData = GetAnimationData(animationName);
        BaseCameraAnimation anim = animData.GetCameraAnimation(animData.useCalculatedOrthSize ? cameraScaler.calculatedOrthoSize : cameraComponent.orthographicSize, defaultCameraOrthoSize);
        // Binding the camera is needed because SetToStart and SetToEnd write through it, and an
        // animation that has never been played has no camera yet.
        anim.SetCamera(cameraComponent);
        if (setToStart)
        {
            anim.SetToStart();
        }
        else
        {
            anim.SetToEnd();
        }
    }

	/// <summary>
	/// Plays every entry forward with no end listener.
	/// </summary>
	public void PlayAllAnimations()
	{
		for(i_cached = 0; i_cached < cameraAnimationsData.Count; i_cached++)
		{
			PlayAnimation(cameraAnimationsData[i_cached]);
		}
	}

    public void PlayAllCameraAnimationBySpineAnimationName(SkeletonAnimation skeleton, string animationName, bool reverse = false, Action animationEndListener = null)
    {
        foreach (AnimationData data in cameraAnimationsData)
        {
            if (data.dataField == skeleton && data.animationName == animationName)
            {
                // Only the first matching entry receives the listener, so it fires once even when
                // several animations match.
                PlayAnimation(data, animationEndListener, reverse);
                animationEndListener = null;
            }
        }
    }

    public void PlayCameraAnimationBySpineAnimationName(SkeletonAnimation skeleton, string animationName, bool reverse = false, Action animationEndListener = null)
    {
        foreach(AnimationData data in cameraAnimationsData)
        {
            if (data.dataField == skeleton && data.animationName == animationName)
            {
                // Every match receives the same listener, so it runs once for each matching
                // animation that finishes.
                PlayAnimation(data, animationEndListener, reverse);
            }
        }
    }

    public void PlayCameraAnimationByAnimationName(string animationName, bool reverse = false, Action animationEndListener = null)
    {
        foreach (AnimationData data in cameraAnimationsData)
        {
            if (data.animationName == animationName)
            {
                PlayAnimation(data, animationEndListener, reverse);
                // Stops at the first match, so any later entries with the same name are ignored.
                return;
            }
        }
    }

    private void PlayAnimation(AnimationData animData, bool reverse = false)
    {
        PlayAnimation(animData, null, reverse);
    }

    private void PlayAnimation(AnimationData animData, Action animationEndListener, bool reverse = false)
    {
        // The orthographic size passed here matters only the first time; after that, the entry
        // returns its cached animation unchanged.
        BaseCameraAnimation anim = animData.GetCameraAnimation(animData.useCalculatedOrthSize ? cameraScaler.calculatedOrthoSize : cameraComponent.orthographicSize, defaultCameraOrthoSize);
        anim.Play(cameraComponent, reverse, animationEndListener);
        // A cached animation replayed before it ends restarts in its entry rather than taking a
        // second one.
        if (!activeAnimations.Contains(anim))
            activeAnimations.Add(anim);
    }

    /// <summary>
    /// Returns the configured duration, or 0 when no entry has that name. A zero return is the same
    /// as a zero-duration animation.
    /// </summary>
    public float PlayAnimation(string animationName, bool reverse = false, Action animationEndListener = null)
    {
        AnimationData animData = GetAnimationData(animationName);
        if (animData != null)
        {
            PlayAnimation(animData, animationEndListener, reverse);
            return animData.time;
        }
        return 0;
    }

    private void Update()
    {
        for (i = 0; i < activeAnimations.Count; i++)
        {
            if (activeAnimations[i].Update())
            {
                activeAnimations.RemoveAt(i);
                // Steps back after the removal so that the item shifted into slot i is not
                // skipped.
                i--;
            }
        }
    }

    [System.Serializable]
    public class AnimationData
    {
        [SceneSkeleton]
        public SkeletonAnimation dataField;
        /// <summary>
        /// The Spine inspector attribute lets animationName be picked from the animations of the
        /// skeleton held in dataField.
        /// </summary>
        [SpineAnimation("", "", "animationStartsWith", null, dataField = "dataField")]
        public string animationName;

        public ECameraAnimationType animationType;

        /// <summary>
        /// When set, the start value is read from the camera at each Play, replacing moveFrom or
        /// startSize.
        /// </summary>
        public bool getStartDataFromCamera;

        public Vector3 moveFrom;
        public Vector3 moveTo;
        public bool localMovement;

        public float startSize;
        public float endSize;
        public float time;
        /// <summary>
        /// Only for size animations: scales both sizes by current size divided by default size.
        /// </summary>
        public bool changeOrthSizeRespectively;

        public AnimationCurve animationCurve = AnimationCurve.Linear(0, 0, 1, 1);

        /// <summary>
        /// Used only by MOVEMENT animations; size animations ignore it.
        /// </summary>
        public EAncorType anchoredTo;
        public bool useCalculatedOrthSize;

        private BaseCameraAnimation cachedAnimation;
        /// <summary>
        /// Builds the animation once and returns the same instance on every later call, even if the
        /// camera's size has since changed.
        /// </summary>
        public BaseCameraAnimation GetCameraAnimation(float currentOrthoSize, float defaultOrthSize)
        {
            if(cachedAnimation == null)
            {
                // Any type other than MOVEMENT produces an orthographic-size animation.
                if(animationType == ECameraAnimationType.MOVEMENT)
                {
                    Vector3 _movetTo = moveTo;
                    Vector3 _movetFrom = moveFrom;
                    if (anchoredTo == EAncorType.BOTTOM)
                    {
                        // Shifts both ends by the same offset as GetAnchoredCameraPosition, so the
                        // whole path keeps the anchored edge in place.
                        _movetTo.y += currentOrthoSize - defaultOrthSize;
                        _movetFrom.y += currentOrthoSize - defaultOrthSize;
                    }
                    else if(anchoredTo == EAncorType.TOP)
                    {
                        _movetTo.y -= currentOrthoSize - defaultOrthSize;
                        _movetFrom.y -= currentOrthoSize - defaultOrthSize;
                    }

                    cachedAnimation = new MoveCameraAnimation(_movetFrom, _movetTo, time, animationCurve, localMovement, getStartDataFromCamera);
                }
                else
                {
                    float _startSize = startSize;
                    float _endSize = endSize;
                    if(changeOrthSizeRespectively)
                    {
                        // With current 6 and default 5 the factor is 1.2, so sizes 4 and 8 become
                        // 4.8 and 9.6.
                        float coof = currentOrthoSize / defaultOrthSize;
                        _startSize *= coof;
                        _endSize *= coof;
                    }

                    cachedAnimation = new OrthoSizeCameraAnimation(_startSize, _endSize, time, animationCurve, getStartDataFromCamera);
                }
            }
            return cachedAnimation;
        }
    }
}
