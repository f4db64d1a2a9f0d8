/*
 * Non-component IColorHolder that reads and writes the tint of a Spine renderer's skeleton. The
 * constructor builds the skeleton if it is missing, so color and alpha have something to access.
 * Init does nothing.
 */
using UnityEngine;
using Spine.Unity;
using static GameData;
using Spine;

public class SpineColorHolder : IColorHolder {
  
  public SkeletonRenderer skeleton;


  public SpineColorHolder(SkeletonRenderer skeletonTarget) {
    skeleton = skeletonTarget;
    if (skeleton.skeleton == null) {
      skeleton.Initialize(false);
    }
  }

  public virtual void Init() {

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
    // Reads the skeleton's alpha directly, without building a Color.
    get { return skeleton.skeleton.a; }
    set {
      skeleton.skeleton.a = value;
    }
  }
}
