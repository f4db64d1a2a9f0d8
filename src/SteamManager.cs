using UnityEngine;
using Steamworks;

/// <summary>
/// This is needed to respect Valve's SteamAPI restrictions. It makes sure the SteamAPI works even if
/// Steam isn't started before the game is and automatically restarts with Steam if necessary.
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;
    private static bool s_EverInialized = false;

    private bool m_bInitialized = false;
    private Steamworks.SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

    public static bool Initialized
    {
        get
        {
            // False when there is no instance, including after OnDestroy clears it.
            return s_instance == null ? false : s_instance.m_bInitialized;
        }
    }

    private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
    {
        UnityEngine.Debug.LogWarning(pchDebugText);
    }

    public static void Init()
    {
        if (s_instance == null)
        {
            GameObject go = new GameObject("SteamManager");
            // _Init runs directly after AddComponent, so it does not wait for Awake.
            go.AddComponent<SteamManager>()._Init();
        }
        else
        {
            s_instance._Init();
        }
    }

    private void _Init()
    {
        // A second component destroys its own GameObject so only one manager runs.
        if (s_instance != null && s_instance != this)
        {
            Destroy(gameObject);
            return;
        }

        if (s_EverInialized)
        {
            // This is almost always an error.
            // The most common case of this happening is when SteamManager gets destroyed,
            // because of Application.Quit(), and then some Steamworks code in some other OnDestroy gets called afterwards,
            // creating a new SteamManager, which you then have to shutdown as well.
            // Any Steamworks calls after Shutdown will assert in the console about `SteamAPI_ShutdownCalled`.
            UnityEngine.Debug.Log("Tried to Initialize the SteamAPI twice in one session!");
            return;
        }

        s_instance = this;
        DontDestroyOnLoad(gameObject);

        if (!Packsize.Test())
        {
            Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
        }

        if (!DllCheck.Test())
        {
            Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
        }

        try
        {
            // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
            // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
            // Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
            // remove steam_appid.txt from the game depot.
            if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid))
            {
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        {
            // We catch this exception here, as it will be the first occurence of it.
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

            Application.Quit();
            return;
        }

        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        // Valve's documentation for this is located here:
        // http://partner.steamgames.com/documentation/bootstrap_error
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

            return;
        }

        // Set up our callback to receive warning messages from Steam.
        // You must launch with "-debug_steamapi" in the launch args to receive warnings.
        if (m_SteamAPIWarningMessageHook == null)
        {
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
        }

        // Set only after a successful init, so a failed init can be attempted again.
        s_EverInialized = true;
    }

    // This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
    void OnDestroy()
    {
        // Only the registered instance shuts down the API, so destroyed duplicates leave it
        // running.
        if (s_instance != this)
        {
            return;
        }

        s_instance = null;

        // Shutdown is skipped when SteamAPI.Init failed.
        if (!m_bInitialized)
        {
            return;
        }

        SteamAPI.Shutdown();

        UnityEngine.Debug.Log("SteamAPI.Shutdown");
    }

    void Update()
    {
        // RunCallbacks is only valid after a successful SteamAPI.Init.
        if (!m_bInitialized)
        {
            return;
        }

        // Run Steam client callbacks
        SteamAPI.RunCallbacks();
    }

    /// <summary>
    /// Intentionally does nothing; calls have no effect.
    /// </summary>
    public static void UnlockAchievement(string achievementID)
    {
    }
}
