// Stand-in for the Unity engine's Camera (UnityEngine): an orthographic camera looking along +z from
// its transform's position, whose view is 2 * orthographicSize high and fills the screen
// (Screen.width x Screen.height pixels). Camera.main is the first enabled camera on an active object
// tagged "MainCamera".
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                        return camera;
                return null;
            }
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }

        float unitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                p.y + (position.y - Screen.height / 2f) * unitsPerPixel, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3((position.x - p.x) / unitsPerPixel + Screen.width / 2f,
                (position.y - p.y) / unitsPerPixel + Screen.height / 2f, position.z - p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * Screen.width, position.y * Screen.height, position.z));
        }
    }
}
