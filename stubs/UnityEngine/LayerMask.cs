// Stand-in for the Unity engine's LayerMask (UnityEngine). The engine's built-in layers keep their
// numbers; the project's own layer names (set in the editor, not in the repo) get the next free user
// layer from 8 on when first asked for, so a name always maps to the same layer until EngineHost.Reset.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>();

        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
            }
            if (string.IsNullOrEmpty(layerName))
                return -1;
            int layer;
            if (!layers.TryGetValue(layerName, out layer))
            {
                if (layers.Count >= 24)
                    return -1;
                layer = 8 + layers.Count;
                layers[layerName] = layer;
            }
            return layer;
        }

        internal static void ResetLayers() { layers.Clear(); }
    }
}
