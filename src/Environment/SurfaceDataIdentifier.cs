/*
 * Component that tags a game object with a SurfaceData asset.
 */
using UnityEngine;

namespace Bralezo.Scripts.Environment
{
    public class SurfaceDataIdentifier : MonoBehaviour
    {
        public SurfaceData SurfaceData;
    }
}
