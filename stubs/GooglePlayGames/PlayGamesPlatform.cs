// Stand-in for the Play Games plugin (GooglePlayGames): PlayGamesPlatform and
// PlayGamesClientConfiguration.Builder. The configuration and the activation are only kept.
namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    public class PlayGamesPlatform
    {
        internal static PlayGamesClientConfiguration configuration;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
            configuration = config;
        }

        /// <summary>
        /// This only creates the shared instance. The plugin's Activate also makes it the active
        /// Social platform, which never happens here.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            if (Instance == null)
            {
                Instance = new PlayGamesPlatform();
            }
            return Instance;
        }

        internal static void Reset()
        {
            configuration = null;
            DebugLogEnabled = false;
            Instance = null;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
