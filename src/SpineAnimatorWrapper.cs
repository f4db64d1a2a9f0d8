/*
 * Wraps a child SkeletonAnimation so callers can start or queue animations by name, flip a mirror
 * bone and drive an optional child SetColliderBySpineBone. Awake caches the components, GameObject
 * and Transform that the other methods use, so those methods depend on Awake having run.
 * SetAnimation activates the object first when needed, which is how a hidden object gets both
 * awakened and animated.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

[System.Serializable]
public class SpineAnimatorWrapper : MonoBehaviour {
	public bool disableAtStart;

	[SpineBone]
	public string mirrorBone;

	public Transform transf{get;private set;}
	public SkeletonAnimation skeletonAnimation{get;private set;}
	public Spine.AnimationState animationState{
		get{
			return skeletonAnimation.state;
		}
	}

	public GameObject gameObj{get;private set;}

	SetColliderBySpineBone colliderByBone;

	/// <summary>
	/// Components are cached before the object may be deactivated below. An Awake that runs
	/// because SetAnimation activates the object (it sets gameObj first) leaves it on.
	/// </summary>
	void Awake () {
		colliderByBone = GetComponentInChildren<SetColliderBySpineBone>();
		skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
		bool activatedBySetAnimation = gameObj != null;
		gameObj = gameObject;
		transf = transform;
		if(disableAtStart && !activatedBySetAnimation){
			gameObj.SetActive(false);
		}
	}
	
	void Start () {
    }

    public void ChangeXFacing(){
		// Multiplying by -1 toggles the facing, so two calls restore the original scale.
		Bone bone = skeletonAnimation.skeleton.FindBone(mirrorBone);
		bone.scaleX *= -1;
	}

	public void ChangeYFacing(){
		Bone bone = skeletonAnimation.skeleton.FindBone(mirrorBone);
		bone.scaleY *= -1;
	}

	public void SetupColliderByBone(){
		if(colliderByBone != null){
			colliderByBone.SetupByBoneAndDisalbe();
		}
	}
	
	public void DisableCollider(){
		if(colliderByBone != null){
			colliderByBone.DisableWithCollider();
		}
	}
	
	public void SetZLocalPos (float z) {
		var pos = transf.localPosition;
		pos.z = z;
		transf.localPosition = pos;
	}

	public void SetAnimation(string animation, bool looped = false, int track = 0)
	{
		gameObj = gameObject;
		// Activating an object whose Awake never ran runs Awake now, which caches the
		// skeletonAnimation that animationState reads on the next line.
		if (gameObj.activeSelf == false)
		{
			gameObj.SetActive(true);
		}
		animationState.SetAnimation (track, animation, looped);
	}

	public void AddAnimation(string animation, bool looped = false, int track = 0, float delay = 0)
	{
		// Does not activate the object, so it relies on Awake having already cached
		// skeletonAnimation.
		animationState.AddAnimation (track, animation, looped, delay);
	}

	public void AddAnimations(string[] animations, bool startFirstNow = false, bool looped = false, int track = 0, float delay = 0){
		// With startFirstNow, the first name replaces what plays on the track and the rest are
		// queued after it. For example, {a,b,c} plays a now and queues b then c, each with the
		// same looped and delay. An empty array with startFirstNow throws at animations[0].
		int firstIndex = 0;
		if (startFirstNow == true)
		{
			SetAnimation(animations[0], looped: looped, track: track);
			firstIndex = 1;
		}

		for (int i = firstIndex; i < animations.Length; i++)
		{
			AddAnimation(animations[i], looped: looped, track, delay);
		}
	}
	

    void Update()
    {

    }
}
