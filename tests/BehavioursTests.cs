/*
 * Exercises the game's behaviours through the engine host: each test resets EngineHost, builds
 * GameObjects, fills their components directly or through Play.Set, and wakes them with
 * SetActive(true). It then advances simulated time with Play.Seconds or Play.Frames before
 * asserting on animation tracks, transforms, sounds and flags. The waits are measured against the
 * animation lengths given to Play.Data, mostly 1 s, with a small margin past each end. Every class
 * sits in the xUnit collection "Engine", whose tests never run in parallel, because they all drive
 * the one static engine host and the game's statics.
 */
using System.Linq;
using System.Reflection;
using Spine;
using Spine.Unity;
using UnityEngine;
using Xunit;

/// <summary>The inspector's part for the behaviour tests: private serialized fields, objects set up asleep.</summary>
static class Inspector
{
    /// <summary>
    /// Returns the object already inactive, so components added and fields set on it are in place
    /// before they wake when the test calls SetActive(true).
    /// </summary>
    public static GameObject Asleep(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Name of the animation on the track, or null when nothing plays there; track 0 unless another
    /// is asked for.
    /// </summary>
    public static string Current(SkeletonAnimation anim, int track = 0) => anim.state.GetCurrent(track)?.animation.name;

    /// <summary>
    /// Clears the game's static state before tests that check sounds.
    /// </summary>
    public static void FreshSounds() =>
        Play.ResetGameStatics();

    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive sources; the bool test on s drops destroyed ones,
    /// and only sources that are playing give their clip's name.
    /// </summary>
    public static string[] SoundsPlaying() =>
        Resources.FindObjectsOfTypeAll<AudioSource>().Where(s => s && s.isPlaying).Select(s => s.clip.name).ToArray();
}

[Collection("Engine")]
public class SpineAnimationUtilsTests
{
    [Fact]
    public void OneShotCallbackQueuedAnimationAndNamedEventRunThroughTheFrames()
    {
        EngineHost.Reset();
        var anim = Play.Skeleton(new GameObject("hero"), Play.Data(1f, "jump land@0.5", "idle"));
        bool jumped = false, idleStarted = false;
        int landings = 0;

        // The complete callback belongs to jump only. Idle is queued behind it with no delay, and
        // both its start callback and the land listener are in place before any time passes.
        anim.state.PlayAnimationWithOnCompleteCallback("jump", () => jumped = true);
        anim.state.AddAnimation(0, "idle", true, 0f);
        anim.state.SetCallbackAtAnimationStart("idle", () => idleStarted = true);
        anim.state.RegisterAnimationEvent("land", () => landings++);

        // 0.6 s passes the land event at 0.5 s but not jump's 1 s end; 0.45 s more reaches 1.05 s,
        // past that end, so the complete callback has run by the check.
        Play.Seconds(0.6f);
        Assert.Equal(1, landings);
        Assert.False(jumped);
        Play.Seconds(0.45f);
        Assert.True(jumped);
        // Idle's start callback is checked only after one more frame, and idle must then be the
        // track's current animation.
        Play.Frames(1);
        Assert.True(idleStarted);
        Assert.True(anim.state.IsAnimationPlayingOnTrack("idle"));
    }

    [Fact]
    public void RepeatsCallBackOnlyWhenTheQueueIsEmptyAndEventsStopAfterTheirCount()
    {
        EngineHost.Reset();
        var anim = Play.Skeleton(new GameObject("hero"), Play.Data(1f, "clap hit@0.5"));
        int queueEmpty = 0, hits = 0;

        anim.state.PlayAnimationGivenNumberOfTimes("clap", 3);
        anim.state.SetCallbackWhenWhereIsNoAnimationsInQueue(0, () => queueEmpty++);
        anim.state.RegisterAnimationEvent("hit", () => hits++, 2);

        // Three plays of a 1 s clap end at 3 s, so at 2.5 s the empty-queue callback has not run
        // and at 3.5 s it has run once. The hit event falls at 0.5, 1.5 and 2.5 s, but its
        // listener was registered with a count of 2, so it counts only two.
        Play.Seconds(2.5f);
        Assert.Equal(0, queueEmpty);
        Play.Seconds(1f);
        Assert.Equal(1, queueEmpty);
        Assert.Equal(2, hits);
    }

    [Fact]
    public void CompleteCallbackWaitsForItsOwnAnimationAndFiresOnce()
    {
        EngineHost.Reset();
        var anim = Play.Skeleton(new GameObject("hero"), Play.Data(1f, "a", "b"));
        int bDone = 0;
        // Registered before anything plays, this callback must wait for b itself: a finishing at 1
        // s leaves it untouched.
        JalbenorAnimationUtils.SetCallbackAfterAnimationComplete(anim.state, "b", () => bDone++);
        anim.state.SetAnimation(0, "a", false);
        Play.Seconds(1.05f);
        Assert.Equal(0, bDone);
        // b loops, so 2.1 s covers two of its 1 s cycles, yet the callback runs only once.
        anim.state.SetAnimation(0, "b", true);
        Play.Seconds(2.1f);
        Assert.Equal(1, bDone);
    }

    [Fact]
    public void AnimationSetToEndStandsAtItsLastFrameOnTheAskedTrack()
    {
        EngineHost.Reset();
        // launch lasts 2 s and wave is added with 0.5 s, so track 0 can hold an animation whose
        // length differs from launch's.
        var data = Play.Data(2f, "launch");
        data.animations.Add(new Spine.Animation("wave", new ExposedList<Timeline>(), 0.5f));
        var anim = Play.Skeleton(new GameObject("rocket"), data);
        // Checks that launch stands at its end on track 1, with its Time equal to its EndTime.
        void AtEnd()
        {
            TrackEntry entry = anim.state.GetCurrent(1);
            Assert.Equal("launch", entry.animation.name);
            Assert.Equal(entry.EndTime, entry.Time);
        }

        // Track 0 empty, then busy with an animation of another length.
        for (int i = 0; i < 2; i++)
        {
            // Both the extension method on SkeletonAnimation and the static JalbenorAnimationUtils
            // form must leave launch at its end.
            anim.SetAnimationToEnd("launch", 1);
            AtEnd();
            JalbenorAnimationUtils.SetAnimationToEnd(anim, "launch", 1);
            AtEnd();
            anim.state.SetAnimation(0, "wave", true);
        }
    }
}

[Collection("Engine")]
public class TapTargetTests
{
    /// <summary>
    /// Sets up the main camera that taps are projected through and the interactive controller,
    /// whose private interactiveBoneFollower is filled by Play.Set. Some tests use the returned
    /// controller to switch interaction off.
    /// </summary>
    static JalbenorInteractiveController Controller()
    {
        Play.MainCamera();
        var controller = new GameObject("JalbenorInteractive").AddComponent<JalbenorInteractiveController>();
        Play.Set(controller, "interactiveBoneFollower", new GameObject("follower").AddComponent<BoneFollower>());
        return controller;
    }

    /// <summary>
    /// Builds the tappable object asleep, tagged Interactive and holding a BoxCollider2D at the
    /// given spot; the caller adds its components and then wakes it.
    /// </summary>
    static GameObject TapTarget(string name, Vector3 at)
    {
        var go = Inspector.Asleep(name);
        go.tag = "Interactive";
        go.transform.position = at;
        go.AddComponent<BoxCollider2D>();
        return go;
    }

    [Fact]
    public void TapPlaysTheInteractionThenTheAnimationAfterIt()
    {
        EngineHost.Reset();
        Controller();
        var bush = TapTarget("bush", Vector3.zero);
        var anim = Play.Skeleton(bush, Play.Data(1f, "shake", "idle"));
        var interactive = bush.AddComponent<InteractiveObject>();
        interactive.animationOnInteraction = "shake";
        interactive.animationAfterInteraction = "idle";
        interactive.nextAnimLooped = true;
        bush.SetActive(true);

        // (0.2, 0.2) is off the bush's centre but still inside its collider, so the tap reaches
        // it.
        Play.Tap(new Vector3(0.2f, 0.2f, 0));
        Assert.Equal("shake", Inspector.Current(anim));
        // 3 s leaves ample room past shake's 1 s end for the after-interaction idle to take over.
        Play.Seconds(3f);
        Assert.Equal("idle", Inspector.Current(anim));
    }

    [Fact]
    public void InteractionWaitsWhileBusyAndIsNotRestartedMidway()
    {
        EngineHost.Reset();
        var controller = Controller();
        var fish = TapTarget("fish", Vector3.zero);
        var anim = Play.Skeleton(fish, Play.Data(1f, "bite", "swim"));
        var interactive = fish.AddComponent<InteractiveObjectsWithAdditionalSkeletons>();
        interactive.animationOnInteraction = "bite";
        // While swim plays, a tap must do nothing; swim runs on track 1, while bite would go to
        // track 0.
        interactive.blockIfThisAnimationPlaying = "swim";
        var bubbles = Play.Skeleton(new GameObject("bubbles"));
        Play.Set(interactive, "additionalSkeletons", new[] { new InteractiveObjectsWithAdditionalSkeletons.SkeletonAndTrackID { skeleton = bubbles, trackID = 2 } });
        fish.SetActive(true);

        anim.state.SetAnimation(1, "swim", false);
        // swim is still playing, so the tap leaves track 0 empty.
        Play.Tap(Vector3.zero);
        Assert.Null(anim.state.GetCurrent(0));
        // 1.1 s lets the 1 s swim end. The next tap plays bite on the fish's track 0 and on track
        // 2 of the bubbles skeleton, as its SkeletonAndTrackID entry asks.
        Play.Seconds(1.1f);
        Play.Tap(Vector3.zero);
        Assert.Equal("bite", Inspector.Current(anim));
        Assert.Equal("bite", Inspector.Current(bubbles, 2));
        // Halfway through bite, a further tap must not restart it: the track keeps the very same
        // TrackEntry object.
        Play.Seconds(0.5f);
        TrackEntry entry = anim.state.GetCurrent(0);
        Play.Tap(Vector3.zero);
        Assert.Same(entry, anim.state.GetCurrent(0));

        // Interaction is switched off on the controller, and 1 s more (1.5 s from its start) ends
        // bite. A tap then leaves track 0 empty.
        controller.interactiveEnabled = false;
        Play.Seconds(1f);
        Play.Tap(Vector3.zero);
        Assert.Null(anim.state.GetCurrent(0));
    }

    [Fact]
    public void JoyPlaysOnAllPartsOnceAndTheDeferredActionWaitsForIt()
    {
        EngineHost.Reset();
        Inspector.FreshSounds();
        var controller = Controller();
        SkeletonAnimation body = Play.Skeleton(new GameObject("body")), head = Play.Skeleton(new GameObject("head"));
        bool acted = false;
        // With nothing playing yet, the deferred action runs at once.
        controller.ExecuteActionAfterInteractiveAnimation(() => acted = true);
        Assert.True(acted);

        acted = false;
        // body is passed for two of the three skeleton parameters; the assertions read the joy
        // animation on head's track 1 and on body's track 1.
        controller.SetCurrentJalbenorSkeleton(body, body, head);
        controller.PlayInteractive();
        Assert.Equal("radost", Inspector.Current(head, 1));
        Play.Seconds(0.5f);
        TrackEntry entry = body.state.GetCurrent(1);
        // A second PlayInteractive 0.5 s in keeps the same entry, so joy is not restarted.
        controller.PlayInteractive();
        Assert.Same(entry, body.state.GetCurrent(1));

        // Now that joy is playing, the action is held and interaction is switched off until the
        // animation ends. 0.6 s more, 1.1 s from its start, releases the action.
        controller.ExecuteActionAfterInteractiveAnimation(() => acted = true);
        Assert.False(acted);
        Assert.False(controller.interactiveEnabled);
        Play.Seconds(0.6f);
        Assert.True(acted);
    }

    [Fact]
    public void SequencePlaysInOrderWithItsSoundsWrapsAndWaitsForTheCurrentOne()
    {
        EngineHost.Reset();
        Inspector.FreshSounds();
        var go = Inspector.Asleep("lamp");
        // on carries a sound event at 0.5 s whose name contains starClick1; blink and off are
        // plain 1 s animations.
        var anim = Play.Skeleton(go, Play.Data(1f, "on starClick1_sound@0.5", "blink", "off"));
        var sequence = go.AddComponent<AnimationSequencyInteractveWithSounds>();
        sequence.targetSkeleton = anim;
        sequence.animationsList = new[] { "on", "blink", "off" };
        sequence.sounds = new[] { "Lamp/on", "Lamp/blink", "Lamp/off" };
        // startFirst plays the first animation on wake, and waitUntilCurrentInteractiveEnd makes
        // interactions during a running animation do nothing.
        sequence.startFirst = sequence.waitUntilCurrentInteractiveEnd = true;
        go.SetActive(true);

        Assert.Equal("on", Inspector.Current(anim));
        Play.Seconds(0.6f);
        // By 0.6 s the event inside on has played its sound.
        Assert.Contains(Inspector.SoundsPlaying(), n => n.Contains("starClick1"));
        // on is still running at 0.6 s, so this interaction is ignored.
        sequence.OnInteraction();
        Assert.Equal("on", Inspector.Current(anim));
        Play.Seconds(0.6f);
        // At 1.2 s on has ended, so the interaction moves to blink and plays its listed sound,
        // whose clip name carries the Sounds/ prefix.
        sequence.OnInteraction();
        Assert.Equal("blink", Inspector.Current(anim));
        Assert.Contains("Sounds/Lamp/blink", Inspector.SoundsPlaying());
        Play.Seconds(1.1f);
        // Each 1.1 s wait lets the current animation finish; after off, the next interaction wraps
        // back to on.
        sequence.OnInteraction();
        Play.Seconds(1.1f);
        sequence.OnInteraction();
        Assert.Equal("on", Inspector.Current(anim));

        // A single animation started at once plays again on the next tap.
        go = Inspector.Asleep("bell");
        anim = Play.Skeleton(go, Play.Data(1f, "ring"));
        var single = go.AddComponent<AnimationsSequencyInteractive>();
        single.targetSkeleton = anim;
        single.animationsList = new[] { "ring" };
        single.startFirst = true;
        go.SetActive(true);
        // ring was already played on wake; once it has ended, the next interaction starts it
        // again.
        Play.Seconds(1.1f);
        single.OnInteraction();
        Assert.Equal("ring", Inspector.Current(anim));
    }

    [Fact]
    public void FishStopsWhileItsInteractionPlaysAndTurnsAtEachEnd()
    {
        EngineHost.Reset();
        Controller();
        var parameters = ScriptableObject.CreateInstance<SmallFishInteractiveParamsScriptableObject>();
        // Movement takes exactly 2 s along a linear curve over an x offset of 4, so each moving
        // second covers 2 units.
        parameters.movementTime = new FloatRange(2f, 2f);
        parameters.movementCurveParams = new FadeParamsBase(AnimationCurve.Linear(0, 0, 1, 1));
        parameters.movementOffset = new Vector3(4, 0, 0);
        // Builds a kinematic fish that shares these parameters, with its private rigidBody and
        // transformCach fields filled, and wakes it.
        InteractiveFishSmall Fish(GameObject fishObject)
        {
            Play.Skeleton(fishObject, Play.Data(1f, "bite"));
            var body = fishObject.AddComponent<Rigidbody2D>();
            body.bodyType = RigidbodyType2D.Kinematic;
            var fish = fishObject.AddComponent<InteractiveFishSmall>();
            fish.animationOnInteraction = "bite";
            fish.parameters = parameters;
            Play.Set(fish, "rigidBody", body);
            Play.Set(fish, "transformCach", fishObject.transform);
            fishObject.SetActive(true);
            return fish;
        }
        var go = TapTarget("fish", Vector3.zero);
        var anim = Fish(go).skeletonAnim;

        // After 0.5 s the fish has covered 4 × 0.5 / 2 = 1 unit; the range allows 0.2 either way.
        Play.Seconds(0.5f);
        float x = go.transform.position.x;
        Assert.InRange(x, 0.8f, 1.2f);
        // Tapping the fish at its own spot plays bite.
        Play.Tap(go.transform.position);
        Assert.Equal("bite", Inspector.Current(anim));
        // 0.8 s into the 1 s bite, the fish may drift forward by at most 0.2 and must not go back.
        Play.Seconds(0.8f);
        Assert.InRange(go.transform.position.x, x - 0.01f, x + 0.2f);
        // At 1.2 s bite is over, and the fish has moved past x + 0.2 while still facing its first
        // way.
        Play.Seconds(0.4f);
        Assert.True(go.transform.position.x > x + 0.2f);
        Assert.Equal(1f, go.transform.localScale.x);
        // 1.5 s more brings its moving time to about 0.5 + 0.2 + 1.5 = 2.2 s, leaving out the
        // pause. That is past the 2 s end, so the fish has turned and scale x is -1.
        Play.Seconds(1.5f);
        Assert.Equal(-1f, go.transform.localScale.x);

        // Under a parent away from the origin the fish swims from its placed spot.
        var pond = new GameObject("pond");
        pond.transform.position = new Vector3(10, 5, 0);
        var other = TapTarget("fish2", Vector3.zero);
        other.transform.SetParent(pond.transform);
        other.transform.localPosition = new Vector3(1, 0, 0);
        Fish(other);
        Play.Seconds(0.5f);
        // The second fish starts at world (11, 5), the pond's (10, 5) plus its local (1, 0). 0.5 s
        // of movement adds 1 on x, giving about 12, and y stays at 5.
        Assert.InRange(other.transform.position.x, 11.8f, 12.2f);
        Assert.Equal(5f, other.transform.position.y, 3);
    }

    [Fact]
    public void StarFallsOnTapTrailsItsEffectAndComesBackRescaled()
    {
        EngineHost.Reset();
        Inspector.FreshSounds();
        Controller();
        var trail = new GameObject("starTrail");
        // The trail prefab sits under an inactive parent, and the effects manager pre-creates one
        // copy of it when woken.
        trail.transform.SetParent(Inspector.Asleep("prefabs").transform);
        Play.Set(trail.AddComponent<ParticleController>(), "particles", trail.AddComponent<ParticleSystem>());
        var effects = Inspector.Asleep("Effects").AddComponent<EffectsManager>();
        effects.effectsInfo = new[] { new EffectInfo { effectPrefab = trail, precreatedCount = 1 } };
        effects.gameObject.SetActive(true);

        var settings = ScriptableObject.CreateInstance<StarOnTreeParamsScriptableObject>();
        // The fall takes 1 s and the regrowth 0.5 s on a linear curve, and the direction is fixed
        // at (1, 1, 1).
        settings.fallTime = settings.force = settings.mass = settings.gravityScale = 1f;
        settings.scaleTime = 0.5f;
        settings.scaleParams = new FadeParamsBase(AnimationCurve.Linear(0, 0, 1, 1));
        settings.directionRange = new Vector3Range(Vector3.one, Vector3.one);
        settings.trailEffect = "starTrail";
        var go = TapTarget("star", new Vector3(1, 2, 0));
        var star = go.AddComponent<StarOnTheTreeInteractive>();
        Play.Set(star, "_collider", go.GetComponent<BoxCollider2D>());
        Play.Set(star, "_rigidBody", go.AddComponent<Rigidbody2D>());
        Play.Set(star, "paramsObject", settings);
        go.SetActive(true);

        // Tapping the star plays a starClick sound and disables its collider at once.
        Play.Tap(new Vector3(1, 2, 0));
        Assert.Contains(Inspector.SoundsPlaying(), n => n.Contains("starClick"));
        Assert.False(go.GetComponent<BoxCollider2D>().enabled);
        // The effect in use is looked up among the manager's children.
        var effect = effects.GetComponentInChildren<ParticleSystem>();
        // Halfway through the 1 s fall, the star has left its spot and the trail's x matches the
        // star's to 3 decimals.
        Play.Seconds(0.5f);
        Assert.NotEqual(new Vector3(1, 2, 0), go.transform.position);
        Assert.Equal(go.transform.position.x, effect.transform.position.x, 3);

        // At 1.1 s the fall is over: the star is back at (1, 2, 0), its trail's emission is off,
        // and it is still below full scale.
        Play.Seconds(0.6f);
        Assert.Equal(new Vector3(1, 2, 0), go.transform.position);
        Assert.False(effect.emission.enabled);
        Assert.True(go.transform.localScale.x < 1f);
        // 0.6 s more, past the 0.5 s regrowth, restores scale 1 and re-enables the collider.
        Play.Seconds(0.6f);
        Assert.Equal(1f, go.transform.localScale.x, 3);
        Assert.True(go.GetComponent<BoxCollider2D>().enabled);
    }
}

[Collection("Engine")]
public class ClickAndDragTests
{
    /// <summary>
    /// Deactivates the object first so that useWorldPosition is set before the component wakes,
    /// then enables dragging.
    /// </summary>
    static DraggableObject Draggable(GameObject go, bool world)
    {
        go.SetActive(false);
        var drag = go.AddComponent<DraggableObject>();
        Play.Set(drag, "useWorldPosition", world);
        go.SetActive(true);
        drag.ToggleEnabledState(true);
        return drag;
    }

    /// <summary>
    /// Holds mouse button 0 at the point, calls Clicked directly, and runs one frame.
    /// </summary>
    static void Press(IClickable target, Vector3 at)
    {
        Pointer(at);
        EngineHost.SetMouseButton(0, true);
        target.Clicked();
        Play.Frames(1);
    }

    /// <summary>
    /// The pointer is given in world units and turned into screen coordinates through the main
    /// camera.
    /// </summary>
    static void Pointer(Vector3 world) => EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(world));

    [Fact]
    public void ClickedObjectFollowsThePointerUntilDroppedOrSwitchedOff()
    {
        EngineHost.Reset();
        Play.MainCamera();
        var go = new GameObject("key");
        go.transform.position = new Vector3(1, 1, 2);
        IClickable clickable = Draggable(go, true);
        int clicks = 0, drops = 0;
        // Clicks are heard through IClickable, and drops through the IUnityEventHolder side of the
        // same component.
        clickable.AddOnClickListener(() => clicks++);
        ((IUnityEventHolder)clickable).AddListener(() => drops++);

        // Pressing at (1.5, 1) on the key at (1, 1) keeps a grab offset of -0.5 on x. With the
        // pointer at (3.5, 2), the key goes to (3, 2) and keeps its own z of 2.
        Press(clickable, new Vector3(1.5f, 1, 0));
        Pointer(new Vector3(3.5f, 2, 0));
        Play.Frames(2);
        Assert.Equal(new Vector3(3, 2, 2), go.transform.position);
        Assert.Equal(1, clicks);
        Assert.Equal(0, drops);

        // Releasing the button ends the drag within one frame. The pointer moved afterwards no
        // longer carries the key, and one drop has been reported.
        EngineHost.SetMouseButton(0, false);
        Play.Frames(1);
        Pointer(new Vector3(-2, -2, 0));
        Play.Frames(1);
        Assert.Equal(1, drops);
        Assert.Equal(new Vector3(3, 2, 2), go.transform.position);

        // Switching dragging off while the key is held counts as a drop.
        Press(clickable, Vector3.zero);
        ((DraggableObject)clickable).ToggleEnabledState(false);
        Assert.Equal(2, drops);
        // A press while dragging is off still counts as a click, but the key stays where it was.
        Press(clickable, Vector3.zero);
        Play.Frames(2);
        Assert.Equal(3, clicks);
        Assert.Equal(new Vector3(3, 2, 2), go.transform.position);
    }

    [Fact]
    public void LocalModeKeepsTheObjectUnderThePointerInsideAMovedScaledParentOrAtTheRoot()
    {
        EngineHost.Reset();
        Play.MainCamera();
        var parent = new GameObject("board");
        parent.transform.position = new Vector3(-2, 0, 0);
        parent.transform.localScale = new Vector3(2, 2, 1);
        var go = new GameObject("piece");
        go.transform.SetParent(parent.transform);
        go.transform.localPosition = new Vector3(1, 0, 0.5f);
        // The parent at (-2, 0) with scale 2 puts the piece, at local (1, 0, 0.5), at world (0, 0,
        // 0.5).
        var drag = Draggable(go, false);

        Press(drag, Vector3.zero);
        Pointer(new Vector3(2, 1, 0));
        Play.Frames(3);
        // Pressing at the piece's own spot gives no offset. The pointer at world (2, 1) becomes
        // local ((2 - (-2)) / 2, 1 / 2) = (2, 0.5), and the local z of 0.5 is kept.
        Assert.Equal(new Vector3(2, 0.5f, 0.5f), go.transform.localPosition);

        // A root object's local position is its world position.
        var root = new GameObject("loose piece");
        root.transform.position = new Vector3(-4, -5, 0.5f);
        var rootDrag = Draggable(root, false);
        // The press at (-5, -5) leaves an offset of +1 on x, so the pointer at (-3, -4) puts the
        // piece at (-2, -4). Releasing before the frame does not stop that last move.
        Press(rootDrag, new Vector3(-5, -5, 0));
        Pointer(new Vector3(-3, -4, 0));
        EngineHost.SetMouseButton(0, false);
        Play.Frames(1);
        Assert.Equal(new Vector3(-2, -4, 0.5f), root.transform.position);
    }

    [Fact]
    public void TriggerFiresOnlyForItsColliderAndOnlyOnceWhenAsked()
    {
        EngineHost.Reset();
        var gate = new GameObject("gate");
        gate.AddComponent<BoxCollider2D>().isTrigger = true;
        var trigger = gate.AddComponent<OnTriggerEnterEvent>();
        int entered = 0;
        trigger.onTriggerEnter.AddListener(() => entered++);
        // Both bodies start at (5, 0), clear of the gate at the origin. Only ball's collider is
        // the trigger's target, and oneTime limits it to one firing.
        GameObject ball = Body("ball"), stone = Body("stone");
        trigger.targetCollider = ball.GetComponent<Collider2D>();
        trigger.oneTime = true;

        // stone enters the gate but is not the target, so nothing fires.
        stone.transform.position = Vector3.zero;
        Play.Frames(2);
        Assert.Equal(0, entered);
        // Two passes of the ball fire once; after ResetTriggeredState, one more pass fires again.
        for (int i = 0; i < 2; i++)
            PassThrough(ball);
        Assert.Equal(1, entered);
        trigger.ResetTriggeredState();
        PassThrough(ball);
        Assert.Equal(2, entered);
    }

    /// <summary>
    /// A kinematic body with a circle collider, placed at (5, 0) away from the gate.
    /// </summary>
    static GameObject Body(string name)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(5, 0, 0);
        go.AddComponent<CircleCollider2D>();
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        return go;
    }

    /// <summary>
    /// Moves the body into the gate and out again, with two frames at each place for the trigger to
    /// notice.
    /// </summary>
    static void PassThrough(GameObject go)
    {
        go.transform.position = Vector3.zero;
        Play.Frames(2);
        go.transform.position = new Vector3(5, 0, 0);
        Play.Frames(2);
    }
}

[Collection("Engine")]
public class DelayAndBubbleTests
{
    /// <summary>
    /// Builds an inactive skeleton with 3 s wave and walk and a 0.5 s blink, and a
    /// PlayAnimationWithDelay that plays blink on the given track after a fixed delay. watch sets
    /// playAutomaticallyWhenNoAnimation, with a 0.5 s start delay.
    /// </summary>
    static SkeletonAnimation Delayed(int track, float delay, bool watch)
    {
        var go = Inspector.Asleep("eyes");
        var data = Play.Data(3f, "wave", "walk");
        data.animations.Add(new Spine.Animation("blink", new ExposedList<Timeline>(), 0.5f));
        var anim = Play.Skeleton(go, data);
        var delayed = go.AddComponent<PlayAnimationWithDelay>();
        delayed.animationName = "blink";
        delayed.randomDelay = new FloatRange(delay, delay);
        Play.Set(delayed, "trackID", track);
        Play.Set(delayed, "autoStart", true);
        Play.Set(delayed, "playAutomaticallyWhenNoAnimation", watch);
        Play.Set(delayed, "playAutomaticallyStartDelay", 0.5f);
        go.SetActive(true);
        return anim;
    }

    [Fact]
    public void BlinksAfterEachDelayButNeverOverARunningAnimation()
    {
        EngineHost.Reset();
        var anim = Delayed(0, 1f, false);
        int blinks = 0;
        // Counts each start of blink.
        anim.state.SetCallbackAtAnimationStart("blink", () => blinks++, false);

        // With a 1 s delay, the first blink starts between 0.9 s and 1.1 s, and the next second
        // brings one more.
        Play.Seconds(0.9f);
        Assert.Equal(0, blinks);
        Play.Seconds(0.2f);
        Assert.Equal(1, blinks);
        Play.Seconds(1f);
        Assert.Equal(2, blinks);
        // While the 3 s wave runs on the same track, 2.5 s pass without a blink.
        anim.state.SetAnimation(0, "wave", false);
        Play.Seconds(2.5f);
        Assert.Equal(2, blinks);
    }

    [Fact]
    public void WatchedTrackWaitsForOtherAnimationsAndResumesAfterThem()
    {
        EngineHost.Reset();
        var anim = Delayed(1, 2f, true);

        // walk loops on track 0 for the whole test. At 1 s, before the 2 s delay is over, wave
        // takes track 1 for 3 s.
        anim.state.SetAnimation(0, "walk", true);
        Play.Seconds(1f);
        anim.state.SetAnimation(1, "wave", false);
        // At 4.05 s wave has ended and track 1 is empty, since the 0.5 s start delay is not yet
        // over. After that delay, blink plays on track 1 while walk still loops on track 0.
        Play.Seconds(3.05f);
        Assert.Null(anim.state.GetCurrent(1));
        Play.Seconds(0.5f);
        Assert.Equal("blink", Inspector.Current(anim, 1));
        Assert.Equal("walk", Inspector.Current(anim));
    }

    /// <summary>
    /// An inactive bubble whose skeleton rests on idle, with a MeshRenderer and a BoxCollider2D.
    /// prepare sets both prepareFadeInAnimation and disableAtStart.
    /// </summary>
    static SpeechBubbleController Bubble(string name, bool prepare = false)
    {
        var go = Inspector.Asleep(name);
        Play.Skeleton(go, Play.Data(1f, "fade_in", "fade_out", "idle", "talk")).animationName = "idle";
        go.AddComponent<MeshRenderer>();
        go.AddComponent<BoxCollider2D>();
        var bubble = go.AddComponent<SpeechBubbleController>();
        bubble.prepareFadeInAnimation = bubble.disableAtStart = prepare;
        go.SetActive(true);
        return bubble;
    }

    [Fact]
    public void SceneShowsItsActiveBubblesThenHidesThem()
    {
        EngineHost.Reset();
        // Init gives SceneBubblesController the static instance used below.
        new GameObject("bubbles").AddComponent<SceneBubblesController>().Init();
        SpeechBubbleController left = Bubble("left", true), right = Bubble("right");
        // The prepared bubble switches itself off and holds no animation on track 0.
        Assert.False(left.gameobjCach.activeSelf);
        Assert.Null(left.animationState.GetCurrent(0));

        // Showing both bubbles wakes left with fade_in; after 1.1 s, past the 1 s fade, right
        // rests on idle.
        SceneBubblesController.instance.SetActiveSpeechBubbles(left, right);
        Assert.True(left.isActive);
        Assert.Equal("fade_in", left.animationState.GetCurrent(0).animation.name);
        Play.Seconds(1.1f);
        Assert.Equal("idle", right.animationState.GetCurrent(0).animation.name);

        // Hiding disables the colliders at once. The bubbles stay active through the 1 s fade_out
        // and are inactive by 1.1 s.
        SceneBubblesController.instance.HideActiveBubbles();
        Assert.False(left.GetComponent<BoxCollider2D>().enabled);
        Play.Seconds(0.9f);
        Assert.True(right.isActive);
        Play.Seconds(0.2f);
        Assert.False(left.isActive);
        Assert.False(right.isActive);
    }

    [Fact]
    public void BubbleTakesItsScenarioPlaceReturnsThereAndSwitchesOffAfterItsLastAnimation()
    {
        EngineHost.Reset();
        var bubble = Bubble("bubble");
        bubble.transform.localScale = new Vector3(2, 1, 1);
        // Showing for the boat scenario part flips the bubble, turning scale x from 2 into -2.
        bubble.scenarioPositions = new[] { new SpeechBubbleController.PositionAtScenarionPart { scenarioPartName = "boat", position = new Vector3(3, 1, 0), flipX = true } };
        bubble.PlayShowAnimation("boat", true);
        Assert.Equal(-2f, bubble.transform.localScale.x);
        bubble.SetLocalXYPosition(new Vector3(-4, 0, 0));

        // The bubble, moved away, hides and shows again. 1.05 s, after fade_out, puts it back at
        // the boat position (3, 1, 0), and another 1.05 s, after fade_in, leaves it on idle.
        bubble.HideAndShowAtStartPosition();
        Play.Seconds(1.05f);
        Assert.Equal(new Vector3(3, 1, 0), bubble.transform.localPosition);
        Play.Seconds(1.05f);
        Assert.Equal("idle", bubble.animationState.GetCurrent(0).animation.name);

        // talk lasts 1 s, after which the bubble's object is switched off; PlayIdleAnimation
        // brings it back as active.
        bubble.PlayAnimationAndDisable("talk");
        Play.Seconds(1.05f);
        Assert.False(bubble.gameobjCach.activeSelf);
        bubble.PlayIdleAnimation();
        Assert.True(bubble.isActive);
    }
}

[Collection("Engine")]
public class SkeletonPartsTests
{
    /// <summary>Bones root and hand (at 1, 2); slots hat (cap) and eye (open); attachments cap, crown, open, closed.</summary>
    static SkeletonAnimation Man(GameObject go)
    {
        var data = Play.Data(1f, "a", "b", "c");
        var root = new BoneData("root", null);
        data.bones.Add(root);
        data.bones.Add(new BoneData("hand", root) { x = 1, y = 2 });
        data.slots.Add(new SlotData("hat", root) { attachmentName = "cap" });
        data.slots.Add(new SlotData("eye", root) { attachmentName = "open" });
        data.skins.Add(data.defaultSkin = new Skin("default"));
        // Each string is a slot index followed by an attachment name. For "1closed", a[0] - '0' =
        // 1, the eye slot, and the name is "closed"; "pointy" also goes to the hat slot, index 0.
        foreach (var a in new[] { "0cap", "0crown", "1open", "1closed", "0pointy" })
            data.defaultSkin.AddAttachment(a[0] - '0', a.Substring(1), new RegionAttachment(a.Substring(1)));
        return Play.Skeleton(go, data);
    }

    /// <summary>
    /// Null when the slot shows nothing.
    /// </summary>
    static string Worn(SkeletonAnimation anim, string slot) => anim.skeleton.FindSlot(slot).Attachment?.Name;

    [Fact]
    public void SavedManChoiceDressesEveryManAndSlotsHideAndComeBack()
    {
        EngineHost.Reset();
        // A saved choice of 1 selects skins[1], the crown; index 0 adds nothing.
        PlayerPrefs.SetInt("SelectedMan", 1);
        var man = new GameObject("man");
        var anim = Man(man);
        var skin = man.AddComponent<CustomSkin>();
        var crown = new[] { new AttachemntToSlotData { attachmentPath = "hat/crown", targetSlot = "hat" } };
        skin.skins = new[] { new CustomSkin.ArrayOfAttachmentData(), new CustomSkin.ArrayOfAttachmentData { attachmentsData = crown } };
        var loader = Inspector.Asleep("loader");
        var load = loader.AddComponent<LoadManCharactersSkin>();
        load.mansOnScene = new[] { skin };
        loader.SetActive(true);
        // After one frame the loader has dressed the man and is gone, so the object test on load
        // is false.
        Play.Frames(1);
        Assert.Equal("crown", Worn(anim, "hat"));
        Assert.False(load);
        // Index 5 is past the two skins and leaves the crown on.
        skin.SetSkinByIndex(5);
        Assert.Equal("crown", Worn(anim, "hat"));

        var toggle = man.AddComponent<ToggleSpineSlots>();
        toggle.disabledSlots = new[] { "hat", "eye" };
        // Hiding twice must not lose what was worn: showing again restores crown and open rather
        // than empty slots.
        toggle.ToggleSlots(false);
        toggle.ToggleSlots(false);
        Assert.Null(Worn(anim, "hat"));
        Assert.Null(Worn(anim, "eye"));
        toggle.ToggleSlots(true);
        Assert.Equal("crown", Worn(anim, "hat"));
        Assert.Equal("open", Worn(anim, "eye"));
    }

    [Fact]
    public void SlotsAreEmptiedOrFilledFromTheirOwnOrAnotherSkeletonAtWake()
    {
        EngineHost.Reset();
        var go = Inspector.Asleep("man");
        var anim = Man(go);
        go.AddComponent<SetAttachmentsToSlots>().attachmentsData = new[] { new AttachemntToSlotData { attachmentPath = "eye/closed", targetSlot = "eye" } };
        go.AddComponent<SetAttachmentFromAnotherSkeleton>().attachmentsData = new[]
        {
            new SetAttachmentFromAnotherSkeleton.AttachemntFromSkeletonToSlotData { attachmentSource = Man(new GameObject("wizard")), attachmentPath = "hat/pointy", targetSlot = "hat" }
        };
        // Both components act when the object wakes: eye gets closed from this skin, and hat gets
        // pointy from the wizard's.
        go.SetActive(true);
        Assert.Equal("closed", Worn(anim, "eye"));
        Assert.Equal("pointy", Worn(anim, "hat"));

        go = Inspector.Asleep("man2");
        anim = Man(go);
        // LeaveOnlySelectedSlots empties every slot but hat, and DisableSpineSlotsOnStart empties
        // hat, so both end empty.
        go.AddComponent<LeaveOnlySelectedSlots>().slotsToLeave = new[] { "hat" };
        go.AddComponent<DisableSpineSlotsOnStart>().disabledSlots = new[] { "hat" };
        go.SetActive(true);
        Assert.Null(Worn(anim, "hat"));
        Assert.Null(Worn(anim, "eye"));
    }

    [Fact]
    public void FollowersKeepTheirTransformsOnTheBoneAsItMoves()
    {
        EngineHost.Reset();
        var go = Inspector.Asleep("man");
        go.transform.position = new Vector3(5, 0, 0);
        var anim = Man(go);
        var collider = new GameObject("handCollider");
        collider.transform.SetParent(go.transform);
        collider.AddComponent<BoxCollider2D>();
        var byBone = go.AddComponent<SetColliderBySpineBone>();
        byBone.colliderFollowBone = "hand";
        var glove = new GameObject("glove").transform;
        glove.SetParent(go.transform);
        glove.localPosition = new Vector3(3, 2, 7);
        var offset = go.AddComponent<SetOffsetBySpineBone>();
        offset.followBone = "hand";
        offset.targetTransf = glove;
        // getOffsetFromPosition takes the glove's start (3, 2, 7) less the hand's (1, 2), an
        // offset of (2, 0, 7).
        offset.getOffsetFromPosition = offset.autoStart = true;
        var ring = new GameObject("ring").transform;
        ring.SetParent(go.transform);
        var multiple = go.AddComponent<SetOffsetBySpineBone_Multiple>();
        multiple.followBone = "hand";
        multiple.autoStart = true;
        // The ring instead keeps a fixed offset of up from the hand.
        multiple.targetTransforms = new[] { new SetOffsetBySpineBone_Multiple.OffsettedTransform { targetTransf = ring, constantOffset = Vector3.up } };
        var scale = go.AddComponent<SetSkeletonScale>();
        // The private fields ask SetSkeletonScale to scale the hand bone by 2.
        Play.Set(scale, "scaleByBone", "hand");
        Play.Set(scale, "scale", 2f);
        var light = go.AddComponent<SetLightForHiddenTexture>();
        light.lightTransform = collider.transform;
        light.lightedObjectRenderer = go.AddComponent<MeshRenderer>();
        var bubbles = go.AddComponent<SetupBubblesByBone>();
        bubbles.targetSkeleton = anim;
        bubbles.boneName = "hand";
        bubbles.centralBubble = new GameObject("bubble").transform;
        bubbles.centerOffset = Vector3.up;
        go.SetActive(true);

        Bone hand = anim.skeleton.FindBone("hand");
        // The hand turns 30° and root moves to x -1, so the hand sits at skeleton (0, 2). Under
        // the object at (5, 0), that is world (5, 2).
        hand.rotation = 30;
        anim.skeleton.FindBone("root").x = -1;
        Play.Frames(1);
        Assert.Equal(2f, hand.worldScaleX);
        Assert.Equal(new Vector3(5, 2, 0), collider.transform.position);
        Assert.Equal(30f, collider.transform.localEulerAngles.z, 3);
        // Glove: (0, 2, 0) + (2, 0, 7) = (2, 2, 7). Ring: (0, 2, 0) + up = (0, 3, 0).
        Assert.Equal(new Vector3(2, 2, 7), glove.localPosition);
        Assert.Equal(new Vector3(0, 3, 0), ring.localPosition);
        // _LightPos carries the hand's world point.
        Assert.Equal(new Vector3(5, 2, 0), (Vector3)light.lightedObjectRenderer.sharedMaterial.GetVector("_LightPos"));
        // Setup places the central bubble at the hand plus centerOffset: (5, 2) + (0, 1).
        bubbles.Setup();
        Assert.Equal(new Vector3(5, 3, 0), bubbles.centralBubble.position);
    }

    [Fact]
    public void WrapperWakesHiddenCharacterQueuesItsAnimationsAndMirrorsItsBone()
    {
        EngineHost.Reset();
        var go = Inspector.Asleep("man");
        var anim = Man(go);
        var wrapper = go.AddComponent<SpineAnimatorWrapper>();
        wrapper.disableAtStart = true;
        wrapper.mirrorBone = "root";
        var collider = new GameObject("handCollider");
        collider.transform.SetParent(go.transform);
        collider.SetActive(false);
        var byBone = go.AddComponent<SetColliderBySpineBone>();
        byBone.colliderFollowBone = "hand";
        byBone.colliderTransf = collider.transform;
        byBone.disableAtStart = true;
        go.SetActive(true);
        // disableAtStart on the wrapper switches the man off as soon as he wakes.
        Assert.False(go.activeSelf);

        // AddAnimations wakes him and queues a, b and c, each 1 s long: b is current at 1.05 s and
        // c at 2.05 s.
        wrapper.AddAnimations(new[] { "a", "b", "c" }, true);
        Assert.Equal("a", Inspector.Current(anim));
        Play.Seconds(1.05f);
        Assert.Equal("b", Inspector.Current(anim));
        Play.Seconds(1f);
        Assert.Equal("c", Inspector.Current(anim));

        // Mirroring on x moves the hand from x 1 to -1. SetupColliderByBone then wakes the
        // collider hidden by disableAtStart and places it there, with the man at the origin.
        wrapper.ChangeXFacing();
        Play.Frames(1);
        wrapper.SetupColliderByBone();
        Assert.True(collider.activeSelf);
        Assert.Equal(-1f, collider.transform.position.x);

        var holder = new SpineBonePositionHolder();
        Play.Set(holder, "boneName", "hand");
        go.transform.position = new Vector3(10, 0, 0);
        go.transform.localEulerAngles = new Vector3(0, 0, 90);
        // The mirrored hand (-1, 2), turned 90°, becomes (-2, -1), and adding the man's (10, 0)
        // gives (8, -1); without the mirror, y would be 1.
        holder.Init(anim);
        Assert.Equal(8f, holder.calculatePosition.x, 4);
        Assert.Equal(-1f, holder.calculatePosition.y, 4);
    }

    [Fact]
    public void OneColourDrivesSkeletonsAndSpritesTogether()
    {
        EngineHost.Reset();
        var ship = new GameObject("ship").AddComponent<SkeletonRenderer>();
        var fire = new GameObject("fire").AddComponent<SkeletonAnimation>();
        var fireHolder = fire.gameObject.AddComponent<SpineColorHolderMono>();
        var sprite = new GameObject("glow").AddComponent<SpriteRenderer>();
        // Three kinds of holder are joined: a plain SpineColorHolder over a SkeletonRenderer, the
        // MonoBehaviour form on a SkeletonAnimation, and one over a SpriteRenderer. Init runs
        // before any colour is set.
        IColorHolder all = new MultipleObjectsColorHolder(new SpineColorHolder(ship), fireHolder, sprite.gameObject.AddComponent<SpriteRendererColorHolder>());
        all.Init();

        // Setting alpha reaches every part. Setting a colour sets all channels, and reading alpha
        // back gives that colour's 0.5.
        all.alpha = 0.25f;
        Assert.Equal(0.25f, ship.skeleton.A);
        Assert.Equal(0.25f, fire.skeleton.a);
        Assert.Equal(0.25f, sprite.color.a);
        all.color = new Color(1, 0, 0, 0.5f);
        Assert.Equal(new Color(1, 0, 0, 0.5f), sprite.color);
        Assert.Equal(0f, fire.skeleton.G);
        Assert.Equal(0.5f, all.alpha);
    }

    [Fact]
    public void PointerRaycastsFindTheNearestColliderOnTheAskedLayers()
    {
        EngineHost.Reset();
        Play.MainCamera();
        var back = new GameObject("back");
        back.transform.position = new Vector3(0, 0, 5);
        back.AddComponent<BoxCollider2D>().size = new Vector2(4, 4);
        // back lies behind at z 5 with a 4×4 box on layer 0, and front sits at z 0 on layer 8 with
        // its default box. Both cover the pointer at (0.2, 0).
        var front = new GameObject("front") { layer = 8 };
        front.AddComponent<BoxCollider2D>();
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(0.2f, 0, 0)));

        // Without a mask, the nearer front wins. Mask 1 keeps only layer 0, so back is hit; mask 1
        // << 8 keeps only front.
        Assert.Same(front.transform, JalbenorUtils.Raycast2D().transform);
        Assert.Same(back.transform, Utility.Raycast2D(1).transform);
        Assert.Same(front.transform, JalbenorUtils.Raycast2D(1 << 8).transform);
        // The camera overload aims at (1.5, 1.5), which is inside back's box but outside front's.
        Assert.Same(back.transform, Utility.Raycast2D(Camera.main, Camera.main.WorldToScreenPoint(new Vector3(1.5f, 1.5f, 0))).transform);
        // The segment from (-1, 0) to (3, 4) lies on y = x + 1. It crosses the 2×2 rectangle at
        // its top edge (1, 2) and its left edge (0, 1), listed in that order.
        Assert.Equal(new[] { new Vector2(1, 2), new Vector2(0, 1) }, Utility.GetIntersectionPoint(new Vector2(-1, 0), new Vector2(3, 4), new Rect(0, 0, 2, 2)));
    }
}
