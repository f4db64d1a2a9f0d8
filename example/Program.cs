using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Plays the engine's part for the game's first scene: the saved PlayerPrefs file, the scene's
/// GameInit object with its serialized references, and the frame loop.
/// </summary>
public static class Program
{
    const string PLAYER_PREFS_FILE = "PlayerPrefs.json";

    public static void Main()
    {
        EngineHost.SetPlayerPrefsFile(PLAYER_PREFS_FILE);

        // The scene's object is built inactive and its fields set before Awake runs, as loading a scene does.
        var go = new GameObject("GameInit");
        go.SetActive(false);
        GameInit gameInit = go.AddComponent<GameInit>();
        Set(gameInit, "firstSceneController", go.AddComponent<GameController>());
        Set(gameInit, "chaptersLoadingManger", go.AddComponent<ChaptersManager>());
        go.SetActive(true);

        for (int i = 0; i < 3 * 30; i++)
            EngineHost.Frame(1f / 30f);

        Console.WriteLine("Unlocked chapter: " + SavedData.unlockedChaptersNumber);
        Console.WriteLine("Last played chapter: " + SavedData.lastPlayedChapter);
        Console.WriteLine("Language: " + (SystemLanguage)SavedData.languageSelected);
        Console.WriteLine("Full version purchased: " + IAPController.instance.isFullVersionPurchased);
        Console.WriteLine("Signed in: " + Social.localUser.authenticated);
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
