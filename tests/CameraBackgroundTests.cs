/*
 * Tests for the camera rig, the resolution-based background scaling and the scrolling backgrounds,
 * driven through the Play and EngineHost helpers. Each test resets the engine, builds the
 * components on inactive objects, writes their private fields by reflection and then wakes them.
 * It then advances play time and checks positions, sizes and callback counts against values worked
 * out from the speeds and durations it set. Rig and Background build what the scene and the prefab
 * would give, and Controller reads a background's private object controllers back out so a test
 * can tune them.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Play;
using Data = CameraAnimation.AnimationData;

/// <summary>
/// Tests in the same xUnit collection never run in parallel, so tests that share the engine host
/// and its statics do not interfere with each other.
/// </summary>
[Collection("Engine")]
public class CameraBackgroundTests
{

    /// <summary>
    /// Compares by distance rather than per axis: the whole offset must be under 0.05 units, which
    /// absorbs the one-frame overshoot of time-stepped motion.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.05f, "expected " + expected + ", got " + actual);
    }

    /// <summary>The scene's camera rig: a scaler on the main camera and the animation list.</summary>
    static CameraAnimation Rig(Camera camera, params Data[] data)
    {
        // A component added to an inactive object does not wake until the object is activated, so
        // its private camera reference is in place before the scaler runs.
        camera.gameObject.SetActive(false);
        var scaler = camera.gameObject.AddComponent<CameraScaler>();
        Set(scaler, "cameraComponent", camera);
        // Base orthographic size 5; every expected size in these tests is derived from it.
        scaler.CAMERA_ORTHO_SIZE = 5f;
        camera.gameObject.SetActive(true);
        var go = new GameObject("CameraAnimation");
        // Same order as for the scaler: the animation component gets its camera, scaler and data
        // list before it wakes.
        go.SetActive(false);
        var rig = go.AddComponent<CameraAnimation>();
        Set(rig, "cameraComponent", camera);
        Set(rig, "cameraScaler", scaler);
        rig.cameraAnimationsData = new List<Data>(data);
        go.SetActive(true);
        return rig;
    }

    [Fact]
    public void CameraAnimations_MoveAndZoomTogether_AnchoredToTheBottom_ThenCallBackOnce()
    {
        // EngineHost.Reset clears the previous test's scene; the square 1080×1080 screen makes the
        // scaler change the camera size.
        EngineHost.Reset();
        Screen.width = 1080;
        Screen.height = 1080;
        Camera camera = Play.MainCamera();
        Rig(camera,
            new Data { animationName = "to_tree", moveFrom = new Vector3(0, 0, -10), moveTo = new Vector3(4, 0, -10), time = 1f, anchoredTo = CameraAnimation.EAncorType.BOTTOM, localMovement = true },
            new Data { animationName = "zoom", animationType = ECameraAnimationType.ORTHO_SIZE, startSize = 5f, endSize = 10f, time = 1f, changeOrthSizeRespectively = true });
        // For a 1:1 screen the expected size is 5 ÷ (1 ÷ 16/9) = 5 × 16/9 ≈ 8.889, so the scaler
        // enlarges the base size by the 16/9 factor.
        float expectedSize = 5f / (1f / (16f / 9f));
        Assert.Equal(expectedSize, camera.orthographicSize, 3);
        // The logic unit plays the "zoom" entry by name alongside the move started directly below,
        // so move and zoom run over the same second.
        var unit = new GameObject("unit").AddComponent<CameraAnimationLogicUnit>();
        unit.cameraAnimations = new[] { "zoom" };
        int ended = 0;
        // PlayAnimation returns the animation's duration, 1 s here; the callback counter checks
        // that the end listener fires exactly once.
        Assert.Equal(1f, CameraAnimation.instance.PlayAnimation("to_tree", false, () => ended++));
        unit.PlayAnimationsForwad();
        Play.Seconds(0.5f);
        // Bottom anchoring raises the camera by how much the size grew beyond the base 5: 8.889 −
        // 5 ≈ 3.889, so the bottom edge stays put.
        float lift = expectedSize - 5f;
        // Halfway through a 1 s move from x 0 to x 4, x is 2.
        Near(new Vector3(2, lift, -10), camera.transform.position);
        // With changeOrthSizeRespectively the 5→10 zoom is scaled by the same 16/9 factor: at half
        // time 7.5 × 16/9 = 8.889 × 1.5 ≈ 13.33, checked to one decimal because of frame stepping.
        Assert.Equal(expectedSize * 1.5f, camera.orthographicSize, 1);
        Play.Seconds(0.6f);
        // At 1.1 s the move has ended and its listener has fired once.
        Assert.Equal(1, ended);
        Near(new Vector3(4, lift, -10), camera.transform.position);
        // The end size 10 scaled by 16/9 gives 8.889 × 2 ≈ 17.78.
        Assert.Equal(expectedSize * 2f, camera.orthographicSize, 3);
        Play.Seconds(1f);
        // A further second passes without the listener firing again.
        Assert.Equal(1, ended);

        // Replayed midway, the move restarts and takes its full second again. The end listeners
        // see the last frame, and what they set stays.
        Vector3 seen = default;
        float seenSize = 0f;
        // Played reversed, the move runs from x 4 back to x 0; this first call registers no
        // listener.
        CameraAnimation.instance.PlayCameraAnimationByAnimationName("to_tree", true);
        Play.Seconds(0.5f);
        // Restarting halfway restarts the timer, so the end comes 1 s after this call rather than
        // 0.5 s later.
        CameraAnimation.instance.PlayCameraAnimationByAnimationName("to_tree", true, () => { ended++; seen = camera.transform.position; camera.transform.position = new Vector3(0, 0, -10); });
        CameraAnimation.instance.PlayAnimation("zoom", true, () => { seenSize = camera.orthographicSize; camera.orthographicSize = 1f; });
        // At 0.9 s after the restart the old schedule would already have ended, and the count is
        // still 1.
        Play.Seconds(0.9f);
        Assert.Equal(1, ended);
        Play.Seconds(0.2f);
        Assert.Equal(2, ended);
        // The listener saw the reversed end, x 0, still lifted by the anchor offset, before moving
        // the camera itself.
        Near(new Vector3(0, lift, -10), seen);
        Near(new Vector3(0, 0, -10), camera.transform.position);
        // The reversed zoom ends at its start size 5, scaled to 8.889, and the value the listener
        // set afterwards is left alone.
        Assert.Equal(expectedSize, seenSize, 3);
        Assert.Equal(1f, camera.orthographicSize);
        // An unknown animation name yields a duration of 0.
        Assert.Equal(0f, CameraAnimation.instance.PlayAnimation("unknown"));
    }

    [Fact]
    public void CameraAnimations_ZeroTimeJumps_StartFromCamera_BySkeletonName_AndLogicUnitWaitsItsDelay()
    {
        EngineHost.Reset();
        Camera camera = Play.MainCamera();
        var sun = Play.Skeleton(new GameObject("sun"));
        var moon = Play.Skeleton(new GameObject("moon"));
        CameraAnimation rig = Rig(camera,
            new Data { dataField = sun, animationName = "k_ribe", moveTo = new Vector3(0, 3, -10), time = 0f },
            new Data { dataField = moon, animationName = "k_ribe", moveTo = new Vector3(6, 0, -10), time = 1f, getStartDataFromCamera = true },
            new Data { dataField = moon, animationName = "k_ribe", animationType = ECameraAnimationType.ORTHO_SIZE, startSize = 5f, endSize = 2f, time = 1f },
            new Data { dataField = sun, animationName = "cut", moveFrom = new Vector3(1, 1, -10), time = 0f },
            new Data { dataField = sun, animationName = "cut", animationType = ECameraAnimationType.ORTHO_SIZE, startSize = 4f, time = 0f });
        int ended = 0;
        // A zero-time entry jumps at once: the camera is at its target and the listener has fired
        // before any time passes.
        rig.PlayCameraAnimationBySpineAnimationName(sun, "k_ribe", false, () => ended++);
        Assert.Equal(new Vector3(0, 3, -10), camera.transform.position);
        Assert.Equal(1, ended);
        // PlayAll starts every "k_ribe" entry bound to the moon skeleton, the move and the zoom,
        // under one listener.
        rig.PlayAllCameraAnimationBySpineAnimationName(moon, "k_ribe", false, () => ended++);
        Play.Seconds(0.5f);
        // getStartDataFromCamera makes the move start at the camera's current (0, 3) rather than
        // at moveFrom; halfway to (6, 0) gives x 3, y 1.5.
        Assert.Equal(3f, camera.transform.position.x, 2);
        Assert.Equal(1.5f, camera.transform.position.y, 2);
        // No respective scaling on this zoom, so halfway from 5 to 2 is exactly 3.5.
        Assert.Equal(3.5f, camera.orthographicSize, 2);
        Play.Seconds(0.6f);
        // Two entries ran, yet the shared listener added only one to the count (1 → 2).
        Assert.Equal(2, ended);
        // Reversed, a zero-time move and zoom jump to their start.
        rig.PlayAllCameraAnimationBySpineAnimationName(sun, "cut", true);
        Assert.Equal(new Vector3(1, 1, -10), camera.transform.position);
        // The reversed zero-time zoom lands on startSize 4 at once; endSize is left at its
        // default.
        Assert.Equal(4f, camera.orthographicSize);

        var unit = new GameObject("unit").AddComponent<CameraAnimationLogicUnit>();
        // The unit waits logicDelay before reporting; the callback reports a null result, which
        // the lambda turns into true.
        unit.logicDelay = 0.5f;
        bool reported = false;
        unit.RunLogic(result => reported = result == null);
        // 0.4 s is under the 0.5 s delay and 0.6 s is over it.
        Play.Seconds(0.4f);
        Assert.False(reported);
        Play.Seconds(0.2f);
        Assert.True(reported);
    }

    [Fact]
    public void ScaleByResolution_CoversTheView_AndFollowsTheScalersNewSize()
    {
        EngineHost.Reset();
        Camera camera = Play.MainCamera();
        Rig(camera);
        CameraScaler scaler = camera.GetComponent<CameraScaler>();
        var back = new GameObject("back");
        back.SetActive(false);
        back.AddComponent<ScaleByResolution>()._camera = camera;
        back.SetActive(true);
        // The background is scaled to the view's width plus 1%: 2 × 5 (visible height) × 16/9
        // (aspect) × 1.01 ≈ 17.96.
        Assert.Equal(10f * 1.01f * (16f / 9f), back.transform.localScale.x, 3);
        // The expected values below match an aspect of 2, and 2 ÷ 16/9 = 1.125 is the factor by
        // which the scaler shrinks the size.
        Screen.width = 2160;
        scaler.SetCorrectOrthoSize();
        // SetCorrectOrthoSize recomputes the size: 5 ÷ 1.125 ≈ 4.444.
        Assert.Equal(5f / 1.125f, camera.orthographicSize, 3);
        // The background follows the new size without being told: 4.444 × 2 × 1.01 × aspect 2 ≈
        // 17.96, applied to y as well, so the scale is uniform.
        Assert.Equal(5f / 1.125f * 2f * 1.01f * 2f, back.transform.localScale.y, 3);
    }

    /// <summary>
    /// Builds one named tree layer under the background, one sprite-rendered child per given local
    /// x; an empty list gives an empty layer.
    /// </summary>
    static Transform Layer(Transform parent, string name, params float[] xs)
    {
        var layer = new GameObject(name).transform;
        layer.SetParent(parent);
        foreach (float x in xs)
        {
            var tree = new GameObject("tree");
            tree.AddComponent<SpriteRenderer>().sprite = new Sprite();
            tree.transform.SetParent(layer);
            tree.transform.localPosition = new Vector3(x, 0, 0);
        }
        return layer;
    }

    /// <summary>A background as the prefab holds it: three tree layers, a star prefab, zone sizes.</summary>
    static BackgroundController Background(Camera camera, string name)
    {
        var go = new GameObject(name);
        var background = go.AddComponent<BackgroundController>();
        // Movement runs along +x; the rotatable test checks that flipping turns this into −x.
        background.myCamera = camera;
        background.direction = Vector3.right;
        var star = new GameObject("star");
        star.AddComponent<SpriteRenderer>();
        background.starsPrefabs = new[] { star };
        // Every controller gets a spawn zone half 2 wide and 10 deep, no position randomizing and
        // unit scale, so positions and speeds are predictable; only the speed and object count
        // differ.
        BackgroundController.BackgroundObjectsController Objects(float speed, int count)
        {
            return new BackgroundController.BackgroundObjectsController
            {
                parent = go.transform, halfSpawnZone = 2f, spawnZoneDepth = 10f, speed = speed, randomizePosition = false,
                layers = new[] { new BackgroundController.LayerInfo { objectsNumber = count, scaleRange = new FloatRange(1, 1) } },
            };
        }
        // Trees: speed 2 with no spawned objects, since the three hand-placed layers below are
        // what moves.
        Set(background, "trees", Objects(2f, 0));
        Set(background, "stars", Objects(1f, 3));
        Set(background, "spaceLines", Objects(1f, 2));
        // Layer "one" holds trees at x 1 and x 5, "two" one at x 3, and "three" stays empty.
        Set(background, "treesLayerOne", Layer(go.transform, "one", 1f, 5f));
        Set(background, "treesLayerTwo", Layer(go.transform, "two", 3f));
        Set(background, "treesLayerThree", Layer(go.transform, "three"));
        return background;
    }

    static BackgroundController.BackgroundObjectsController Controller(BackgroundController background, string name)
    {
        // Only non-public instance fields are searched, so the name must be a private or protected
        // field of BackgroundController.
        return (BackgroundController.BackgroundObjectsController)typeof(BackgroundController)
            .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(background);
    }

    [Fact]
    public void Background_MovesItsLayersAtTheSpeedCoefficient_RespawnsAtTheEntryEdge_ShowsOneOfTwo()
    {
        EngineHost.Reset();
        Camera camera = Play.MainCamera();
        // A sprite is registered under this resource path before Init, which the space lines are
        // built with.
        EngineHost.SetResource("Background/StarLine/line", new Sprite());
        var rig = new GameObject("BackgroundCamera");
        // The background camera rig stays inactive until both background references are set.
        rig.SetActive(false);
        rig.AddComponent<Camera>();
        var instances = rig.AddComponent<BackgroundInstances>();
        BackgroundController main = Background(camera, "main"), rotatable = Background(camera, "rotatable");
        var stars = Controller(main, "stars");
        // Scale 0.5 with linear speed and alpha curves gives each star half speed and alpha 0.5.
        stars.layers[0].scaleRange = new FloatRange(0.5f, 0.5f);
        stars.useSpeedBySize = stars.useAlphaBySize = true;
        stars.speedBySizeCurve = stars.alphaBySizeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        Set(instances, "mainBackgroud", main);
        Set(instances, "rotatableBackground", rotatable);
        rig.SetActive(true);
        instances.Init();
        // Init spawns the counts given per layer: 3 stars and 2 space lines under their own
        // containers.
        Assert.Equal(3, main.transform.Find("Stars").childCount);
        Assert.Equal(2, main.transform.Find("SpaceLines").childCount);

        // 2 + 0.5 = 2.5, then 2.5 × 0.4 = 1, so the coefficient leaves the configured speeds
        // unchanged for the timing below.
        BackgroundInstances.SetSpeedCoefficient(2f);
        BackgroundInstances.ChangeBackgroundSpeedCoefficient(0.5f);
        Assert.Equal(2.5f, BackgroundInstances.mainInstance.speedCoefficient);
        BackgroundInstances.MultiplySpeedCoefficient(0.4f);
        Transform near = main.transform.Find("one").GetChild(0);
        Transform far = main.transform.Find("one").GetChild(1);
        Transform second = main.transform.Find("two").GetChild(0);
        Transform star = main.transform.Find("Stars").GetChild(0);
        // Takes the leftmost star, which is furthest from the exit edge, so it does not wrap
        // during the check.
        foreach (Transform s in main.transform.Find("Stars"))
            if (s.localPosition.x < star.localPosition.x) star = s;
        float starX = star.localPosition.x;
        Assert.Equal(0.5f, star.GetComponent<SpriteRenderer>().color.a, 3);
        Play.Seconds(1f);
        // Trees move at speed 2 × coefficient 1: x 1 → 3 and x 3 → 5 in one second.
        Assert.Equal(3f, near.localPosition.x, 1);
        Assert.Equal(5f, second.localPosition.x, 1);
        // Stars of scale 0.5 move at half speed.
        Assert.Equal(starX + 0.5f, star.localPosition.x, 1);
        // The far tree's trailing edge crossed x 10 at 2.75 s: it came back just outside the entry edge.
        Play.Seconds(1.8f);
        // The near tree: 1 + 2 × 2.8 = 6.6, with no wrap yet.
        Assert.Equal(6.6f, near.localPosition.x, 1);
        // Between the wrap at 2.75 s and 2.8 s the far tree moved only about 0.1 past its new
        // spawn point, so it lies just below 0.
        Assert.InRange(far.localPosition.x, -0.6f, 0f);

        // Each call activates one background and deactivates the other.
        BackgroundInstances.ShowOnlyRotatableBackground();
        Assert.False(main.gameObject.activeSelf);
        Assert.True(rotatable.gameObject.activeSelf);
        BackgroundInstances.ShowOnlyMainBackground();
        Assert.True(main.gameObject.activeSelf);
        Assert.False(rotatable.gameObject.activeSelf);
    }

    [Fact]
    public void RotatableBackground_FlipsOnlyOnAChange_AndItsElementsStillRespawn()
    {
        EngineHost.Reset();
        Camera camera = Play.MainCamera();
        EngineHost.SetResource("Background/StarLine/line", new Sprite());
        BackgroundController background = Background(camera, "rotatable");
        BackgroundController.BackgroundObjectsController stars = Controller(background, "stars"), lines = Controller(background, "spaceLines");
        // Zeroing these two values triggers the camera fitting that the following asserts check.
        stars.halfSpawnZone = lines.spawnZoneDepth = 0f;
        background.Init();
        // A zero spawn zone is fitted to the camera: half its visible height, its full width.
        Assert.Equal(5f, stars.halfSpawnZone, 3);
        Assert.Equal(10f * 16f / 9f, lines.spawnZoneDepth, 3);
        foreach (Transform star in background.transform.Find("Stars"))
            Assert.InRange(star.localPosition.y, -5f, 5f);
        // Flips go through the interface; true asks for the normal direction, false for the
        // flipped one.
        IRotatableBackground rotatable = background;
        // Already unflipped, so the rotation stays at 0.
        rotatable.FlipDirection(true);
        Assert.Equal(0f, background.transform.eulerAngles.z);
        rotatable.FlipDirection(false);
        // The flip turns the root 180° around z and reverses the direction.
        Assert.Equal(180f, background.transform.eulerAngles.z, 1);
        Assert.Equal(Vector3.left, background.direction);
        // A repeated false changes nothing: the direction stays left rather than toggling back.
        rotatable.FlipDirection(false);
        Assert.Equal(Vector3.left, background.direction);

        // The tree at local x 5 in layer "one".
        Transform tree = background.transform.Find("one").GetChild(1);
        float worldX = tree.position.x, localX = tree.localPosition.x;
        Play.Seconds(0.5f);
        // With the root turned 180°, local +x motion is world −x: in 0.5 s at speed 2 the tree
        // moves +1 locally and −1 in the world.
        Assert.Equal(worldX - 1f, tree.position.x, 1);
        Assert.Equal(localX + 1f, tree.localPosition.x, 1);
        Play.Seconds(2.5f);
        // Local x would have reached 6 + 2 × 2.5 = 11; it wrapped at the far edge (centre 10.5)
        // and came back near 0.
        Assert.InRange(tree.localPosition.x, -1f, 1f);
        // Flipping back to normal restores the 0° rotation.
        rotatable.FlipDirection(true);
        Assert.Equal(0f, background.transform.eulerAngles.z, 1);
    }
}
