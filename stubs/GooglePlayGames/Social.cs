// Stand-in for the Unity engine's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms) as
// Play Games answers it: the local user's sign-in answers true at once, and ReportProgress keeps the
// progress reported for each id (readable through Social.reportedProgress) and answers true.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly LocalUser user = new LocalUser();
        private static readonly Dictionary<string, double> progress = new Dictionary<string, double>();

        public static ILocalUser localUser { get { return user; } }

        /// <summary>Not the engine's API: the last progress reported for each id, for tests.</summary>
        public static IReadOnlyDictionary<string, double> reportedProgress { get { return progress; } }

        public static void ReportProgress(string achievementID, double progressValue, Action<bool> callback)
        {
            progress[achievementID] = progressValue;
            if (callback != null)
            {
                callback(true);
            }
        }

        internal static void Reset()
        {
            user.authenticated = false;
            progress.Clear();
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                if (callback != null)
                {
                    callback(true);
                }
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// <summary>Only the namespace is imported by the game (MainMenuController); nothing in it is called.</summary>
    public class GameCenterPlatform
    {
    }
}
