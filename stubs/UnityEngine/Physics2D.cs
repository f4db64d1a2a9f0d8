// Stand-in for the Unity engine's 2D physics (UnityEngine): Physics2D, RaycastHit2D, Collider2D,
// BoxCollider2D, CircleCollider2D, EdgeCollider2D, Collider and Rigidbody2D. A raycast is a point
// query at its origin over the enabled colliders of active objects (the nearest to the camera, lowest
// z, wins); Step() sends OnTriggerEnter2D to both objects when two colliders, one of them a trigger
// and one of them with a Rigidbody2D, start to overlap. Rigidbodies move by their velocity (and
// gravity, when dynamic) in their own FixedUpdate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;

        public Transform transform
        {
            get
            {
                if (collider == null)
                    return null;
                Rigidbody2D body = collider.attachedRigidbody;
                return body != null ? body.transform : collider.transform;
            }
        }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector2 gravity = new Vector2(0f, -9.81f);

        static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return Raycast(origin, direction, distance, DefaultRaycastLayers);
        }

        /// <summary>
        /// Direction and distance are ignored in this stub. The hit is any enabled collider that
        /// contains the origin, the one with the lowest z wins, and point is the origin itself.
        /// Unity instead casts along the direction up to the distance and reports the first
        /// collider the ray meets.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Collider2D best = null;
            foreach (Collider2D collider in AllColliders())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0 || !collider.OverlapPoint(origin))
                    continue;
                if (best == null || collider.transform.position.z < best.transform.position.z)
                    best = collider;
            }
            return new RaycastHit2D { collider = best, point = best != null ? origin : Vector2.zero };
        }

        static Collider2D[] AllColliders() { return Object.FindObjectsOfType<Collider2D>(); }

        /// <summary>
        /// Only trigger entry is reported in this stub. A pair that stops overlapping is just left
        /// out of contacts, with no OnTriggerExit2D, and no OnTriggerStay2D or collision messages
        /// are ever sent, while Unity sends all of these.
        /// </summary>
        internal static void Step()
        {
            Collider2D[] all = AllColliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if (!a.isActiveAndEnabled || !b.isActiveAndEnabled || !(a.isTrigger || b.isTrigger))
                        continue;
                    if (a.attachedRigidbody == null && b.attachedRigidbody == null)
                        continue;
                    if (!a.Overlaps(b))
                        continue;
                    var pair = a.GetHashCode() < b.GetHashCode() ? (a, b) : (b, a);
                    now.Add(pair);
                    if (!contacts.Contains(pair))
                    {
                        EngineHost.SendMessageTo(a.gameObject, "OnTriggerEnter2D", b);
                        if (b && a)
                            EngineHost.SendMessageTo(b.gameObject, "OnTriggerEnter2D", a);
                    }
                }
            }
            contacts.Clear();
            contacts.UnionWith(now);
        }

        internal static void ResetContacts()
        {
            contacts.Clear();
            gravity = new Vector2(0f, -9.81f);
        }
    }

    public class Collider : Component
    {
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        public abstract Bounds bounds { get; }

        public abstract bool OverlapPoint(Vector2 point);

        // The 2D shapes meet: a circle against the other's box by its nearest point, else the boxes.
        internal bool Overlaps(Collider2D other)
        {
            CircleCollider2D circle = this as CircleCollider2D ?? other as CircleCollider2D;
            Collider2D rest = circle == this ? other : this;
            if (circle != null && rest is CircleCollider2D otherCircle)
                return Vector2.Distance(circle.worldCenter, otherCircle.worldCenter) <= circle.worldRadius + otherCircle.worldRadius;
            if (circle != null)
            {
                Bounds box = rest.bounds;
                Vector2 c = circle.worldCenter;
                Vector2 nearest = new Vector2(Mathf.Clamp(c.x, box.min.x, box.max.x), Mathf.Clamp(c.y, box.min.y, box.max.y));
                return Vector2.Distance(c, nearest) <= circle.worldRadius;
            }
            // Boxes and edges are compared by their world axis-aligned bounds, so a rotated box or
            // an edge counts as the whole box around it, while Unity tests the actual shapes.
            Bounds a = bounds, b = other.bounds;
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
        }

        // The box around the given local points, taken to world space; z is the transform's.
        internal Bounds WorldBox(params Vector2[] localPoints)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector2 local in localPoints)
            {
                Vector3 p = transform.TransformPoint(local);
                minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
                minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
            }
            return new Bounds(new Vector3((minX + maxX) / 2f, (minY + maxY) / 2f, transform.position.z), new Vector3(maxX - minX, maxY - minY, 0f));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector2 h = size / 2f;
                return WorldBox(offset + new Vector2(-h.x, -h.y), offset + new Vector2(h.x, -h.y), offset + new Vector2(h.x, h.y), offset + new Vector2(-h.x, h.y));
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return Math.Abs(local.x - offset.x) <= size.x / 2f && Math.Abs(local.y - offset.y) <= size.y / 2f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal Vector2 worldCenter { get { return transform.TransformPoint(offset); } }

        // The radius grows with the larger of the two world scales, as in the engine.
        internal float worldRadius
        {
            get
            {
                Vector2 c = worldCenter;
                float sx = Vector2.Distance(transform.TransformPoint(offset + Vector2.right), c);
                float sy = Vector2.Distance(transform.TransformPoint(offset + Vector2.up), c);
                return radius * Math.Max(sx, sy);
            }
        }

        public override Bounds bounds
        {
            get
            {
                float r = worldRadius;
                Vector2 c = worldCenter;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(2f * r, 2f * r, 0f));
            }
        }

        public override bool OverlapPoint(Vector2 point) { return Vector2.Distance(point, worldCenter) <= worldRadius; }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public override Bounds bounds
        {
            get
            {
                var local = new Vector2[points.Length];
                for (int i = 0; i < points.Length; i++)
                    local[i] = points[i] + offset;
                return WorldBox(local);
            }
        }

        /// <summary>
        /// An edge never contains a point in this stub, so a raycast never hits it, while Unity's
        /// raycasts do hit edge colliders.
        /// </summary>
        public override bool OverlapPoint(Vector2 point) { return false; }
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public bool simulated = true;
        bool moveRequested;
        Vector2 moveTarget;

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        // Moves the body to the position at the next physics step.
        public void MovePosition(Vector2 position)
        {
            moveTarget = position;
            moveRequested = true;
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
                return;
            // In Force mode the velocity changes at once, scaled by the current deltaTime, while
            // Unity collects the force and applies it over the next physics step.
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.deltaTime;
        }

        /// <summary>
        /// Does nothing, because bodies in this stub have no sleep state, while Unity wakes a
        /// sleeping body.
        /// </summary>
        public void WakeUp() { }

        /// <summary>
        /// Only MovePosition, gravity and velocity move the body in this stub, with no collision
        /// response, so bodies pass through colliders, unlike in Unity.
        /// </summary>
        void FixedUpdate()
        {
            if (!simulated)
                return;
            if (bodyType == RigidbodyType2D.Static)
            {
                velocity = Vector2.zero;
                moveRequested = false;
                return;
            }
            float dt = Time.deltaTime;
            if (moveRequested)
            {
                moveRequested = false;
                position = moveTarget;
                return;
            }
            if (bodyType == RigidbodyType2D.Dynamic)
                velocity += Physics2D.gravity * gravityScale * dt;
            if (velocity != Vector2.zero)
                position = position + velocity * dt;
        }
    }
}
