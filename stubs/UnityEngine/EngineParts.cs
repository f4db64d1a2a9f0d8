// Stand-in for the Unity engine (UnityEngine): EngineHost.Reset's part for the values and components
// of this folder's own files (listener volume, layer names, trigger contacts).
namespace UnityEngine
{
    public static partial class EngineHost
    {
        static partial void ResetEngineParts()
        {
            AudioListener.volume = 1f;
            LayerMask.ResetLayers();
            Physics2D.ResetContacts();
        }
    }
}
