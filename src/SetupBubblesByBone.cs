using UnityEngine;
using Spine.Unity;

public class SetupBubblesByBone : MonoBehaviour 
{
	public Vector3 leftBubbleOffset;
	public Vector3 rightBubbleOffset;
	public Vector3 centerOffset;
	public Transform centralBubble;
	public Transform leftBubble;
	public Transform rightBubble;
	public SkeletonAnimation targetSkeleton;
	[SpineBone(dataField = "targetSkeleton")]
	public string boneName;

	public bool setup;


	void Start () 
	{
	
	}

	/// <summary>
	/// Places the centre bubble at the bone's world position plus its offset; the side bubbles are
	/// offset from the centre bubble. The bone's position is in the skeleton's space, so it goes
	/// through the skeleton's transform.
	/// </summary>
	public void Setup ()
	{
		Spine.Bone bone = targetSkeleton.skeleton.FindBone(boneName);
		Vector3 bonePosition = targetSkeleton.transform.TransformPoint(new Vector3(bone.worldX, bone.worldY, 0f));
		if (centralBubble != null) {
			centralBubble.position = bonePosition + centerOffset;
		}
		if (leftBubble != null) {
			// The side bubbles read centralBubble.position, so they need centralBubble assigned.
			leftBubble.position = centralBubble.position + leftBubbleOffset;
		}
		if (rightBubble != null) {
			rightBubble.position = centralBubble.position + rightBubbleOffset;
		}
	}

	/// <summary>
	/// Lets Setup run from the editor by ticking setup while the object is selected; the flag
	/// resets itself.
	/// </summary>
	void OnDrawGizmosSelected ()
	{
		if (setup) {
			setup = false;
			Setup ();
		}
	}
}
