/*
 * Scrolls layered background sprites (trees, stars and space lines) across the view in a shared
 * direction and recycles each one to the start edge once it passes the far edge. Init builds the
 * stars and lines, copies the tree settings for two more tree layers, and collects all five
 * controllers into one array. Init must run before the first Update, because that array is created
 * there. Each frame, Update scales the direction by the speed coefficient and hands it to every
 * controller, which moves its transforms and respawns those that leave the zone. Direction changes
 * reach the controllers through ChangeDirection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public partial class BackgroundController : MonoBehaviour, IMainBackground, IRotatableBackground {

	const string BACKGROUND_LAYER = "backgroundObjects";
	const float BACKGROUND_Z = 10.0f;

	[Serializable]
	public class LayerInfo
	{
		public int objectsNumber;
		public FloatRange scaleRange;
	}

	[Serializable]
	public partial class BackgroundObjectsController
	{
		public Transform parent;
		public float halfSpawnZone;
		public float spawnZoneDepth;
		public float speed;
		public bool randomizePosition = true;


		public LayerInfo[] layers;

		List<Transform> transforms;
		Vector3[] cachedPositions;
		Vector2[] cachedExtents;
		float[] offsets;
		List<Renderer> renderers;
		Vector3 moveDir = Vector3.right;

		internal Camera camera;

		public bool useSpeedBySize;
		public AnimationCurve speedBySizeCurve;
		public bool useAlphaBySize;
		public AnimationCurve alphaBySizeCurve;
		private float[] speedForElement;
		private float[] alphaForElement;

		int j;


		/// <summary>
		/// Copies only settings. The copy shares the same layers array and curve objects, so
		/// editing one affects the other, and it has no transforms until its own Init runs.
		/// </summary>
		public BackgroundObjectsController Clone()
		{
			BackgroundObjectsController copy = new BackgroundObjectsController();
			copy.parent = this.parent;
			copy.halfSpawnZone = this.halfSpawnZone;
			copy.spawnZoneDepth = this.spawnZoneDepth;
			copy.speed = this.speed;
			copy.randomizePosition = this.randomizePosition;

			copy.layers = this.layers;
			copy.useSpeedBySize = this.useSpeedBySize;
			copy.useAlphaBySize = this.useAlphaBySize;
			copy.speedBySizeCurve = this.speedBySizeCurve;
			copy.alphaBySizeCurve = this.alphaBySizeCurve;
			return copy;
		}


		/// <summary>
		/// A zero size is replaced once by camera measures: the half height is the world distance
		/// from viewport y 0.5 to 1, and the depth is the view width. With an orthographic size of
		/// 5 at 16:9 this gives 5 and about 17.78.
		/// </summary>
		void InitSpawnRect()
		{
			if (halfSpawnZone == 0)
			{
				Vector3 p1 = camera.ViewportToWorldPoint(new Vector3(0, 0.5f, 0));
				Vector3 p2 = camera.ViewportToWorldPoint(new Vector3(0, 1, 0));
				halfSpawnZone = p2.y - p1.y;
			}
			if (spawnZoneDepth == 0)
			{
				Vector3 p1 = camera.ViewportToWorldPoint(new Vector3(0, 0, 0));
				Vector3 p2 = camera.ViewportToWorldPoint(new Vector3(1, 0, 0));
				spawnZoneDepth = p2.x - p1.x;
			}
		}

		/// <summary>
		/// The point is in the parent's local space: y lies in [-half, half] and x in [0, depth].
		/// </summary>
		public Vector3 GetRandomPointInsideSpawnZone()
		{
			InitSpawnRect();

			Vector3 pos = Vector3.zero;
			pos.y = UnityEngine.Random.Range(-halfSpawnZone, halfSpawnZone);
			pos.x = UnityEngine.Random.Range(0, spawnZoneDepth);
			return pos;
		}

		public void ChangeDirection(Vector3 newDir)
		{
			moveDir = newDir;
		}

		public void ChangeDirection(Vector3 newDir, Vector3 newAngles)
		{
			moveDir = newDir;
			SetNewEularAngles(newAngles);
		}

		/// <summary>
		/// World bounds change with rotation, so the cached extents are read again after each
		/// rotation.
		/// </summary>
		public void SetNewEularAngles(Vector3 angles)
		{
			for (int i = 0; i < transforms.Count; i++)
			{
				transforms [i].eulerAngles = angles;
				cachedExtents [i] = renderers [i].bounds.extents;
			}
		}

		/// <summary>
		/// Each step moves by direction × deltaTime × speed. For example, direction (2,0,0), speed
		/// 3 and deltaTime 0.02 move an object 0.12 along x.
		/// </summary>
		public void Update(Vector3 direction)
		{
			for (j = 0; j < transforms.Count; j++)
			{
				cachedPositions [j] = transforms [j].position;
				if (useSpeedBySize)
					cachedPositions [j] += direction * (Time.deltaTime * speedForElement [j]);
				else
					cachedPositions [j] += direction * (Time.deltaTime * speed);
				transforms [j].position = cachedPositions [j];
				CheckSpriteOutOfScreen(j);

			}
		}

		/// <summary>
		/// Flipping the extent on axes with positive motion picks the trailing edge. An object is
		/// respawned only after that edge reaches the far side in the parent's local x.
		/// </summary>
		private void CheckSpriteOutOfScreen(int index)
		{
			Vector2 extent = cachedExtents [index];
			extent.x = moveDir.x > 0 ? -extent.x : extent.x;
			extent.y = moveDir.y > 0 ? -extent.y : extent.y;
			var itemPos = cachedPositions [j] + new Vector3(extent.x, extent.y);
			var fromParent = parent.InverseTransformPoint(itemPos);
			if (fromParent.x >= spawnZoneDepth)
				Respawn(index);
		}


		/// <summary>
		/// Places the object just behind the start edge, offset by its extent against the motion.
		/// Unrotated objects use the y extent for vertical motion and the x extent for horizontal
		/// motion, diagonal motion leaves no offset, and rotated objects use the x extent.
		/// </summary>
		void Respawn(int index)
		{
			Vector2 extent = Vector2.zero;
			if (transforms[index].localEulerAngles.z == 0)
			{
				if (moveDir.x == 0)
				{
					extent.y = cachedExtents [index].y;
				}
				else if (moveDir.y == 0)
				{
					extent.x = cachedExtents [index].x;
				}
			}
			else
			{
				extent.x = cachedExtents [index].x;
			}
			extent.x = moveDir.x == 0 ? 0 : (moveDir.x < 0 ? extent.x : -extent.x);
			extent.y = moveDir.y == 0 ? 0 : (moveDir.y < 0 ? extent.y : -extent.y);
			float y = transforms [index].localPosition.y + extent.y;
			float x = extent.x;



			if (randomizePosition)
				y = UnityEngine.Random.Range(-halfSpawnZone, halfSpawnZone);
			else
			{
				// Keeps at least the object's offset from the next object in the list, wrapping to
				// the first. For example, with next x = 1, x = -0.5 and offset 2, the gap of 1.5
				// is too small, so x becomes -1.
				int next = index + 1;
				if (next == transforms.Count)
					next = 0;
				if (transforms [next].localPosition.x - x < offsets [index])
					x = transforms [next].localPosition.x - offsets [index];
			}

			transforms [index].localPosition = new Vector3(x, y, BACKGROUND_Z);
		}

		/// <summary>
		/// Orders by local x in ascending order, and equal x values compare as 0.
		/// </summary>
		static int Compare(Transform first, Transform second)
		{
			if (first.localPosition.x == second.localPosition.x)
				return 0;
			return first.localPosition.x > second.localPosition.x ? 1 : -1;
		}
	}
		
	[SerializeField]
	BackgroundObjectsController trees;
	[SerializeField]
	BackgroundObjectsController stars;
	[SerializeField]
	BackgroundObjectsController spaceLines;

	BackgroundObjectsController[] backgroundObjectsControllers;

	public GameObject[] starsPrefabs;
	public bool setRotationAngleAtStart;
	public bool setAutoSpawnZone;

	[Header("Trees layrs")]
	[SerializeField]
	Transform treesLayerOne;
	[SerializeField]
	Transform treesLayerTwo;
	[SerializeField]
	Transform treesLayerThree;

	Transform spawnZone;

	[SerializeField]
	float _speedCoefficient = 1.0f;

	/// <summary>
	/// Multiplies the direction in Update, so 2 doubles the scroll speed and 0 stops it.
	/// </summary>
	public float speedCoefficient { get { return _speedCoefficient; } }

	public Camera myCamera;

	public Vector3 direction;
	bool flipped;

	/// <summary>
	/// Cached lazily so that ToggleObject also works before Init.
	/// </summary>
	GameObject obj;

	public void SetSpeedCoefficient(float k)
	{
		_speedCoefficient = k;
	}

	public void Init()
	{
		obj = gameObject;
		if (setAutoSpawnZone)
		{
			// The zone is anchored at the camera's left edge at mid height, so spawn x runs
			// rightward from there.
			spawnZone = new GameObject("SpawnZone").transform;
			spawnZone.SetParent(transform);
			spawnZone.position = myCamera.ViewportToWorldPoint(new Vector3(0, 0.5f, 0));
		}
		// Stars and lines take their spawn points before their own Init, and a zero spawn zone is
		// fitted to the camera.
		stars.camera = spaceLines.camera = myCamera;

		SpawnStars();

		SpaceLinesPrepare();

		// Cloned before trees.Init so that each copy receives only settings and gets its own
		// objects from its own Init.
		var treesTwo = trees.Clone();
		var treesThree = trees.Clone();

		trees.Init(GetBackgroundObjects(treesLayerOne), myCamera, direction);
		treesTwo.Init(GetBackgroundObjects(treesLayerTwo), myCamera, direction);
		treesThree.Init(GetBackgroundObjects(treesLayerThree), myCamera, direction);

		backgroundObjectsControllers = new BackgroundObjectsController[5];

		backgroundObjectsControllers[0] = trees;
		backgroundObjectsControllers[1] = stars;
		backgroundObjectsControllers[2] = spaceLines;
		backgroundObjectsControllers[3] = treesTwo;
		backgroundObjectsControllers[4] = treesThree;

		if (setRotationAngleAtStart)
		{
			// Objects are tilted by their angle from up, while the whole background is rotated by
			// its angle from right.
			Vector3 anglesToSet = new Vector3(0, 0, JalbenorUtils.GetAngleBetween (Vector2.up, direction));
			for (int i = 0; i < backgroundObjectsControllers.Length; i++)
				backgroundObjectsControllers [i].SetNewEularAngles (anglesToSet);
		}
	}

	private Transform[] GetBackgroundObjects(Transform parent)
	{
		// This also picks up a renderer on the parent itself. Each renderer contributes one
		// transform.
		Renderer[] images = parent.GetComponentsInChildren<Renderer>();
		Transform[] objects = new Transform[images.Length];
		for (int i = 0; i < images.Length; i++)
		{
			objects[i] = images[i].transform;
			if (setAutoSpawnZone)
			{
				objects[i].SetParent(spawnZone);
			}
		}
		return objects;
	}

	private void SpaceLinesPrepare()
	{
		// At least one sprite must load from this path, because a random index is drawn from the
		// list.
		var sprites = GetSpritesFromResourses("Background/StarLine");
		List<Transform> objects = new List<Transform>();
		Vector3 pos;
		float scale;

		var parent = new GameObject("SpaceLines").transform;
		parent.SetParent(setAutoSpawnZone ? spawnZone : spaceLines.parent);
		parent.localScale = Vector3.one;
		parent.localPosition = Vector3.zero;
		parent.localEulerAngles = Vector3.zero;

		for (int i = 0; i < spaceLines.layers.Length; i++)
		{
			var layerInfo = spaceLines.layers [i];
			for (int j = 0; j < layerInfo.objectsNumber; j++)
			{
				// The integer Range excludes the upper bound, so any loaded sprite can be chosen.
				int index = UnityEngine.Random.Range(0, sprites.Count);
				GameObject obj = new GameObject();
				obj.layer = LayerMask.NameToLayer(BACKGROUND_LAYER);
				obj.transform.SetParent(parent);
				obj.name = "Spaceline_" + index +" Layer_"+i;
				obj.AddComponent<SpriteRenderer>().sprite = sprites[index];
				obj.transform.localPosition = spaceLines.GetRandomPointInsideSpawnZone();

				scale = layerInfo.scaleRange.getRandom;
				// Only x and y are scaled, and z keeps its current value.
				obj.transform.localScale = new Vector3(obj.transform.localScale.x * scale, obj.transform.localScale.y * scale, obj.transform.localScale.z);
				pos = obj.transform.position;
				// The depth is set in world space after the local placement.
				pos.z = BACKGROUND_Z;
				obj.transform.position = pos;
				objects.Add(obj.transform);
			}
		}

		spaceLines.Init(objects.ToArray(), myCamera, direction);
	}

	private void SpawnStars()
	{
		List<Transform> stars = new List<Transform>();

		int prefabIndex = 0;
		float scale;

		var starsParent = new GameObject("Stars").transform;
		starsParent.SetParent(setAutoSpawnZone ? spawnZone : this.stars.parent);
		starsParent.localScale = Vector3.one;
		starsParent.localPosition = Vector3.zero;
		starsParent.localEulerAngles = Vector3.zero;

		for (int i = 0; i < this.stars.layers.Length; i++)
		{
			var layerInfo = this.stars.layers [i];
			for (int j = 0; j < layerInfo.objectsNumber; j++)
			{
				// Prefabs are used round-robin across all layers, and the counter is not reset per
				// layer. With 3 prefabs the sequence runs 0, 1, 2, 0 and so on. The array must not
				// be empty.
				var objet = GameObject.Instantiate(starsPrefabs[prefabIndex]);
				objet.layer = LayerMask.NameToLayer(BACKGROUND_LAYER);
				objet.transform.SetParent(starsParent);
				objet.transform.localPosition = this.stars.GetRandomPointInsideSpawnZone();
				Vector3 pos = objet.transform.position;
				pos.z = BACKGROUND_Z;
				objet.transform.position = pos;

				scale = layerInfo.scaleRange.getRandom;
				objet.transform.localScale = new Vector3(objet.transform.localScale.x * scale, objet.transform.localScale.y * scale, objet.transform.localScale.z);

				stars.Add(objet.transform);
				prefabIndex++;
				if (prefabIndex == starsPrefabs.Length)
					prefabIndex = 0;
			}
		}

		this.stars.Init(stars.ToArray(), myCamera, direction);
	}

	public void ToggleObject(bool enabled)
	{
		if (obj == null)
			obj = gameObject;
		obj.SetActive(enabled);
	}

	public void AlignYByCamera()
	{
		transform.position = new Vector3(transform.position.x, myCamera.transform.position.y, transform.position.z);
	}

	public void AlignXYByCamera()
	{
		Vector3 pos = myCamera.transform.position;
		pos.z = transform.position.z;
		transform.position = pos;
	}

	public void ChangeDirection(Vector3 newDir, bool rotateBackground = false)
	{
		// An unchanged direction skips re-rotating every object.
		if (direction == newDir)
			return;
		direction = newDir;
		Vector3 anglesToSet = new Vector3(0, 0, JalbenorUtils.GetAngleBetween(Vector2.up, direction));

		for (int i = 0; i < backgroundObjectsControllers.Length; i++)
			backgroundObjectsControllers[i].ChangeDirection(newDir, anglesToSet);
		if(rotateBackground)
			transform.eulerAngles = new Vector3(0, 0, JalbenorUtils.GetAngleBetween(Vector2.right, direction));
	}

	public void FlipDirection(bool positive, bool rotateBackground = true)
	{
		// Proceeds only when positive equals flipped. Passing false flips once, and passing true
		// undoes it, so repeated calls with the same value do nothing.
		if ((!positive && flipped) || (positive && !flipped))
			return;
		flipped = !flipped;
		direction = -direction;
		if (rotateBackground)
			transform.eulerAngles = new Vector3(0, 0, JalbenorUtils.GetAngleBetween(Vector2.right, direction));
	}

	private List<Sprite> GetSpritesFromResourses(string atPath)
	{
		UnityEngine.Object[] objs = Resources.LoadAll(atPath);
		List<Sprite> sprites = new List<Sprite>();
		for (int i = 0; i < objs.Length; i++)
			if (objs[i] as Sprite)
				sprites.Add(objs[i] as Sprite);
		objs = null;
		return sprites;
	}

	Vector3 tempV3;
	private void Update()
	{
		tempV3 = direction * _speedCoefficient;
		int i = 0;
		while (i < backgroundObjectsControllers.Length)
		{
			backgroundObjectsControllers[i].Update(tempV3);
			i++;
		}
	}
}
