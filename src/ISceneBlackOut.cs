using System;

/// <summary>
/// The screen blackout used between scenes. Animate with forward fades to black and then calls
/// back; forward false fades back in. Animate() fades back in after a cover.
/// </summary>
public interface ISceneBlackOut
{
    float getAnimationTime { get; }
    void Animate(Action onComplete, bool forward = true, bool disableObjectAtEnd = false);
    void Animate();
}
