/*
 * Immutable pair describing sound passing through a wall: the share transmitted and the share
 * occluded.
 */
namespace Bralezo.Scripts.Audio
{
    public readonly struct AudioWallPropagation
    {
        public float Transmission { get; }
        public float Occlusion { get; }

        public AudioWallPropagation(float transmission, float occlusion)
        {
            Transmission = transmission;
            Occlusion = occlusion;
        }
    }
}
