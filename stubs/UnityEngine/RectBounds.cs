// Stand-in for the Unity engine's Rect and Bounds (UnityEngine): an axis-aligned rectangle and an
// axis-aligned box given by centre and size.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        /// <summary>
        /// These four give the lower and higher edge even when width or height is negative, unlike
        /// Unity, where xMin and yMin are x and y and xMax and yMax are x + width and y + height.
        /// </summary>
        public float xMin { get { return Math.Min(x, x + width); } }
        public float xMax { get { return Math.Max(x, x + width); } }
        public float yMin { get { return Math.Min(y, y + height); } }
        public float yMax { get { return Math.Max(y, y + height); } }

        public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
    }

    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public bool Intersects(Bounds other)
        {
            Vector3 a0 = min, a1 = max, b0 = other.min, b1 = other.max;
            return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
        }

        public override string ToString() { return string.Format("Center: {0}, Extents: {1}", center, extents); }
    }
}
