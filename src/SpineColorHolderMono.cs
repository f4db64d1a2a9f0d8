/*
 * Component version of the Spine color holder. Init runs from Awake, falls back to a
 * SkeletonRenderer on the same object when none is assigned, and builds its skeleton if missing.
 * color and alpha then access the skeleton directly, so Init must run before they are used.
 */
using UnityEngine;
using Spine.Unity;
using static GameData;
using Spine;

public class SpineColorHolderMono : MonoBehaviour, IColorHolder {
  [GetComponentInEditor]
  public SkeletonRenderer skeleton;

  void Awake() {
    Init();
  }
  public void Init() {


    if (skeleton == null) {
      skeleton = GetComponent<SkeletonRenderer>();
    }

    // Repeat calls skip Initialize once the skeleton exists.
    if (skeleton.skeleton == null) {
      skeleton.Initialize(false);
    }
  }



  public Color color {
    get { return new Color(skeleton.skeleton.R, skeleton.skeleton.G, skeleton.skeleton.B, skeleton.skeleton.A); }
    set {
      skeleton.skeleton.R = value.r;
      skeleton.skeleton.G = value.g;
      skeleton.skeleton.B = value.b;
      skeleton.skeleton.A = value.a;
    }
  }
  public float alpha {
    get { return skeleton.skeleton.a; }
    set {
      skeleton.skeleton.a = value;
    }
  }
}
