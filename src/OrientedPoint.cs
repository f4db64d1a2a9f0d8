/*
 * A position plus a rotation that form a local frame. LocalToWorld rotates a point and then
 * offsets it. WorldToLocal undoes this by removing the offset first and then applying the inverse
 * rotation.
 */
using UnityEngine;

public struct OrientedPoint{
	public Vector3 position;
	public Quaternion rotation;

	public OrientedPoint(Vector3 pos, Quaternion rot){
		position = pos;
		rotation = rot;
	}

	public Vector3 LocalToWorld(Vector3 point){
		return position + rotation * point;
	}
	public Vector3 WorldToLocal(Vector3 point){
		return Quaternion.Inverse(rotation) * (point - position);
	}
	public Vector3 LocalToWorldDirection(Vector3 dir){
		return rotation * dir;
	}

	public static OrientedPoint Lerp(OrientedPoint first, OrientedPoint second, float t){
		// Position and rotation are blended with the same t, which Unity clamps to 0..1.
		return new OrientedPoint(Vector3.Lerp(first.position,second.position, t), Quaternion.Lerp(first.rotation,second.rotation, t));
	}
}
