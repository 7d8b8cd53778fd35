/*
 * Describes a sound-leak link between two AudioRoom instances, carrying a transmission value and
 * an occlusion value, and keeps the link registered with the AudioRoomManager singleton only while
 * the component is enabled. Callers find a link for a room pair through Connects. The properties
 * pass the raw fields to AudioPortal.ClampFinite01, with fallbacks of 0 for transmission and 1 for
 * occlusion.
 */
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    /// <summary>
    /// Declares that two loaded acoustic spaces can leak sound between each other.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class AudioWallConnection : MonoBehaviour
    {
        #region Serialized Fields

        [Header("Connected Rooms")]
        [SerializeField]
        private AudioRoom _roomA;

        [SerializeField]
        private AudioRoom _roomB;

        [Header("Wall Bleed")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Volume multiplier for the original source through this wall.")]
        private float _transmission = 0.1f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Occlusion parameter applied to audio passing through this wall.")]
        private float _occlusion = 1f;

        #endregion

        #region Properties

        public AudioRoom RoomA => _roomA;

        public AudioRoom RoomB => _roomB;

        public float Transmission => AudioPortal.ClampFinite01(
            _transmission,
            0f
        );

        public float Occlusion => AudioPortal.ClampFinite01(
            _occlusion,
            1f
        );

        #endregion

        #region Unity Methods

        private void OnEnable()
        {
            // The null-conditional call skips registration when no manager instance exists at
            // enable time.
            AudioRoomManager.Instance?.RegisterWallConnection(this);
        }

        private void OnDisable()
        {
            // The same null check applies on disable, so shutdown order with the manager cannot
            // throw here.
            AudioRoomManager.Instance?.UnregisterWallConnection(this);
        }

        #endregion

        #region Public Methods

        public bool Connects(AudioRoom roomA, AudioRoom roomB)
        {
            // The pair matches in either order, so a wall set up with rooms A and B returns true
            // for Connects(A, B) and for Connects(B, A).
            return (_roomA == roomA && _roomB == roomB)
                || (_roomA == roomB && _roomB == roomA);
        }

        #endregion
    }
}
