/*
 * Keeps the player's progress in static properties backed by PlayerPrefs: the unlocked chapter
 * count, the last played chapter, the selected language, and an achievement record stored as JSON.
 * Init loads the cached values, and each setter updates the cache and the stored key together.
 * Readers can therefore use the properties instead of querying PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class SavedData
{
    private static bool inited;

    private const string LANGUAGE_KEY = "LANGUAGE";

    private const string UNLOCKED_CHAPTER_KEY = "CHAPTER";
    private const string CURRENT_CHAPTER_KEY = "CURRENT_CHAPTER";

    private const string CURIOS_ACHIEVEMENT_DATA_KEY = "CURIOUS_ACH";

	#region Accessors
	public static int unlockedChaptersNumber { get; private set; }
	public static int lastPlayedChapter { get; private set; }
    public static int languageSelected { get; private set; }
    #endregion

    public static void Init()
	{
        if (inited)
        {
            return;
        }
        inited = false;

		// Defaults when nothing is stored: chapter 1 unlocked and last played, with English as the
		// language.
		unlockedChaptersNumber = PlayerPrefs.GetInt(UNLOCKED_CHAPTER_KEY, 1);
		lastPlayedChapter = PlayerPrefs.GetInt(CURRENT_CHAPTER_KEY, 1);

        languageSelected = PlayerPrefs.GetInt(LANGUAGE_KEY, (int)SystemLanguage.English);
	}

	public static void SetLanguage(SystemLanguage newLanguage)
    {
        languageSelected = (int)newLanguage;

        PlayerPrefs.SetInt(LANGUAGE_KEY, (int)newLanguage);
    }

    public static void SetCurrentChapter(int newChapter)
	{
		lastPlayedChapter = newChapter;
        PlayerPrefs.SetInt(CURRENT_CHAPTER_KEY, lastPlayedChapter);

		// The unlocked count only grows: with 3 unlocked, SetCurrentChapter(5) raises it to 5, and
		// a later SetCurrentChapter(2) changes only the last played chapter.
		if (lastPlayedChapter > unlockedChaptersNumber)
		{
			unlockedChaptersNumber = newChapter;
			PlayerPrefs.SetInt(UNLOCKED_CHAPTER_KEY, unlockedChaptersNumber);
		}
	}

    public static void SaveAchievemntData(AchievementData achievementData)
    {
        PlayerPrefs.SetString(CURIOS_ACHIEVEMENT_DATA_KEY, JsonUtility.ToJson(achievementData));
    }

    /// <summary>
    /// Returns null when no record has been saved, so callers must handle null.
    /// </summary>
    public static AchievementData GetAchievementData()
    {
        AchievementData achievementData = null;
        string json = PlayerPrefs.GetString(CURIOS_ACHIEVEMENT_DATA_KEY, string.Empty);

        if(!string.IsNullOrEmpty(json))
        {
            achievementData = JsonUtility.FromJson<AchievementData>(json);
        }
        return achievementData;
    }
}

/// <summary>
/// The fields are private but marked SerializeField, so JsonUtility writes and reads them.
/// </summary>
[System.Serializable]
public class AchievementData
{
    [SerializeField]
    private int partsNumberToUnlockAchievement;
    [SerializeField]
    private List<string> completedParts;
    [SerializeField]
    private bool unlocked;

    public AchievementData(int partsNumberToUnlockAchievement)
    {
        this.partsNumberToUnlockAchievement = partsNumberToUnlockAchievement;
        completedParts = new List<string>(partsNumberToUnlockAchievement);
    }

    public bool isUnlocked
    {
        get { return unlocked; }
    }

    /// <summary>
    /// Counts distinct part names and returns true only on the call whose new part makes the count
    /// equal the target. With a target of 3, parts a, b, a, c return false, false, false, true.
    /// Repeats and any later parts return false, and unlocked stays true.
    /// </summary>
    public bool EvaluateAchievement(string partName)
    {
        if(!completedParts.Contains(partName))
        {
            completedParts.Add(partName);
            if(completedParts.Count == partsNumberToUnlockAchievement)
            {
                unlocked = true;
                return true;
            }
        }
        return false;
    }
}
