/*
 * Static helpers for a 2D Unity scene: a cached main camera, point raycasts under the mouse or at
 * a screen point, reflection-based copying of same-named members between two types, transform
 * tweaks, 2D angle and rotation math, and segment intersection. GetIntersectionPoint calls
 * GetIntersectionPointBetweenTwoLines once per rectangle edge, and that method uses IsPointOnLine
 * to keep only points that lie on both segments.
 */
using UnityEngine;
using System.Reflection;
using System;
using System.Linq;
using System.Collections.Generic;

public static class Utility{
	private static Camera cachedMainCamera;

	public static Camera mainCamera
	{
		get
		{
			// Camera.main is looked up only when the cache is empty or its camera was destroyed,
			// since Unity's == reports a destroyed object as null.
			if (cachedMainCamera == null)
			{
				cachedMainCamera = Camera.main;
			}
			return cachedMainCamera;
		}
	}

	

	public static RaycastHit2D Raycast2D(Vector2 point){
		// A zero direction and zero distance make the ray a point test: it returns the collider
		// containing the point, or a hit whose collider is null.
		return Physics2D.Raycast(point,Vector2.zero,0f);
	}

	public static RaycastHit2D Raycast2D(Camera camera){
		return Raycast2D(camera.ScreenToWorldPoint(Input.mousePosition));
	}

	public static RaycastHit2D Raycast2D(int layer){
		return Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition),Vector2.zero,0f,layer);
	}

	public static RaycastHit2D Raycast2D(Camera camera, Vector2 screenPoint){
		return Physics2D.Raycast(camera.ScreenToWorldPoint(screenPoint),Vector2.zero,0f);
	}

	public static RaycastHit2D Raycast2D(){
		return Raycast2D(Camera.main);
	}

	public static void GetComponentsInChildrenExcludeCurrent<T>(T currentComponent, ref T[] result) where T : Component{
		// GetComponentsInChildren includes the component itself, so the loop removes that one
		// entry and stops, keeping every other match, including other T components on the same
		// object.
		List<T> allComponentsInChildren = new List<T>(currentComponent.GetComponentsInChildren<T>());
		for (int i = 0; i < allComponentsInChildren.Count; i++) {
			if(allComponentsInChildren[i] == currentComponent){
				allComponentsInChildren.RemoveAt (i);
				break;
			}
		}
		result = allComponentsInChildren.ToArray ();
	}

	/// <summary>
	/// For each public field of TO, copies the FROM field of the same name found with bindingFlags
	/// or, if checkProperties is set, the same-named FROM property; names with no match are
	/// skipped. The lookups use the declared generic types rather than the runtime types, and a
	/// value the target field cannot hold makes SetValue throw.
	/// </summary>
	public static void CopyAllFields<FROM, TO>(FROM source, TO target, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance, bool checkProperties = true){
		Type sourceType = typeof (FROM);
		Type targetType = typeof (TO);

		// Get the public fields defined in instance
		FieldInfo[] targetFields = targetType.GetFields ();

		foreach (var targetField in targetFields) {
			var sourceField = sourceType.GetField(targetField.Name, bindingFlags);
			if(sourceField == null){
				if(checkProperties == true){
					
					var sourceProperty = sourceType.GetProperty(targetField.Name, bindingFlags);
					if(sourceProperty != null){
						targetField.SetValue(target, sourceProperty.GetValue(source, null));	
					}
				}
			}
			else{
				targetField.SetValue(target, sourceField.GetValue(source));		
			}
		}
	}

	/// <summary>
	/// Works in the opposite direction to CopyAllFields: walks FROM's public fields and writes each
	/// one to TO's same-named field or, if checkProperties is set, to its property.
	/// </summary>
	public static void CopyAllFieldsBack<FROM, TO>(FROM source, TO target, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance, bool checkProperties = true){
		Type sourceType = typeof (FROM);
		Type targetType = typeof (TO);

		// Get the public fields defined in instance
		FieldInfo[] sourceFields = sourceType.GetFields ();
		for (int i = 0; i < sourceFields.Length; i++) {
			var targetField = targetType.GetField(sourceFields[i].Name, bindingFlags);
			if(targetField == null){
				if(checkProperties == true){
					
					var targetProperty = targetType.GetProperty(sourceFields[i].Name, bindingFlags);
					if(targetProperty != null){
						targetProperty.SetValue(target, sourceFields[i].GetValue(source), null);
					}
				}
			}
			else{

				targetField.SetValue(target, sourceFields[i].GetValue(source));		
			}
		}
	}


	public static void SetLocalXYToZero(Transform transf){
		transf.localPosition = new Vector3(0,0,transf.localPosition.z);
	}

	public static void SetZLocalPos(this Transform transf, float z){
		var pos = transf.localPosition;
		pos.z = z;
		transf.localPosition = pos;
	}

	public static void SetZAngle(Transform transf, float z){
		var angle = transf.localEulerAngles;
		angle.z = z;
		transf.localEulerAngles = angle;
	}

	/// <summary>
	/// Signed angle in degrees from vector1 to vector2, computed with Atan2 of the cross and dot
	/// products, with counterclockwise positive. Example: (1,0) to (0,1) gives dot 0 and det 1, so
	/// 90; reversed, it gives -90.
	/// </summary>
	public static float GetAngleBetween(Vector2 vector1, Vector2 vector2){
		float dot = vector1.x*vector2.x + vector1.y*vector2.y; 
		float det = vector1.x*vector2.y - vector1.y*vector2.x;
		return Mathf.Rad2Deg * Mathf.Atan2(det, dot); 
	}

	public static Quaternion GetRotationBetween(Vector2 vector1, Vector2 vector2){
		float dot = vector1.x*vector2.x + vector1.y*vector2.y; 
		float det = vector1.x*vector2.y - vector1.y*vector2.x;
		return Quaternion.Euler (0, 0, Mathf.Rad2Deg * Mathf.Atan2(det, dot));
	}

	public static Vector2 RotateVector2d(Vector2 vector, float degrees){
		degrees *= Mathf.Deg2Rad;

		float sin = Mathf.Sin(degrees);
		float cos = Mathf.Cos(degrees);
		/* Switched to right-hand for (standard)
     * coordinates system;
     * left-hand <--> minus sign
     * added Deg2Rad
		 */
		Vector2 result = Vector2.zero;
		result.x = vector.x*cos-vector.y*sin;
		result.y = vector.x*sin+vector.y*cos;
		return result;
	}

	/// <summary>
	/// Rotates only x and y about the z axis; the result's z is always 0 rather than the input's z.
	/// </summary>
	public static Vector3 RotateVector2d(Vector3 vector, float degrees){
		degrees *= Mathf.Deg2Rad;
		
		float sin = Mathf.Sin(degrees);
		float cos = Mathf.Cos(degrees);
		/* Switched to right-hand for (standard)
     * coordinates system;
     * left-hand <--> minus sign
     * added Deg2Rad
		 */
		Vector3 result = Vector3.zero;
		result.x = vector.x*cos-vector.y*sin;
		result.y = vector.x*sin+vector.y*cos;
		return result;
	}

	/// <summary>
	/// Tests the top, bottom, left and right edges in that order and collects each hit. A segment
	/// through a corner can return that corner twice, and one that touches no edge returns an empty
	/// list.
	/// </summary>
	public static List<Vector2> GetIntersectionPoint(Vector2 lineStart, Vector2 lineEnd, Rect rect){
		List<Vector2> intersectionPoints = new List<Vector2>();
		var point = GetIntersectionPointBetweenTwoLines(lineStart, lineEnd, new Vector2(rect.xMin, rect.yMax), new Vector2(rect.xMax, rect.yMax));
		if(point != null){
			intersectionPoints.Add(point.Value);
		}

		point = GetIntersectionPointBetweenTwoLines(lineStart, lineEnd, new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMax, rect.yMin));
		if(point != null){
			intersectionPoints.Add(point.Value);
		}

		point = GetIntersectionPointBetweenTwoLines(lineStart, lineEnd, new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMin, rect.yMax));
		if(point != null){
			intersectionPoints.Add(point.Value);
		}

		point = GetIntersectionPointBetweenTwoLines(lineStart, lineEnd, new Vector2(rect.xMax, rect.yMin), new Vector2(rect.xMax, rect.yMax));
		if(point != null){
			intersectionPoints.Add(point.Value);
		}

		return intersectionPoints;
	}

	public static Vector2? GetIntersectionPointBetweenTwoLines(Vector2 startPoint1, Vector2 endPoint1, Vector2 startPoint2, Vector2 endPoint2){
		float x1,x2,x3,x4,y1,y2,y3,y4;
		x1 = startPoint1.x;
		y1 = startPoint1.y;
		x2 = endPoint1.x;
		y2 = endPoint1.y;
		x3 = startPoint2.x;
		y3 = startPoint2.y;
		x4 = endPoint2.x;
		y4 = endPoint2.y;
		
		// A zero determinant means the lines are parallel or collinear, which returns null even
		// when collinear segments overlap.
		float det = (x1-x2)*(y3-y4)-(y1-y2)*(x3-x4);
		if (det != 0)
		{
			float rx = ((x3-x4)*(x1*y2-y1*x2)-(x1-x2)*(x3*y4-y3*x4))/det;
			// The crossing of the two infinite lines is kept only if its coordinates fall within
			// both segments' x and y ranges.
			if(IsPointOnLine(rx, x1, x2) == false || IsPointOnLine(rx, x3, x4) == false){
				return null;
			}
			float ry = ((y3-y4)*(x1*y2-y1*x2)-(y1-y2)*(x3*y4-y3*x4))/det;
			if(IsPointOnLine(ry, y1, y2) == false || IsPointOnLine(ry, y3, y4) == false){
				return null;
			}
			return new Vector2(rx,ry);
		}

		return null;
	}

	/// <summary>
	/// Inclusive range test on one axis in either direction, so IsPointOnLine(2, 5, 1) is true. A
	/// zero-length range always matches, leaving the other axis to decide for vertical or
	/// horizontal segments.
	/// </summary>
	public static bool IsPointOnLine(float point, float start, float end){
		if(end == start){
			return true;
		}

		bool lineGoesUp = end > start;

		if(lineGoesUp == true){
			if(point < start || point > end){
				return false;
			}
		}
		if(lineGoesUp == false){
			if(point > start || point < end){
				return false;
			}
		}
		return true;
	}
}
