/*
 * Reports a Spine bone's position by rotating its skeleton-space coordinates by the skeleton
 * transform's z angle and adding the transform's position. The offset and angle are captured once
 * in Init, so later moves or rotations of the transform are not reflected. Each read of
 * calculatePosition also caches its result for getCachedPosition.
 */
using System;
using UnityEngine;
using Spine.Unity;
using Spine;

[Serializable]
public class SpineBonePositionHolder {

	[SerializeField]
	private SkeletonAnimation skeleton = null;
	[SerializeField]
	[SpineBone(dataField = "skeleton")]
	private string boneName = null;
	private Bone bone;

	private bool transformRotated = false;
	private Vector2 offset;

	Vector2 position;
	float angle;

	public SpineBonePositionHolder() {}

	public void Init(SkeletonAnimation skeleton) {
		this.skeleton = skeleton;
		Init();
	}

	public void Init() {
		skeleton.Initialize(false);
		Transform transform = this.skeleton.transform;
		offset = transform.position;
		angle = transform.localEulerAngles.z;
		// An angle of exactly zero skips the rotation.
		this.transformRotated = angle != 0f;
		bone = skeleton.skeleton.FindBone(boneName);
	}

	public Vector2 calculatePosition {
		get {
			position.x = this.bone.worldX;
			position.y = this.bone.worldY;
			if (this.transformRotated) {
				position = Utility.RotateVector2d(position, this.angle);
			}
			position.x += this.offset.x;
			position.y += this.offset.y;
			return position;
		}
	}

	/// <summary>
	/// Returns the last value from calculatePosition, which is zero before the first call.
	/// </summary>
	public Vector2 getCachedPosition => position;
}
