/*
 * Declares an empty MonoBehaviour; adding it to an object has no effect.
 */
using UnityEngine;
using Spine.Unity;


public class SeeAnimationEvents : MonoBehaviour
{
}
