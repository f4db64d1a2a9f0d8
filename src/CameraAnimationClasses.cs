/*
 * Defines timed camera animations. A base class holds the timer, the target camera, the direction
 * flag and a one-shot completion callback, and two subclasses interpolate either the camera
 * position or its orthographic size along an AnimationCurve. A caller starts one with Play, which
 * binds the camera and can read the start value from it. Play then either starts the timer or, for
 * a zero duration, finishes at once. After that the caller calls Update every frame until it
 * returns true.
 */
using System;
using UnityEngine;
public class BaseCameraAnimation
{
    public float time;
    public AnimationCurve animationCurve;
    public bool getStartDataFromCamera;

    protected BaseTimer timer;
    protected Transform cameraTransf;
    protected Camera camera;
    protected bool reversed;
    protected Action onAnimationComplete;

    public BaseCameraAnimation()
    {
        // time is still 0 here, so this timer has no duration; the subclass constructors replace
        // it with one built from their own time.
        timer = new BaseTimer(this.time);
    }

    public BaseCameraAnimation(Camera _camera)
    {
        camera = _camera;
        cameraTransf = _camera.transform;
        timer = new BaseTimer(this.time);
    }

    public void RegisterAnimationEndListener(Action listener)
    {
        onAnimationComplete += listener;
    }

    public void Play()
    {
        // Restarts the timer without binding a camera, so a camera must already have been set for
        // the subclass Update to work.
        timer.Start(this.time);
    }

    public void Play(Camera _camera, bool reverse = false, Action animationEndListener = null)
    {
        if(animationEndListener != null)
        {
            // Listeners accumulate across Play calls until OnAnimationEnd invokes and clears them.
            onAnimationComplete += animationEndListener;
        }

        camera = _camera;
        cameraTransf = _camera.transform;
        if(getStartDataFromCamera)
        {
            // Overwrites the stored start with the camera's current value on every Play, so the
            // animation runs from wherever the camera is; when reversed, it ends there.
            SetStartDataByCamera();
        }
        reversed = reverse;

        // A zero duration jumps straight to the end (the start when reversed) and fires completion
        // without going through the timer.
        if(this.time == 0)
        {
            ExecuteInOneFrame();
        }
        else
        {
            timer.Start(this.time);
        }
    }

    protected virtual void SetStartDataByCamera()
    {

    }

    public virtual void ExecuteInOneFrame()
    {
    }

    /// <summary>
    /// The base version only ticks the timer and reports the end; the subclasses override it to
    /// also write the interpolated value.
    /// </summary>
    public virtual bool Update()
    {
        timer.Update();

        if(!timer.isActive)
        {
            OnAnimationEnd();
            return true;
        }
        return false;
    }
    
    protected virtual void OnAnimationEnd()
    {
        if (onAnimationComplete != null)
        {
            onAnimationComplete();
            // Clearing right after the call makes each registered listener fire at most once.
            onAnimationComplete = null;
        }
    }

    public void SetCamera(Camera camera)
    {
        this.camera = camera;
        cameraTransf = camera.transform;
    }

    /// <summary>
    /// Does nothing here. The subclasses apply their stored values instantly, without the timer or
    /// listeners, and they need a camera bound first through SetCamera or Play.
    /// </summary>
    public virtual void SetToStart()
    {

    }

    public virtual void SetToEnd()
    {
        
    }
}

[System.Serializable]
public class MoveCameraAnimation : BaseCameraAnimation
{
    public Vector3 startPos;
    public Vector3 endPos;
    public bool local;

    public MoveCameraAnimation(Vector3 _startPos, Vector3 _endPos, float _time, AnimationCurve _curve, bool _local, bool startDataFromCamera)
    {
        this.startPos = _startPos;
        this.endPos = _endPos;
        this.time = _time;
        this.animationCurve = _curve;
        this.local = _local;
        this.getStartDataFromCamera = startDataFromCamera;
        this.timer = new BaseTimer(_time);
    }

    public override void ExecuteInOneFrame()
    {
        SetCameraPosition(reversed ? startPos : endPos);
        OnAnimationEnd();
    }

    protected override void SetStartDataByCamera()
    {
        // Reads the local or world position so it matches the way SetCameraPosition will write it.
        startPos = local ? cameraTransf.localPosition : cameraTransf.position;
    }

    private void SetCameraPosition(Vector3 pos)
    {
        if (local)
        {
            cameraTransf.localPosition = pos;
        }
        else
        {
            cameraTransf.position = pos;
        }
    }

    /// <summary>
    /// Returns true both when the timer ends during this call and when it is not running, so a
    /// finished animation leaves CameraAnimation's active list.
    /// </summary>
    public override bool Update()
    {
        if(timer.isActive)
        {
            timer.Update();
             
            // In reverse, progress runs from end to start on the same curve. The end listener
            // fires once the final position is applied.
            SetCameraPosition(Vector3.Lerp(startPos, endPos, animationCurve.Evaluate(reversed ? (1 - timer.progress) : timer.progress)));
            if (!timer.isActive)
                OnAnimationEnd();

            return !timer.isActive;
        }
        return true;
    }

    public override void SetToStart()
    {
        SetCameraPosition(startPos);
    }

    public override void SetToEnd()
    {
        SetCameraPosition(endPos);
    }
}

[System.Serializable]
public class OrthoSizeCameraAnimation : BaseCameraAnimation
{
    public float startOrthoSize;
    public float endOrthoSize;

    public OrthoSizeCameraAnimation(float _startOrthoSize, float _endOrthoSize, float _time, AnimationCurve _curve, bool startDataFromCamera)
    {
        this.startOrthoSize = _startOrthoSize;
        this.endOrthoSize = _endOrthoSize;
        this.time = _time;
        this.animationCurve = _curve;
        this.getStartDataFromCamera = startDataFromCamera;
        this.timer = new BaseTimer(_time);
    }

    public override void ExecuteInOneFrame()
    {
        camera.orthographicSize = reversed ? startOrthoSize : endOrthoSize;
        OnAnimationEnd();
    }

    protected override void SetStartDataByCamera()
    {
        // Only the start size is captured; the end size stays as it was built.
        startOrthoSize = camera.orthographicSize;
    }

    public override bool Update()
    {
        if (timer.isActive)
        {
            timer.Update();
            // Completion fires once the final size is applied.
            camera.orthographicSize = Mathf.Lerp(startOrthoSize, endOrthoSize, animationCurve.Evaluate(reversed ? (1 - timer.progress) : timer.progress));
            if (!timer.isActive)
                OnAnimationEnd();

            return !timer.isActive;
        }
        return true;
    }

    public override void SetToStart()
    {
        camera.orthographicSize = startOrthoSize;
    }

    public override void SetToEnd()
    {
        camera.orthographicSize = endOrthoSize;
    }
}
