using UnityEngine;

/// <summary>
/// Sounds that outlive the scenario which started them.
/// </summary>
public static class SoundConstants
{
    /// <summary>
    /// The looped rocket sound, or null when none is playing.
    /// </summary>
    public static AudioSource rocketSound;
}
