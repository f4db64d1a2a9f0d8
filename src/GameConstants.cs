/*
 * Gathers shared string keys, tags, scene names and sound paths used across the game, plus a
 * cached zero vector.
 */
using UnityEngine;

public static class GameConstants {

    public static readonly Vector3 VECTOR3_ZERO = Vector3.zero;
    public const string SOUND_PREFS_KEY = "SOUND";
    public const string BUBBLE_OBJECT_TAG = "Bubble";

    public const string INTERACTIVE_TAG = "Interactive";

    /// <summary>
    /// readonly fixes only the array reference; its four elements can still be reassigned.
    /// </summary>
    public static readonly string[] CHAPTERS_FILES = new string[4] { string.Empty, string.Empty, string.Empty, string.Empty };
    public const string SCENE_1_4 = "Scenes1-4";
    public const string SCENE_5_9 = "Scenes5-8";
    public const string SCENE_10_17 = "Scenes 10-17";
    public const string SCENE_18_20 = "Scenes18-20";

    public const string SELECTED_MAN_PREFS_KEY = "SelectedMan";

    public const string FOOTSTEPS_SOUND_EVENT = "schagi";
    public const string STEP1_SOUND_EVENT = "schag1";
    public const string STEP2_SOUND_EVENT = "schag2";
    /// <summary>
    /// Each sound folder constant ends with a slash, so appending a clip name gives a path inside
    /// that folder.
    /// </summary>
    public const string FIRST_SCENE_SOUNDS_FOLDER = "Fly_Scene1/";
    public const string SCENE6_SOUNDS_FOLDER = "Scene6/";
    public const string CHARACTERS_SOUNDS_FOLDER = "СharactersSounds/";
    public const string FOOTSTEPS_SOUNDS_FOLDER = "Footsteps/";
    public const string SHARED_SOUNDS_FOLDER = "Shared/";

    public const string SINGLE_BUBBLE_APPEARS_SOUND = "";
}
