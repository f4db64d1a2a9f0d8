// Stand-in for the Unity engine's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode):
// a scene is what the host registered for a build index (EngineHost.RegisterScene); LoadScene builds it
// on the next frame and then raises sceneLoaded.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get { return "Scene" + buildIndex; } }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings { get { return EngineHost.scenes.Count == 0 ? 0 : EngineHost.scenes.Keys.Max() + 1; } }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            EngineHost.RunNextFrame(() =>
            {
                var scene = new Scene { buildIndex = sceneBuildIndex };
                if (mode == LoadSceneMode.Single) EngineHost.UnloadScene();
                if (EngineHost.scenes.TryGetValue(sceneBuildIndex, out System.Action create)) create();
                if (sceneLoaded != null) sceneLoaded(scene, mode);
            });
        }

        internal static void ResetState()
        {
            sceneLoaded = null;
        }
    }
}
