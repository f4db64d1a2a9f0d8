/*
 * Checks the game's timing helpers: TimersManager delays, pausing through TimersManager,
 * UpdatableHolder and PauseResumeGame, the Tweener animation types, the self-updating
 * MonoWrapperForIUpdatable, and the object pools. Each test starts with EngineHost.Reset and then
 * drives time itself, through Play.Seconds, EngineHost.Frame or direct Update calls, so every
 * result follows only from the durations passed in. The Engine collection stops xUnit from running
 * these tests in parallel with other tests that share the engine's static state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class TimersTests
{
    [Fact]
    public void TimersManager_FiresOnceAfterItsDelay_AndHoldsWhilePaused()
    {
        EngineHost.Reset();
        int fired = 0;
        // Traced in game time: 0.5 s runs before the pause and the 2 paused seconds count for
        // nothing. After 0.4 s more only 0.9 s has passed and the timer has not fired; 0.2 s later
        // 1.1 s has passed and it fires.
        TimersManager.AddTimer(1f, () => fired++);
        Play.Seconds(0.5f);
        TimersManager.TogglePauseState(true);
        Play.Seconds(2f);
        Assert.Equal(0, fired);
        TimersManager.TogglePauseState(false);
        Play.Seconds(0.4f);
        Assert.Equal(0, fired);
        Play.Seconds(0.2f);
        Assert.Equal(1, fired);
        // Two more seconds leave the count at 1, so a timer fires once and is not repeated.
        Play.Seconds(2f);
        Assert.Equal(1, fired);
    }

    [Fact]
    public void PauseMenu_HoldsTimersAndHeldTweens_UntilResume()
    {
        EngineHost.Reset();
        // Both singletons are created on fresh objects after the reset, and the pause controller
        // is then reached only through its static instance.
        new GameObject("chapters").AddComponent<ChaptersManager>().Init();
        new GameObject("pause").AddComponent<PauseResumeGame>();
        int fired = 0;
        float value = 0f;
        TimersManager.AddTimer(0.5f, () => fired++);
        // The tweener is held by UpdatableHolder, not by TimersManager, so the single pause call
        // has to stop both systems.
        UpdatableHolder.instance.AddToUpdate(new Tweener(1f, v => value = v));
        PauseResumeGame.instance.OnPauseGame();
        Play.Seconds(2f);
        Assert.Equal(0, fired);
        Assert.Equal(0f, value);
        PauseResumeGame.instance.OnResumeGame();
        Play.Seconds(0.6f);
        Assert.Equal(1, fired);
        // Neither moved while paused. After resuming, 0.6 s fires the 0.5 s timer and carries the
        // 1 s tween to about 0.6, so the two paused seconds never reached it.
        Assert.InRange(value, 0.55f, 0.65f);
    }

    [Fact]
    public void TimersManager_TimerAddedFromACallback_WaitsItsOwnDelay_AndStopAllDropsPending()
    {
        EngineHost.Reset();
        var log = new List<string>();
        TimersManager.AddTimer(0.5f, () =>
        {
            log.Add("first");
            // This timer is added while the first one fires at 0.5 s, and it counts its 1 s from
            // that moment, firing near 1.5 s. At 1.2 s only the first has run; by 1.6 s both have.
            TimersManager.AddTimer(1f, () => log.Add("second"));
        });
        Play.Seconds(1.2f);
        Assert.Equal(new[] { "first" }, log);
        Play.Seconds(0.4f);
        Assert.Equal(new[] { "first", "second" }, log);

        TimersManager.AddTimer(0.3f, () => log.Add("dropped"));
        // StopAllTimers drops the pending 0.3 s timer, yet a timer added right after it still
        // runs, so the manager keeps working after a stop.
        TimersManager.instance.StopAllTimers();
        TimersManager.AddTimer(0.3f, () => log.Add("after stop"));
        Play.Seconds(1f);
        Assert.Equal(new[] { "first", "second", "after stop" }, log);
    }

    [Fact]
    public void BaseTimer_FreezesWithTimeScale_RealTimeTimerDoesNot()
    {
        EngineHost.Reset();
        int game = 0, real = 0;
        var gameTimer = new BaseTimer(1f, true, () => game++);
        var realTimer = new RealTimeTimer(1f, true, () => real++);
        // With the time scale at zero only the real-time timer can advance, and the 40 frames of
        // Play.DT must add up to its one second for it to fire.
        Time.timeScale = 0f;
        for (int i = 0; i < 40; i++)
        {
            EngineHost.Frame(Play.DT);
            gameTimer.Update();
            realTimer.Update();
        }
        Assert.Equal(0, game);
        Assert.Equal(1, real);
        // Once it has fired, the real-time timer goes inactive instead of restarting.
        Assert.False(realTimer.isActive);
    }

    [Fact]
    public void UpdatableHolder_DropsAFinishedTweener_AsScene3FadesItsBubble()
    {
        EngineHost.Reset();
        float alpha = 1f;
        var tweener = new Tweener(0.5f);
        tweener.TweenValue(progress => alpha = 1f - progress);
        UpdatableHolder.instance.AddToUpdate(tweener);
        // The same tweener is added twice, yet a 0.25 s frame moves its 0.5 s run only halfway,
        // giving alpha 1 - 0.5, so it is updated once per frame. The next 0.3 s frame passes the
        // end, and alpha stays at 0.
        UpdatableHolder.instance.AddToUpdate(tweener);
        EngineHost.Frame(0.25f);
        Assert.Equal(0.5f, alpha, 3);
        EngineHost.Frame(0.3f);
        Assert.Equal(0f, alpha, 3);

        // Dropped: a restart is not updated until it is added again.
        tweener.TweenValue(progress => alpha = 1f - progress);
        EngineHost.Frame(0.25f);
        Assert.Equal(0f, alpha, 3);
        UpdatableHolder.instance.AddToUpdate(tweener);
        // After the tween is added back, a paused holder leaves it where it is; once resumed, a
        // 0.25 s frame takes alpha to 0.5.
        UpdatableHolder.TogglePauseState(true);
        EngineHost.Frame(0.25f);
        Assert.Equal(0f, alpha, 3);
        UpdatableHolder.TogglePauseState(false);
        EngineHost.Frame(0.25f);
        Assert.Equal(0.5f, alpha, 3);
        // ClearUpdatableObjects drops the tween midway, so later frames leave alpha at 0.5.
        UpdatableHolder.instance.ClearUpdatableObjects();
        EngineHost.Frame(0.1f);
        Assert.Equal(0.5f, alpha, 3);
    }

    [Fact]
    public void Tweener_OnceFiresCompleteOnce_LoopNever_PingPongTurnsBack()
    {
        EngineHost.Reset();
        int completed = 0;
        // The linear curve maps progress onto the range 10 to 20: half of the 1 s run gives 15,
        // and 1.1 s stops the value at 20.
        var once = new Tweener(new FadeParamsWithLerp(AnimationCurve.Linear(0, 0, 1, 1), new FloatRange(10, 20)), 1f);
        once.TweenValue(true);
        once.AddOnCompleteListener(() => completed++);
        once.Update(0.5f);
        Assert.Equal(15f, once.cachedValue, 3);
        once.Update(0.6f);
        Assert.Equal(20f, once.cachedValue, 3);
        Assert.False(once.isActive);
        // Running backward from 20, a quarter second gives 20 - 0.25 * 10 = 17.5. When that run
        // ends, the completion count is still 1.
        once.TweenValue(false);
        once.Update(0.25f);
        Assert.Equal(17.5f, once.cachedValue, 3);
        once.Update(1f);
        Assert.Equal(1, completed);

        var loop = new Tweener(1f, null, Tweener.EAnimationType.LOOP);
        loop.AddOnCompleteListener(() => completed++);
        // A looping tween wraps around: after one full second, 0.25 s more gives 0.25, and it
        // stays active with no completion.
        loop.Update(1f);
        loop.Update(0.25f);
        Assert.Equal(0.25f, loop.cachedValue, 3);
        Assert.True(loop.isActive);

        var pingPong = new Tweener(1f, null, Tweener.EAnimationType.PING_PONG) { callOnCompleteOnCycleEnd = true };
        pingPong.AddOnCompleteListener(() => completed++);
        // With callOnCompleteOnCycleEnd the ping-pong tween completes at each turn. It reaches 1
        // at one second, turns back to 0.75 after 0.25 s and reaches 0 after 0.75 s more, adding
        // two completions to the one from the first tween.
        pingPong.Update(1f);
        pingPong.Update(0.25f);
        Assert.Equal(0.75f, pingPong.cachedValue, 3);
        pingPong.Update(0.75f);
        Assert.Equal(0f, pingPong.cachedValue, 3);
        Assert.Equal(3, completed);

        // A paused tween ignores Update and must not be dropped by its holder.
        pingPong.Pause(true);
        pingPong.Update(0.5f);
        Assert.Equal(0f, pingPong.cachedValue, 3);
        Assert.False(pingPong.canBeRemovedFromUpdate);
    }

    [Fact]
    public void MonoWrapper_UpdatesThroughFrames_ThenDestroysOrDisablesItself()
    {
        EngineHost.Reset();
        var volumes = new List<float>();
        // With 0.2 s frames the 0.5 s tween reports 0.4, 0.8 and then a clamped 1. Once it is done
        // the wrapper destroys itself, which Unity's null comparison reveals.
        MonoWrapperForIUpdatable.Create(new Tweener(0.5f, volumes.Add), false, true);
        var wrapper = Object.FindObjectOfType<MonoWrapperForIUpdatable>();
        Play.Frames(3, 0.2f);
        Assert.Equal(new[] { 0.4f, 0.8f, 1f }, volumes.ConvertAll(v => (float)System.Math.Round(v, 3)));
        Assert.True(wrapper == null);

        // Created with true as its second argument, the wrapper outlives its 0.1 s tween and only
        // deactivates its game object.
        MonoWrapperForIUpdatable.Create(new Tweener(0.1f), true, true);
        wrapper = Object.FindObjectOfType<MonoWrapperForIUpdatable>();
        Play.Frames(4);
        Assert.False(wrapper == null);
        Assert.False(wrapper.gameObject.activeSelf);
    }

    [Fact]
    public void Pools_ReuseAFreeObject_AndMakeNewOnesOnlyWhenNoneIsFree()
    {
        EngineHost.Reset();
        int made = 0;
        // The pool precreates one timer through the factory, and made counts every factory call.
        var timers = new ObjectsPool<BaseTimer>(1, () => { made++; return new BaseTimer(); });
        BaseTimer first = timers.GetObjectFromPool();
        first.Start(1f);
        // The first timer is running, so the pool builds a second one. Once the first is paused it
        // is handed out again, and the factory has run twice in all.
        BaseTimer second = timers.GetObjectFromPool();
        Assert.NotSame(first, second);
        first.Pause();
        Assert.Same(first, timers.GetObjectFromPool());
        Assert.Equal(2, made);

        var prefab = new GameObject("spark");
        prefab.SetActive(false);
        // The prefab is inactive, and the pool precreates one copy of it under the given parent.
        prefab.AddComponent<InGameEffect>();
        var parent = new GameObject("effects").transform;
        var effects = new MultipleObjectsPool<EffectInfo, InGameEffect>(
            new[] { new EffectInfo { effectPrefab = prefab, precreatedCount = 1 } }, parent);
        InGameEffect a = effects.GetObjectFromPoolByName("spark");
        Assert.Same(parent, a.transform.parent);
        // An effect counts as taken while its game object is active. b is new while a is shown,
        // and a comes back once it is hidden, leaving two objects in the pool.
        a.gameObject.SetActive(true);
        InGameEffect b = effects.GetObjectFromPoolByName("spark");
        Assert.NotSame(a, b);
        a.gameObject.SetActive(false);
        Assert.Same(a, effects.GetObjectFromPoolByName("spark"));
        Assert.Equal(2, effects.GetAllObjectsInPool().Count);
        // A name that no prefab has gives null.
        Assert.Null(effects.GetObjectFromPoolByName("smoke"));
    }
}
