using System.Collections.Generic;
using UnityEngine;

public partial class BackgroundController
{
	public partial class BackgroundObjectsController
	{
		/// <summary>
		/// Takes over the elements, sorted by local x, with their renderers, positions and extents.
		/// offsets keep the gap from each element to the next one (the last wraps to the first
		/// across spawnZoneDepth); speed and alpha by size are read from each element's scale.
		/// </summary>
		public void Init(Transform[] objects, Camera camera, Vector3 direction)
		{
			this.camera = camera;
			moveDir = direction;
			InitSpawnRect();

			transforms = new List<Transform>(objects);
			transforms.Sort(Compare);

			int count = transforms.Count;
			renderers = new List<Renderer>(count);
			cachedPositions = new Vector3[count];
			cachedExtents = new Vector2[count];
			offsets = new float[count];
			speedForElement = new float[count];
			alphaForElement = new float[count];

			for (int i = 0; i < count; i++)
			{
				renderers.Add(transforms [i].GetComponent<Renderer>());
				cachedPositions [i] = transforms [i].position;
				cachedExtents [i] = renderers [i].bounds.extents;

				if (i + 1 < count)
					offsets [i] = transforms [i + 1].localPosition.x - transforms [i].localPosition.x;
				else
					offsets [i] = transforms [0].localPosition.x + spawnZoneDepth - transforms [i].localPosition.x;

				float size = transforms [i].localScale.x;
				speedForElement [i] = useSpeedBySize ? speed * speedBySizeCurve.Evaluate(size) : speed;
				alphaForElement [i] = useAlphaBySize ? alphaBySizeCurve.Evaluate(size) : 1f;

				SpriteRenderer sprite = renderers [i] as SpriteRenderer;
				if (useAlphaBySize && sprite != null)
				{
					Color color = sprite.color;
					color.a = alphaForElement [i];
					sprite.color = color;
				}
			}
		}
	}
}
