/*
 * Static helpers that draw debug lines for a rectangle outline or a four-armed cross, each line
 * lasting duration seconds.
 */
using UnityEngine;

public class DebugUtilities
{
    /// <summary>
    /// Draws the top, bottom, left and right edges in the XY plane; the Vector2 points get z = 0.
    /// </summary>
    public static void DrawRect(Rect rect, Color color, float duration = 1) {
        Debug.DrawLine(new Vector2(rect.xMin, rect.yMax), new Vector2(rect.xMax, rect.yMax), color, duration);
        Debug.DrawLine(new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMax, rect.yMin), color, duration);
        Debug.DrawLine(new Vector2(rect.xMin, rect.yMax), new Vector2(rect.xMin, rect.yMin), color, duration);
        Debug.DrawLine(new Vector2(rect.xMax, rect.yMax), new Vector2(rect.xMax, rect.yMin), color, duration);
    }

    /// <summary>
    /// Each arm runs lineLength from the point, so the defaults give a cross 100 units across.
    /// </summary>
    public static void DrawDebugCrossAtPoint(Vector3 point, Color color, float duration = 1, float lineLength = 50)
    {
        Debug.DrawLine(point, point + Vector3.up * lineLength, color, duration);
        Debug.DrawLine(point, point + -Vector3.up * lineLength, color, duration);
        Debug.DrawLine(point, point + Vector3.left * lineLength, color, duration);
        Debug.DrawLine(point, point + Vector3.right * lineLength, color, duration);
    }

     public static void DrawDebugCrossAtPoint(Vector3 point, Color color,Vector2 size, float duration = 1)
    {
        // Halving makes size the full width and height of the cross: size (10, 4) gives horizontal
        // arms of 5 and vertical arms of 2.
        size /=2;
        Debug.DrawLine(point, point + Vector3.up * size.y, color, duration);
        Debug.DrawLine(point, point + -Vector3.up * size.y, color, duration);
        Debug.DrawLine(point, point + Vector3.left * size.x, color, duration);
        Debug.DrawLine(point, point + Vector3.right * size.x, color, duration);
    }
}
