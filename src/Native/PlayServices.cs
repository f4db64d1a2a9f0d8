/*
 * Wraps Google Play Games behind Unity's Social API. Init builds a default configuration,
 * activates the platform and starts sign-in, logging only whether sign-in succeeded.
 * UnlockAchievement does nothing unless the local user is authenticated, so calls made before
 * sign-in finishes are dropped.
 */
using Native;
using UnityEngine;

namespace Native
{
  public class PlayServices
  {
    static PlayServices instance;

    #region AchievementsIds
    /// <summary>
    /// Passed unchanged as the id argument to UnlockAchievement.
    /// </summary>
    public const string PERSISTENT_ACH_ID = "ACHIEVEMENT_ID_PERSISTENT";
    public const string RESEARCHER_ACH_ID = "ACHIEVEMENT_ID_RESEARCHER";
    public const string SLEEP_LOVER_ACH_ID = "ACHIEVEMENT_ID_SLEEP_LOVER";
    public const string A_SLY_PLAN_ACH_ID = "ACHIEVEMENT_ID_A_SLY_PLAN";
    public const string CURIOUS_ACH_ID = "ACHIEVEMENT_ID_CURIOUS";
    public const string SURVIVOR_ACH_ID = "ACHIEVEMENT_ID_SURVIVOR";
    public const string STUBBORN_ACH_ID = "ACHIEVEMENT_ID_STUBBORN";
    public const string PEACEMAKER_ACH_ID = "ACHIEVEMENT_ID_PEACEMAKER";
    #endregion

    public PlayServices()
    {
    }


    public static void Init()
    {
      instance = new PlayServices();


      var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
      // InitializeInstance runs before Activate so that the platform uses this configuration.
      GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);

      // recommended for debugging:
      GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
      // Activate the Google Play Games platform
      GooglePlayGames.PlayGamesPlatform.Activate();

      Social.localUser.Authenticate((bool success) =>
                                    {
                                      Debug.Log("Local is authenticated: " + success);
                                    });
    }
    public static void UnlockAchievement(string id)
    {
      if (Social.localUser.authenticated)
      {
        // Progress of 100 unlocks the achievement. The callback only logs the result and does not
        // retry.
        Social.ReportProgress(id, 100.0f, (bool result) =>
        {
          Debug.Log("UnlockAchievement result: "+result);
        });
      }
    }
  }
}
