// Not a stand-in for any library: the host's reset of the service stand-ins' static state (store,
// Play Games, Social), called by EngineHost.Reset(). Steam keeps no state here.
using GooglePlayGames;
using UnityEngine.Purchasing;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static partial void ResetServices()
        {
            StoreStandIn.Reset();
            Social.Reset();
            PlayGamesPlatform.Reset();
        }
    }
}
