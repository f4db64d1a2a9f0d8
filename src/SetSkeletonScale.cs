/*
 * On Awake, sets a named bone's X and Y scale to one value, falling back to a child
 * SkeletonAnimation when none is assigned. Initialize runs first so FindBone has a skeleton.
 */
using UnityEngine;

using Spine.Unity;

public class SetSkeletonScale : MonoBehaviour {

	[SerializeField]
	SkeletonAnimation skeleton;

	[SpineBone("", "")]
	[SerializeField]
	string scaleByBone;
	[SerializeField]
	float scale;

	void Awake(){
		if(skeleton == null){
			skeleton = GetComponentInChildren<SkeletonAnimation> ();
		}
		skeleton.Initialize (false);
		Spine.Bone bone = skeleton.skeleton.FindBone (scaleByBone);
		bone.ScaleX = scale;
		bone.ScaleY = scale;
	}

	void Start () {

	}
}
