// Stand-in for URP's UnityEngine.Rendering.Universal camera data and decal projector (plain: nothing is
// rendered; they keep their settings). GetUniversalAdditionalCameraData finds or adds the data, as in URP.
namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode
    {
        None,
        FastApproximateAntialiasing,
        SubpixelMorphologicalAntiAliasing,
        TemporalAntiAliasing
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [field: SerializeField] public bool renderShadows { get; set; } = true;

        [field: SerializeField] public bool renderPostProcessing { get; set; }

        [field: SerializeField] public AntialiasingMode antialiasing { get; set; }

        [field: SerializeField] public LayerMask volumeLayerMask { get; set; } = 1;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.TryGetComponent(out UniversalAdditionalCameraData data) ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public class DecalProjector : MonoBehaviour
    {
        [field: SerializeField] public Material material { get; set; }

        [field: SerializeField] public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        [field: SerializeField] public float fadeFactor { get; set; } = 1f;
    }
}
