/*
 * Draws magenta outlines of this object's EdgeCollider2D and BoxCollider2D as gizmos, in edit mode
 * too. Points and corners are shifted by the transform position only, so rotation and scale are
 * not applied.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShowColliders : MonoBehaviour {

	void OnDrawGizmos(){
		var drawEdgeCollider = GetComponent<EdgeCollider2D> ();
		var drawBoxCollider = GetComponent<BoxCollider2D> ();
		Transform t = GetComponent<Transform>();

		if(drawEdgeCollider != null) {
			var index = 0;
			foreach (var point in drawEdgeCollider.points) {
				// The last point has no successor, so n points draw n − 1 segments.
				if (index != drawEdgeCollider.points.Length - 1) {
					Vector3 p1 = new Vector3 (point.x + t.position.x, point.y + t.position.y, 0);
					Vector3 p2 = new Vector3 (drawEdgeCollider.points [index + 1].x + t.position.x, drawEdgeCollider.points [index + 1].y + t.position.y, 0);

					Gizmos.color = Color.magenta;
					Gizmos.DrawLine (p1, p2);
					index++;
				}
			}
		}

		if (drawBoxCollider != null) {
			float xOffset = drawBoxCollider.offset.x;
			float yOffset = drawBoxCollider.offset.y;
			// Each corner is the position plus the offset plus or minus half the size, e.g. size
			// 2×1 at the origin gives x ±1 and y ±0.5.
			Vector3 leftTop = new Vector3 (t.position.x - drawBoxCollider.size.x / 2 + xOffset, t.position.y + drawBoxCollider.size.y / 2 + yOffset, t.position.z);
			Vector3 leftBottom = new Vector3 (t.position.x - drawBoxCollider.size.x / 2 + xOffset, t.position.y - drawBoxCollider.size.y / 2 + yOffset, t.position.z);
			Vector3 rightBottom = new Vector3 (t.position.x + drawBoxCollider.size.x / 2 + xOffset, t.position.y - drawBoxCollider.size.y / 2 + yOffset, t.position.z);
			Vector3 rightTop = new Vector3 (t.position.x + drawBoxCollider.size.x / 2 + xOffset, t.position.y + drawBoxCollider.size.y / 2 + yOffset, t.position.z);

			Gizmos.color = Color.magenta;
			Gizmos.DrawLine (leftTop, leftBottom);
			Gizmos.DrawLine (leftBottom, rightBottom);
			Gizmos.DrawLine (rightBottom, rightTop);
			Gizmos.DrawLine (rightTop, leftTop);
		}
	}
}
