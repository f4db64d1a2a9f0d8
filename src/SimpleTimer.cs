/*
 * Countdown timers that fire a callback on expiry. BaseTimer adds up the deltas passed to Update,
 * so it runs on scaled game time and stops when not ticked; RealTimeTimer compares
 * Time.realtimeSinceStartup to an end time, so it ignores time scale and keeps counting between
 * ticks. Both fire only when Update is called; expiry clears active, which canBeUsed reflects.
 */
using UnityEngine;
using System;

public class BaseTimer : IPoolObject
{
    private float timer;
    protected float time;
    protected Action callBack;
    protected bool active;

    public BaseTimer() {
    }

    public BaseTimer(float _time, bool start=false, Action _callBack = null) {
        timer = 0;
        this.time = _time;
        callBack = _callBack;
        active = start;
    }

    /// <summary>
    /// The timer is not clamped, so progress can pass 1: time 1 and ticks of 0.6 leave timer at 1.2
    /// and progress at 1.2.
    /// </summary>
    public virtual float progress { get { return timer / time; } }
    public virtual float timeLeft { get { return time-timer; } }
    public float getTime { get { return time; } }

    public void AddCallback(Action _callBack) {
        callBack += _callBack;
    }

    public bool isActive { get { return active; } }

    public bool canBeUsed
    {
        get
        {
            return !active;
        }
    }

    public void OnCreation()
    {
    }

    public virtual void Start() {
		// Restarts with the last duration, so a finished timer can be run again without passing
		// the time.
		Start(time);
	}

    public virtual void Start(float t) {
		active=true;
		timer =0;
        this.time = t;
	}

    public void Start(float t, Action _callBack) {
        callBack = _callBack;
        Start(t);
    }

    public void Pause() {
        active = false;
    }

    public void Resume() {
        active = true;
    }

    public virtual bool Update() {
	    return Update(Time.deltaTime);
	}

    public virtual bool Update(float timeDelta) {
        if (active) {
            timer += timeDelta;
            if (timer >= time) {
                active = false;
                if (callBack != null)
                    callBack.Invoke();//This might destory the GO but since we dont continue everything is fine!
                // active is false here, so this returns true; a callback that restarts the timer
                // sets active again and makes it return false.
                return !active;
            }
	    }
    return false;
    }
}

public class RealTimeTimer : BaseTimer
{
    protected float startTime;
    protected float endTime;

    public RealTimeTimer() : base() {

    }

    public RealTimeTimer(float _time, bool start=false, Action _callBack = null) : base() {
        this.time = _time;
        callBack = _callBack;
        if(start)
            Start();
    }

    public override float progress
    {
        get
        {
            return (Time.realtimeSinceStartup - startTime) / time;
        }
    }

    public override float timeLeft
    {
        get
        {
            return endTime - Time.realtimeSinceStartup;
        }
    }

    public override void Start(float t) {
        active = true;
        this.time = t;
        startTime = Time.realtimeSinceStartup;
        // endTime is fixed here, so Pause followed by Resume does not extend it: time spent paused
        // still counts.
        endTime = startTime + t;
    }

    public override bool Update()
    {
        if (active && Time.realtimeSinceStartup >= endTime){
            active = false;
            if (callBack!=null)
callBack.Invoke();//This might destory the GO but since we dont continue everything is fine!
            return true;
        }
        return false;
    }
}
