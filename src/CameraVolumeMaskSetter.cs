/*
 * Applies a shared layer-mask asset once, in Awake, as this camera's URP volume layer mask.
 */
using Bralezo.Scripts.Utils.Configuration;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class CameraVolumeMaskSetter : MonoBehaviour
    {
        [SerializeField] private LayerMaskVariable _cameraVolumeMask;

        private void Awake()
        {
            GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().volumeLayerMask = _cameraVolumeMask.Value;
        }
    }
}
