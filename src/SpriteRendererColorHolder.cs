/*
 * IColorHolder backed by a SpriteRenderer. Awake takes the renderer from the same object when none
 * is assigned, and Init and Start do nothing.
 */
using UnityEngine;

public class SpriteRendererColorHolder : MonoBehaviour, IColorHolder {
	public SpriteRenderer spriteRenderer;

	public void Init() {

    
	}

  // Use this for initialization
  void Awake() {
    if (spriteRenderer == null) {
      spriteRenderer = GetComponent<SpriteRenderer>();
    }
  }

	void Start() {

	}

  public Color color {
    get { return spriteRenderer.color; }
    set {
      spriteRenderer.color = value;
    }
  }
  public float alpha {
    get { return spriteRenderer.color.a; }
    set {
      // Color is a struct, so the copy is edited and then assigned back for the change to reach
      // the renderer.
      var col = spriteRenderer.color;
      col.a = value;
      spriteRenderer.color = col;

    }
  }



}
