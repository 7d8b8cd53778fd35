/*
 * Connects two AudioRooms and registers itself with AudioRoomManager while enabled. It turns a 0–1
 * openness into a transmission factor: the openness goes through a curve, and the curved value
 * blends between the closed and open transmission levels. It also picks the acoustic profile for
 * sounds played on the portal. That is the override when one is set, otherwise the connected room
 * profile with the higher ReverbAmount. Openness is checked on every read and write, so a
 * non-finite or out-of-range value never reaches the transmission maths.
 */
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    [DisallowMultipleComponent]
    public class AudioPortal : MonoBehaviour
    {
        [Header("Connected Rooms")]
        [SerializeField]
        private AudioRoom _roomA;

        [SerializeField]
        private AudioRoom _roomB;

        [Header("Acoustics")]
        [SerializeField]
        [Tooltip("Optional profile for sounds produced directly on this portal. When empty, the more reverberant connected room is used.")]
        private AcousticProfile _acousticProfileOverride;

        [Header("Openness")]
        [SerializeField]
        [Range(0f, 1f)]
        private float _openness = 1f;

        [Header("Transmission")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("How much sound gets through when completely closed.")]
        private float _closedTransmission = 0.05f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("How much sound gets through when completely open.")]
        private float _openTransmission = 1f;

        [SerializeField]
        [Tooltip("Converts physical openness into acoustic transmission.")]
        private AnimationCurve _transmissionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        /// <summary>
        /// Last finite openness seen, used as the fallback when _openness holds NaN or infinity. It
        /// starts at 0.
        /// </summary>
        private float _lastValidOpenness;

        public AudioRoom RoomA => _roomA;
        public AudioRoom RoomB => _roomB;

        public AcousticProfile AcousticProfile
        {
            get
            {
                if (_acousticProfileOverride != null)
                {
                    return _acousticProfileOverride;
                }

                AcousticProfile profileA = _roomA != null ? _roomA.AcousticProfile : null;
                AcousticProfile profileB = _roomB != null ? _roomB.AcousticProfile : null;

                if (profileA == null)
                {
                    return profileB;
                }
                if (profileB == null)
                {
                    return profileA;
                }

                // Ties go to room A. For example, two profiles that both have 0.3 reverb return
                // room A's profile.
                return profileA.ReverbAmount >= profileB.ReverbAmount ? profileA : profileB;
            }
        }

        public float Openness
        {
            get
            {
                // The getter writes the cleaned value back. A NaN stored in _openness becomes the
                // last valid value (0 at first), and 1.4 becomes 1.
                _openness = ClampFinite01(_openness, _lastValidOpenness);
                _lastValidOpenness = _openness;
                return _openness;
            }
            set
            {
                // The fallback is the current cleaned Openness, so setting NaN leaves an openness
                // of 0.7 at 0.7, while -0.2 clamps to 0.
                _openness = ClampFinite01(value, Openness);
                _lastValidOpenness = _openness;
            }
        }

        public float Transmission
        {
            get
            {
                float physicalOpenness = Openness;
                // Curve output is clamped as well, and a non-finite result counts as 0 (fully
                // closed).
                float curvedOpenness = ClampFinite01(
                    _transmissionCurve != null ? _transmissionCurve.Evaluate(physicalOpenness) : physicalOpenness,
                    0f);
                // With the defaults (closed 0.05, open 1, ease-in-out curve), openness 0.5 gives a
                // curved value of 0.5 and a transmission of 0.05 + 0.95 × 0.5 = 0.525.
                return Mathf.Lerp(
                    ClampFinite01(_closedTransmission, 0f),
                    ClampFinite01(_openTransmission, 1f),
                    curvedOpenness);
            }
        }

        internal static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        internal static float ClampFinite01(float value, float fallback)
        {
            return Mathf.Clamp01(IsFinite(value) ? value : fallback);
        }

        private void OnEnable()
        {
            // When no manager instance exists yet, the portal is not registered.
            AudioRoomManager.Instance?.RegisterPortal(this);
        }

        private void OnDisable()
        {
            AudioRoomManager.Instance?.UnregisterPortal(this);
        }

        public void SetOpenness(float openness)
        {
            Openness = openness;
        }

        public bool Connects(AudioRoom room)
        {
            // Passing null returns true if either room slot is left empty.
            return room == _roomA || room == _roomB;
        }

        /// <summary>
        /// Returns the room on the opposite side, or null when the given room is neither end.
        /// </summary>
        public AudioRoom GetOtherRoom(AudioRoom room)
        {
            if (room == _roomA)
            {
                return _roomB;
            }

            if (room == _roomB)
            {
                return _roomA;
            }

            return null;
        }
    }
}
