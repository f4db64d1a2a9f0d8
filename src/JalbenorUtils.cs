/*
 * Static helpers for 2D scene work. They cover point raycasts under the mouse, in-place edits of
 * Transform position and scale components, flipping and offsetting Spine bones by name, and vector
 * math for signed angles, rotation and segment intersections. The mouse raycasts share a lazily
 * cached main camera. Rectangle intersection runs the segment–segment test once per edge, and that
 * test uses IsPointOnLine on each axis to keep the hit inside both segments.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;
using Spine.Unity;

public class JalbenorUtils
{
    /// <summary>
    /// This is filled on first access and read again from Camera.main whenever it compares equal to
    /// null, which in Unity also covers a destroyed camera.
    /// </summary>
    private static Camera cachedMainCamera;

    public static Camera mainCamera
    {
        get
        {
            if (cachedMainCamera == null)
            {
                cachedMainCamera = Camera.main;
            }
            return cachedMainCamera;
        }

    }

    public static RaycastHit2D Raycast2D(Vector2 point)
    {
        // With a zero direction and zero distance, the raycast becomes a point query that returns
        // whichever collider overlaps the point, if any.
        return Physics2D.Raycast(point, Vector2.zero, 0f);
    }

    public static RaycastHit2D Raycast2D(Camera camera)
    {
        // ScreenToWorldPoint returns a Vector3, and the cast drops z, so only x and y reach the
        // point query.
        return Raycast2D((Vector2)camera.ScreenToWorldPoint(Input.mousePosition));
    }

    public static RaycastHit2D Raycast2D(int layer)
    {
        // The int is passed as the layer-mask argument, so it is read as bits: to hit only layer
        // 8, pass 1 << 8 (256).
        return Physics2D.Raycast(mainCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 0f, layer);
    }

    public static RaycastHit2D Raycast2D()
    {
        return Raycast2D(mainCamera);
    }

    public static void Set2DPosition(Transform transf, Vector2 pos)
    {
        // Vector3 is a struct, so the position is copied, edited and assigned back. The z value is
        // kept.
        Vector3 locPos = transf.localPosition;
        locPos.x = pos.x;
        locPos.y = pos.y;
        transf.localPosition = locPos;
    }

    public static void SetZLocalPos(Transform transf, float z)
    {
        Vector3 locPos = transf.localPosition;
        locPos.z = z;
        transf.localPosition = locPos;
    }

    public static void SetZWorldPos(Transform transf, float z)
    {
        Vector3 locPos = transf.position;
        locPos.z = z;
        transf.position = locPos;
    }

    public static void SetZWorldPos(float z, params Transform[] transforms)
    {
        Vector3 locPos;
        foreach (Transform transf in transforms)
        {
            locPos = transf.position;
            locPos.z = z;
            transf.position = locPos;
        }
    }

    public static void FlipTransformX(Transform transform)
    {
        Vector3 locScale = transform.localScale;
        locScale.x *= -1f;
        transform.localScale = locScale;
    }

    public static void FlipTransformX(Transform transform, bool positive)
    {
        Vector3 locScale = transform.localScale;
        // The positive flag picks the sign. For example, x = -2 with positive true becomes 2,
        // while 2 stays 2. An x of 0 is never changed.
        if ((locScale.x < 0f && positive) || (locScale.x > 0f && !positive))
        {
            locScale.x *= -1f;
        }
        transform.localScale = locScale;
    }

    public static void FlipBoneX(Skeleton skeleton, string boneName, bool positive)
    {
        Bone bone = GetBone(skeleton, boneName);
        // This uses the same sign rule as FlipTransformX, applied to the bone's own scaleX.
        if ((bone.scaleX < 0f && positive) || (bone.scaleX > 0f && !positive))
        {
            bone.scaleX *= -1f;
        }
    }

    public static void SetLocalXYToZero(Transform transf)
    {
        transf.localPosition = new Vector3(0f, 0f, transf.localPosition.z);
    }

    public static void OffsetBone(Skeleton skeleton, string boneName, Vector2 offset)
    {
        Bone bone = GetBone(skeleton, boneName);
        // bone.x and bone.y are local to the bone's parent, so the offset is applied in the
        // parent's space.
        bone.SetPosition(new Vector2(bone.x + offset.x, bone.y + offset.y));
    }

    public static Bone GetBone(Skeleton skeleton, string boneName)
    {
        return skeleton.FindBone(boneName);
    }

    /// <summary>
    /// Signed angle in degrees from vector1 to vector2, range -180 to 180. E.g. (1,0) to (0,1)
    /// gives 90.
    /// </summary>
    public static float GetAngleBetween(Vector2 vector1, Vector2 vector2)
    {
        // Dot and cross both carry the factor |a||b|, which cancels in Atan2, so neither vector
        // needs normalizing. A zero vector gives Atan2(0,0) = 0.
        float dot = vector1.x * vector2.x + vector1.y * vector2.y;
        float cross = vector1.x * vector2.y - vector1.y * vector2.x;
        return 180f / Mathf.PI * Mathf.Atan2(cross, dot);
    }

    public static Vector2 RotateVector2d(Vector2 vector, float degrees)
    {
        degrees *= Mathf.Deg2Rad;
        float sin = Mathf.Sin(degrees);
        float cos = Mathf.Cos(degrees);

        Vector2 resultVector = Vector2.zero;
        // This is the standard counterclockwise rotation. For example, (1,0) rotated by 90 gives
        // (cos 90, sin 90), which is about (0,1).
        resultVector.x = vector.x * cos - vector.y * sin;
        resultVector.y = vector.x * sin + vector.y * cos;
        return resultVector;
    }


    /// <summary>
    /// The segment is tested against the top, bottom, left and right edges in that order, giving 0
    /// to 4 points. A segment through a corner gets that corner from both edges meeting there,
    /// because the range test is inclusive.
    /// </summary>
    public static List<Vector2> GetIntersectionPoint(Vector2 lineStart, Vector2 lineEnd, Rect rect)
    {
        List<Vector2> result = new List<Vector2>();

        Vector2? interPoint = GetIntersectionPointBetweenTwoLines(
            lineStart, lineEnd,
            new Vector2(rect.xMin, rect.yMax), new Vector2(rect.xMax, rect.yMax));

        if (interPoint.HasValue)
        {
            result.Add(interPoint.Value);
        }

        interPoint = GetIntersectionPointBetweenTwoLines(
            lineStart, lineEnd,
            new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMax, rect.yMin));

        if (interPoint.HasValue)
        {
            result.Add(interPoint.Value);
        }

        interPoint = GetIntersectionPointBetweenTwoLines(
            lineStart, lineEnd,
            new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMin, rect.yMax));

        if (interPoint.HasValue)
        {
            result.Add(interPoint.Value);
        }

        interPoint = GetIntersectionPointBetweenTwoLines(
            lineStart, lineEnd,
            new Vector2(rect.xMax, rect.yMin), new Vector2(rect.xMax, rect.yMax));

        if (interPoint.HasValue)
        {
            result.Add(interPoint.Value);
        }

        return result;
    }

    public static Vector2? GetIntersectionPointBetweenTwoLines(Vector2 startPoint1, Vector2 endPoint1, Vector2 startPoint2, Vector2 endPoint2)
    {
        float x1 = startPoint1.x;
        float y1 = startPoint1.y;
        float x2 = endPoint1.x;
        float y2 = endPoint1.y;
        float x3 = startPoint2.x;
        float y3 = startPoint2.y;
        float x4 = endPoint2.x;
        float y4 = endPoint2.y;


        // A zero denominator means the segments are parallel or collinear, and either case returns
        // null, even when collinear segments overlap.
        float Denominator = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
        if (Denominator != 0)
        {
            // x is the crossing of the two infinite lines. It is range-checked against both
            // segments before y is computed, so a miss returns early.
            float x = ((x3 - x4) * (x1 * y2 - y1 * x2) - (x1 - x2) * (x3 * y4 - y3 * x4)) / Denominator;
            if (IsPointOnLine(x, x1, x2) == false)
            {
                return null;
            }
            if (IsPointOnLine(x, x3, x4) == false)
            {
                return null;
            }

            float y = ((y3 - y4) * (x1 * y2 - y1 * x2) - (y1 - y2) * (x3 * y4 - y3 * x4)) / Denominator;
            if (IsPointOnLine(y, y1, y2) == false)
            {
                return null;
            }
            if (IsPointOnLine(y, y3, y4) == false)
            {
                return null;
            }

            return new Vector2(x, y);
        }

        return null;
    }

    /// <summary>
    /// This checks whether point lies in the closed range between start and end in either
    /// direction. For example, point 3 with start 5 and end 1 gives true. A zero-length range
    /// accepts any value, so a vertical or horizontal segment passes on the axis where it has no
    /// extent.
    /// </summary>
    public static bool IsPointOnLine(float point, float start, float end)
    {
        if (end == start)
        {
            return true;
        }

        bool direct = end > start;
        if (direct)
        {
            if (point < start || point > end)
            {
                return false;
            }
        }

        if (!direct)
        {
            if (point > start || point < end)
            {
                return false;
            }
        }

        return true;
    }
}
