/*
 * Applies a stored local position to this transform when AssignLocalPosition is called, either all
 * of it or only z.
 */
using UnityEngine;

public class SetPosition : MonoBehaviour
{
    public Vector3 position;

    private Transform transf;

    public bool assignOnlyZ;

    void Awake() {
        transf = transform;
    }

    public void AssignLocalPosition() {
        if (assignOnlyZ) {
            transf.SetZLocalPos( position.z);
        }
        else {
            transf.localPosition = position;
        }
    }
}
