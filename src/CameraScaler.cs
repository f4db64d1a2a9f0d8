/*
 * Fits the orthographic camera size to the screen aspect so the visible width matches a 16:9 view,
 * then notifies subscribed listeners; it runs in Awake unless activateManually is set.
 */
using UnityEngine;

public class CameraScaler : MonoBehaviour
{
    [GetComponentInEditor]
    [SerializeField]
    Camera cameraComponent;

    public bool activateManually;
    public float CAMERA_ORTHO_SIZE = 384f;

    System.Action onCameraOrthSizeChanged;

    public float calculatedOrthoSize
    {
        get;
        private set;
    }

    void Awake()
    {
        if (!activateManually)
            SetCorrectOrthoSize();
    }

    public void SetCorrectOrthoSize()
    {
        Rect rect = cameraComponent.pixelRect;
        float width = rect.width;
        float height = rect.height;
        float aspect = width / height;
        float baseAspect = (16f / 9f);
        // Keeps the half-width (size × aspect) fixed: at 16:9 the size stays 384, and at 4:3 it
        // becomes 384 / 0.75 = 512, which shows more height.
        float newSize = CAMERA_ORTHO_SIZE / (aspect / baseAspect);
        cameraComponent.orthographicSize = newSize;
        calculatedOrthoSize = newSize;

        if (onCameraOrthSizeChanged != null)
            onCameraOrthSizeChanged();
    }

    public void AddListenerToSizeChanging(System.Action listener)
    {
        onCameraOrthSizeChanged += listener;
    }
}
