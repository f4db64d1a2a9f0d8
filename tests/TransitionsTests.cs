/*
 * Exercises the color and position animations behind scene transitions and the scripts built on
 * them: the shared black-out effect, sprite, alpha and TextMesh fades, TweenPosition, the logo
 * sequence, the thank-you screen and small scene helpers. RegisterBlackOut and SpriteFade assemble
 * game objects the way the scenes hold them. Each test then advances time with Play.Seconds or
 * Play.Frames and reads colors, positions and active flags. Objects are often built inactive and
 * switched on only after their fields are set, so Unity's start-up callbacks see the final
 * configuration.
 */
using UnityEngine;
using Valrerex;
using Xunit;

[Collection("Engine")]
public class TransitionsTests
{
    /// <summary>
    /// White with zero alpha, so a fade from here toward Color.white changes only the alpha.
    /// </summary>
    static readonly Color Clear = new Color(1, 1, 1, 0);

    /// <summary>The menu's blackout object, registered as MainMenuController does it.</summary>
    static ColorAnimation RegisterBlackOut(float time)
    {
        // The holder keeps the first registered effect for the whole run: drop the one of an earlier test.
        Play.ResetGameStatics();
        // The object is kept inactive so that no Unity callback runs before the colors and time
        // are set; Animate switches it on later.
        var go = new GameObject("BlackOut");
        go.SetActive(false);
        // The MeshRenderer is added before the ColorAnimation, and Alpha reads its material color
        // through meshRenderer.
        go.AddComponent<MeshRenderer>();
        var blackOut = go.AddComponent<ColorAnimation>();
        blackOut.fromColor = new Color(0, 0, 0, 0);
        blackOut.toColor = new Color(0, 0, 0, 1);
        blackOut.animationTime = time;
        blackOut.Init();
        SceneBlackOutInstanceHolder.SetBlackOutEffect(blackOut);
        return blackOut;
    }

    static float Alpha(ColorAnimation blackOut) { return blackOut.meshRenderer.material.color.a; }

    static SpriteColorAnimation SpriteFade(Transform parent, float time)
    {
        var go = new GameObject("fade");
        go.transform.SetParent(parent);
        go.AddComponent<SpriteRenderer>();
        var fade = go.AddComponent<SpriteColorAnimation>();
        fade.fromColor = Clear;
        fade.toColor = Color.white;
        fade.animationTime = time;
        return fade;
    }

    [Fact]
    public void BlackOut_CoversAChapterLoad_ThenFadesBackAndHides()
    {
        EngineHost.Reset();
        ColorAnimation blackOut = RegisterBlackOut(0.5f);
        ISceneBlackOut effect = SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT;
        int covered = 0;
        // The callback runs once the cover is complete and immediately starts the way back with
        // false, true. The asserts below show that this run ends at alpha 0 with the object
        // hidden.
        effect.Animate(() => { covered++; effect.Animate(null, false, true); });
        Assert.True(blackOut.gameObjCached.activeSelf);
        Assert.True(blackOut.isPlaying);
        // With a 0.5 s animation time, 0.25 s puts the alpha at 0.5. By 0.55 s the cover has
        // finished, the callback has run once and the fade back has begun.
        Play.Seconds(0.25f);
        Assert.Equal(0.5f, Alpha(blackOut), 1);
        Play.Seconds(0.3f);
        Assert.Equal(1, covered);
        Assert.True(Alpha(blackOut) > 0.8f);
        // 0.6 s more completes the fade back: alpha is 0, the animation is not playing and the
        // object is inactive, with no second callback.
        Play.Seconds(0.6f);
        Assert.Equal(0f, Alpha(blackOut), 3);
        Assert.False(blackOut.isPlaying);
        Assert.False(blackOut.gameObjCached.activeSelf);
        Assert.Equal(1, covered);
        // getAnimationTime reports the animationTime set before registration.
        Assert.Equal(0.5f, effect.getAnimationTime);
    }

    [Fact]
    public void BlackOut_PlainAnimateFadesBackAfterACover_FalseFlagKeepsItShown_SecondEffectIsDestroyed()
    {
        EngineHost.Reset();
        ColorAnimation blackOut = RegisterBlackOut(0.5f);
        ISceneBlackOut effect = SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT;
        // Animate(null) covers to alpha 1 and leaves the object shown; the argument-free call that
        // follows fades back and hides it.
        effect.Animate(null);
        Play.Seconds(0.6f);
        Assert.Equal(1f, Alpha(blackOut), 3);
        Assert.True(blackOut.gameObjCached.activeSelf);
        effect.Animate();
        Play.Seconds(0.6f);
        Assert.False(blackOut.gameObjCached.activeSelf);

        // With false as the last argument, the fade back reaches alpha 0 but the object stays
        // active.
        effect.Animate(null, false, false);
        Play.Seconds(0.6f);
        Assert.Equal(0f, Alpha(blackOut), 3);
        Assert.True(blackOut.gameObjCached.activeSelf);

        var other = new GameObject("other");
        other.AddComponent<MeshRenderer>();
        // A second registration is refused: within one frame the new effect's object is destroyed,
        // and the holder keeps the first effect.
        SceneBlackOutInstanceHolder.SetBlackOutEffect(other.AddComponent<ColorAnimation>());
        Play.Frames(1);
        Assert.True(other == null);
        Assert.Same(blackOut, SceneBlackOutInstanceHolder.BLACK_OUT_EFFECT);
    }

    [Fact]
    public void SpriteAndAlphaFades_RunForwardBackward_WithCurve_AndDisableAtEnd()
    {
        EngineHost.Reset();
        SpriteColorAnimation window = SpriteFade(null, 1f);
        window.Init();
        // The window starts from fromColor, and its linear curve rises only to 0.5, so it scales
        // progress by half.
        window.SetFromColor();
        window.useCurve = true;
        window.effectCurve = AnimationCurve.Linear(0, 0, 1, 0.5f);
        window.disableObjectAtEnd = true;
        bool done = false;
        // Called with false, the animation runs backward and first sets toColor, which has alpha
        // 1. Half a second in, the curve gives 0.25, which is the alpha read next.
        window.Animate(() => done = true, false);
        Assert.Equal(1f, window.spriteRenderer.color.a);
        Play.Seconds(0.5f);
        Assert.Equal(0.25f, window.spriteRenderer.color.a, 2);
        // Pause holds the alpha at 0.25 through a further second.
        window.Pause();
        Play.Seconds(1f);
        Assert.Equal(0.25f, window.spriteRenderer.color.a, 2);
        // Rerun forward over 0.5 s, the animation ends at the curve's final 0.5 alpha, calls its
        // callback and disables the object because disableObjectAtEnd is set.
        window.Animate(0.5f, true, () => done = true);
        Play.Seconds(0.6f);
        Assert.True(done);
        Assert.Equal(0.5f, window.spriteRenderer.color.a, 3);
        Assert.False(window.gameObject.activeSelf);

        // Scene20 fades several holders at once through one alpha animation.
        var a = new GameObject("a").AddComponent<SpriteRendererColorHolder>();
        a.spriteRenderer = a.gameObject.AddComponent<SpriteRenderer>();
        var b = new GameObject("b").AddComponent<SpriteRendererColorHolder>();
        b.spriteRenderer = b.gameObject.AddComponent<SpriteRenderer>();
        var fadeOut = new GameObject("fadeOut").AddComponent<AlphaColorAnimation>();
        fadeOut.animationTime = 1f;
        fadeOut.fromAlpha = 1f;
        fadeOut.toAlpha = 0f;
        // MultipleObjectsColorHolder passes one alpha to both holders, so a single animation fades
        // a and b together: 0.5 halfway and 0 at the end.
        fadeOut.colorHolder = new MultipleObjectsColorHolder(a, b);
        bool faded = false;
        fadeOut.Animate(() => faded = true);
        Play.Seconds(0.5f);
        Assert.Equal(0.5f, b.spriteRenderer.color.a, 2);
        Play.Seconds(0.6f);
        Assert.True(faded);
        Assert.Equal(0f, a.spriteRenderer.color.a, 3);
    }

    [Fact]
    public void TextMeshFade_AutoStartsAfterItsDelay_AndPingPongsWithAnEndCallbackEachCycle()
    {
        EngineHost.Reset();
        var go = new GameObject("hint");
        go.SetActive(false);
        var text = go.AddComponent<TextMesh>();
        var fade = go.AddComponent<TextMeshColorAnimation>();
        fade.fromColor = Clear;
        fade.toColor = Color.white;
        fade.animationTime = 1f;
        // A randomization range of 0 to 0 keeps each cycle at exactly one second.
        fade.randomizeAnimationTimeBy = new RandomFloat(0, 0);
        fade.animationType = TextMeshColorAnimation.EAnimationType.PING_PONG;
        fade.autoStart = true;
        fade.startDelay = 0.5f;
        int ends = 0;
        fade.AddOnAnimationEndCallback(() => ends++);
        // Activation starts the animation by itself. The red set afterwards survives 0.4 s, so
        // nothing is written during the 0.5 s delay.
        go.SetActive(true);
        text.color = new Color(1, 0, 0, 1);
        Play.Seconds(0.4f);
        Assert.Equal(new Color(1, 0, 0, 1), text.color);
        // The delay plus one full forward cycle is 1.5 s; the extra frame makes sure the cycle end
        // has been processed, firing the first end callback.
        Play.Seconds(1.1f + Play.DT);
        Assert.Equal(1, ends);
        Play.Seconds(0.25f);
        // A quarter second into the backward cycle the alpha is near 0.75; the range allows for
        // the extra frame.
        Assert.InRange(text.color.a, 0.6f, 0.8f);
        Play.Seconds(0.75f);
        // The next 0.75 s completes the way back, giving a second end callback with alpha near 0.
        Assert.Equal(2, ends);
        Assert.True(text.color.a < 0.2f);
    }

    [Fact]
    public void TweenPosition_OnceLoopAndPingPong_DisablesAtEndOfAOnceRun_BackwardStartsAtToPos()
    {
        EngineHost.Reset();
        // Builds an inactive tween from x = 0 to x = 10 over exactly one second, sets its
        // animation type and then activates it.
        TweenPosition Tween(TweenPosition.EAnimationType type)
        {
            var go = new GameObject("menu");
            go.SetActive(false);
            var tween = go.AddComponent<TweenPosition>();
            tween.fromPos = Vector3.zero;
            tween.toPos = new Vector3(10, 0, 0);
            tween.animationTime = 1f;
            tween.randomizeAnimationTimeBy = new RandomFloat(0, 0);
            tween.animationType = type;
            go.SetActive(true);
            return tween;
        }
        TweenPosition once = Tween(TweenPosition.EAnimationType.ONCE);
        once.disableObjectAtEnd = true;
        TweenPosition loop = Tween(TweenPosition.EAnimationType.LOOP);
        TweenPosition pingPong = Tween(TweenPosition.EAnimationType.PING_PONG);
        int ends = 0;
        once.RegisterCallbackOnAnimationEnd(() => ends++);
        once.Animate(true);
        loop.Animate();
        pingPong.Animate();
        // At 0.5 s the once tween is at x = 5. By 1.25 s it has stopped at 10, called its end
        // callback and disabled itself. By then the loop has wrapped to about 2.5, and the
        // ping-pong has turned back to about 7.5.
        Play.Seconds(0.5f);
        Assert.Equal(5f, once.transform.localPosition.x, 1);
        Play.Seconds(0.75f);
        Assert.Equal(1, ends);
        Assert.Equal(10f, once.transform.localPosition.x, 3);
        Assert.False(once.gameObject.activeSelf);
        Assert.InRange(loop.transform.localPosition.x, 2f, 3f);
        Assert.InRange(pingPong.transform.localPosition.x, 7f, 8f);

        // The debug menu hides by running backward: it must not show fromPos for a frame first.
        once.Animate(false);
        Assert.True(once.gameObject.activeSelf);
        Assert.Equal(10f, once.transform.localPosition.x);
        Play.Seconds(0.5f);
        Assert.InRange(once.transform.localPosition.x, 4.5f, 5.5f);
    }

    [Fact]
    public void Logo_FadesIn_LoadsScene1Additively_WaitsASecond_FadesOutAndIsDestroyed()
    {
        EngineHost.Reset();
        var logo = new GameObject("Logo");
        logo.SetActive(false);
        var listener = logo.AddComponent<AudioListener>();
        var script = logo.AddComponent<LogoScript>();
        // The logo object carries its own AudioListener and two half-second sprite fades built by
        // SpriteFade.
        script.audioListener = listener;
        script.logoColorAnimation = SpriteFade(logo.transform, 0.5f);
        script.logoWindowsColorAnim = SpriteFade(logo.transform, 0.5f);
        GameObject menu = null;
        // Loading scene 1 through EngineHost creates the Scene1 object, so menu becomes non-null
        // once the script loads that scene.
        EngineHost.RegisterScene(1, () => menu = new GameObject("Scene1"));
        logo.SetActive(true);
        SpriteRenderer sprite = script.logoColorAnimation.spriteRenderer;
        // The logo starts fully transparent. One second in it is about half faded in, and scene 1
        // is not loaded yet.
        Assert.Equal(0f, sprite.color.a);
        Play.Seconds(1f);
        Assert.Equal(0.5f, sprite.color.a, 1);
        Assert.Null(menu);
        // By 2.1 s scene 1 has been loaded and the logo's AudioListener destroyed.
        Play.Seconds(1.1f);
        Assert.NotNull(menu);
        Assert.True(listener == null);
        // At 2.9 s the logo is fully shown. Half a second later the logo object has been
        // destroyed, while the loaded scene's object remains.
        Play.Seconds(0.8f);
        Assert.Equal(1f, sprite.color.a);
        Play.Seconds(0.5f);
        Assert.True(logo == null);
        Assert.False(menu == null);
    }

    [Fact]
    public void ThankForPlaying_FadesSkeletonsAndSprites_ThenHidesThemAndShowsTheBubble()
    {
        EngineHost.Reset();
        var skeletons = new GameObject("skeletons");
        var hero = Play.Skeleton(new GameObject("hero"));
        hero.transform.SetParent(skeletons.transform);
        SpriteColorAnimation window = SpriteFade(skeletons.transform, 1f);
        window.Animate(1f, true);
        var bubbleGo = new GameObject("bubble");
        bubbleGo.AddComponent<MeshRenderer>();
        Play.Skeleton(bubbleGo, Play.Data(0.5f, "fade_in", "idle"));
        var go = new GameObject("thanks");
        go.SetActive(false);
        var thanks = go.AddComponent<ShowThankForPlaying>();
        thanks.skeletonsParent = skeletons.transform;
        thanks.thankYouBubble = bubbleGo.AddComponent<SpeechBubbleController>();
        thanks.alphaFadeTime = 1f;
        // alphaFadeCurve falls linearly from 1 to 0 over alphaFadeTime and drives both the hero's
        // skeleton and the sprites under skeletonsParent, so both read 0.5 at 0.5 s.
        thanks.alphaFadeCurve = AnimationCurve.Linear(0, 1, 1, 0);
        go.SetActive(true);
        // One frame lets the script start before Activate is called.
        Play.Frames(1);

        thanks.Activate();
        Play.Seconds(0.5f);
        Assert.Equal(0.5f, hero.skeleton.a, 1);
        Assert.Equal(0.5f, window.spriteRenderer.color.a, 1);
        // After the full second the skeletons parent is deactivated and the bubble plays fade_in;
        // 0.6 s later it has moved on to idle.
        Play.Seconds(0.6f);
        Assert.False(skeletons.activeSelf);
        Assert.Equal("fade_in", thanks.thankYouBubble.animationState.GetCurrent(0).animation.name);
        Play.Seconds(0.6f);
        Assert.Equal("idle", thanks.thankYouBubble.animationState.GetCurrent(0).animation.name);
    }

    [Fact]
    public void SmallSceneHelpers_RotateToggleSetPositionDisableAndKeep()
    {
        EngineHost.Reset();
        var go = new GameObject("star");
        go.SetActive(false);
        var rotate = go.AddComponent<RotateObject>();
        // Equal ends of the range give exactly 90 degrees a second, and the check accepts a
        // quarter turn in either direction.
        rotate.speedRange = new FloatRange(90, 90);
        var toggle = go.AddComponent<ToggleObject>();
        var set = go.AddComponent<SetPosition>();
        set.position = new Vector3(1, 2, 3);
        set.assignOnlyZ = true;
        go.AddComponent<DontDestroyOnLoad>();
        go.SetActive(true);
        float start = go.transform.localEulerAngles.z;
        Play.Seconds(1f);
        float turned = (go.transform.localEulerAngles.z - start + 360f) % 360f;
        Assert.True(Mathf.Abs(turned - 90f) < 1f || Mathf.Abs(turned - 270f) < 1f, "turned " + turned);

        go.transform.localPosition = new Vector3(5, 5, 0);
        // With assignOnlyZ set, only z is taken from position, so (5, 5, 0) becomes (5, 5, 3).
        // Without it the full (1, 2, 3) is assigned.
        set.AssignLocalPosition();
        Assert.Equal(new Vector3(5, 5, 3), go.transform.localPosition);
        set.assignOnlyZ = false;
        set.AssignLocalPosition();
        Assert.Equal(new Vector3(1, 2, 3), go.transform.localPosition);

        toggle.DisableGameobject();
        Assert.False(go.activeSelf);
        toggle.ActivateGameobject();
        Assert.True(go.activeSelf);

        EngineHost.RegisterScene(2, () => { });
        var sceneObject = new GameObject("scene object");
        // Loading scene 2 destroys the plain object within a frame, while the object carrying
        // DontDestroyOnLoad survives.
        UnityEngine.SceneManagement.SceneManager.LoadScene(2);
        Play.Frames(1);
        Assert.True(sceneObject == null);
        Assert.False(go == null);

        var rocks = new GameObject("rocks");
        var disabler = new GameObject("disabler").AddComponent<ObjectsDisabler>();
        disabler.objectsToDisableData = new[] { new ObjectsDisabler.ObjToDisableData { scenarionState = "FALL", objects = new[] { rocks } } };
        // Only the entry whose scenarionState matches disables its objects: START leaves the rocks
        // alone, and FALL switches them off.
        disabler.DisableObjectsForGivenScenarioPart("START");
        Assert.True(rocks.activeSelf);
        disabler.DisableObjectsForGivenScenarioPart("FALL");
        Assert.False(rocks.activeSelf);
        rocks.SetActive(true);
        // A second FALL call leaves the re-enabled rocks active, so an entry does not switch its
        // objects off again.
        disabler.DisableObjectsForGivenScenarioPart("FALL");
        Assert.True(rocks.activeSelf);
    }
}
