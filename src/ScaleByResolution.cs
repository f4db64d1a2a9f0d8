/*
 * Scales this object to cover the camera's view and rescales it whenever the camera's CameraScaler
 * reports a new size; it falls back to the main camera when none is assigned.
 */
using UnityEngine;

public class ScaleByResolution : MonoBehaviour 
{
    public Camera _camera;
    public bool separateAxis;

    const float FACTOR = 1.01f;

	void Awake () 
    {
        if (_camera == null)
            _camera = JalbenorUtils.mainCamera;

        CameraScaler cameraScaler = _camera.GetComponent<CameraScaler>();

        if (cameraScaler != null)
            cameraScaler.AddListenerToSizeChanging(Scale);

        Scale();
    }

    void Scale()
    {
        Vector3 newScale = new Vector3();
        // Example: size 384 at 16:9 gives y = 775.68 and x = 1379, and uniform mode uses 1379 for
        // both axes.
        newScale.y = _camera.orthographicSize * 2f * FACTOR;
        newScale.x = newScale.y * _camera.aspect;

        if (!separateAxis)
            newScale.x = newScale.y = Mathf.Max(newScale.x, newScale.y);

        transform.localScale = newScale;
    }
}
