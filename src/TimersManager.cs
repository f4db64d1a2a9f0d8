using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs one-shot timers on game time. Finished timers are reused for later ones. Created on first
/// use and kept across chapter loads.
/// </summary>
public class TimersManager : SafeInstanceMono_CreateIfNull<TimersManager>
{
    private ObjectsPool<BaseTimer> timers = new ObjectsPool<BaseTimer>(0, () => new BaseTimer());

    private bool paused;

    /// <summary>
    /// The callback runs once, seconds after this call, unless the timers are stopped first.
    /// </summary>
    public static void AddTimer(float seconds, Action callback)
    {
        instance.timers.GetObjectFromPool().Start(seconds, callback);
    }

    public void StopAllTimers()
    {
        timers.ExecuteOnAll(timer => timer.Pause());
    }

    /// <summary>
    /// While paused, no timer moves on.
    /// </summary>
    public static void TogglePauseState(bool pause)
    {
        instance.paused = pause;
    }

    void Update()
    {
        if (paused)
            return;

        timers.ExecuteOnAll(timer => timer.Update());
    }
}
