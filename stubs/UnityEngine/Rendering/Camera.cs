// Stand-in for UnityEngine's Camera and Light (plain: nothing is rendered or lit; they keep their settings).
// Camera.main works as in Unity: the first enabled camera on an active GameObject tagged "MainCamera".
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;

        [field: SerializeField] public int cullingMask { get; set; } = -1;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsByType<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }

                return null;
            }
        }
    }

    public class Light : Behaviour
    {
        [field: SerializeField] public float intensity { get; set; } = 1f;
    }
}
