/*
 * An asset that holds a single FmodSurfaceType value.
 */
using UnityEngine;

namespace Bralezo.Scripts.Environment
{
    [CreateAssetMenu(fileName = "SurfaceData", menuName = "Bralezo/Gameplay/SurfaceData")] 
    public class SurfaceData : ScriptableObject
    {
        public FmodSurfaceType SurfaceType;
    }
}
