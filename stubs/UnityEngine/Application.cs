// Stand-in for the Unity engine's Application, RuntimePlatform and SystemLanguage (UnityEngine):
// a desktop player; Quit only logs.
namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }

        public static void Quit() { Debug.Log("Application.Quit"); }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { English = 10, Russian = 30 }
}
