// Stand-in for the Unity engine's renderers (UnityEngine): Renderer, SpriteRenderer, MeshRenderer,
// TextMesh, Material and Sprite. Nothing is drawn; they keep the values the scripts set and read.
// Renderer.bounds is the world box of the sprite's bounds (a zero box at the object for a mesh).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            foreach (var pair in source.vectors) vectors[pair.Key] = pair.Value;
        }

        public Color color
        {
            get { Vector4 v; return vectors.TryGetValue("_Color", out v) ? (Color)v : Color.white; }
            set { vectors["_Color"] = value; }
        }

        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public Vector4 GetVector(string name) { Vector4 v; return vectors.TryGetValue(name, out v) ? v : new Vector4(); }
    }

    public class Sprite : Object
    {
        // A one-unit square about its pivot unless set.
        public Bounds bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
    }

    public class Renderer : Component
    {
        bool enabledValue = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        Material shared;

        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }

        public Material sharedMaterial
        {
            get { return shared ?? (shared = new Material { name = "Default-Material" }); }
            set { shared = value; }
        }

        // The first read gives the renderer its own copy, as in the engine.
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    shared = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    ownMaterial = true;
                }
                return shared;
            }
            set { shared = value; ownMaterial = true; }
        }
        bool ownMaterial;

        internal virtual Bounds localBounds { get { return new Bounds(); } }

        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                Vector3 e = local.extents, c = local.center;
                float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
                // This stub transforms only the four corners in the xy plane and gives the box
                // zero depth at the object's z. Unity's world box encloses the whole transformed
                // box, so a sprite turned about x or y gets depth there.
                for (int i = 0; i < 4; i++)
                {
                    Vector3 p = transform.TransformPoint(new Vector3(c.x + (i % 2 == 0 ? -e.x : e.x), c.y + (i < 2 ? -e.y : e.y), c.z));
                    minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
                    minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
                }
                return new Bounds(new Vector3((minX + maxX) / 2f, (minY + maxY) / 2f, transform.position.z), new Vector3(maxX - minX, maxY - minY, 0f));
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        internal override Bounds localBounds { get { return sprite != null ? sprite.bounds : new Bounds(); } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }
}
