/*
 * Immutable record of one portal path: the listener portal, its transmission and openness, and the
 * acoustic distance for that path.
 */
namespace Bralezo.Scripts.Audio
{
    public readonly struct AudioPortalPropagationPath
    {
        public AudioPortal ListenerPortal { get; }
        public float Transmission { get; }
        public float Openness { get; }
        public float AcousticDistance { get; }

        public AudioPortalPropagationPath(AudioPortal listenerPortal, float transmission, float openness, float acousticDistance)
        {
            ListenerPortal = listenerPortal;
            Transmission = transmission;
            Openness = openness;
            AcousticDistance = acousticDistance;
        }
    }
}
