/*
 * Keeps a networked on/off flag and fires the matching active or inactive handlers on each peer.
 * Only the state authority writes the flag. It seeds the flag from the serialized start value on
 * spawn and changes it through SetActive. Every peer applies the flag at spawn and again on each
 * rendered change.
 */
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Utils.Network
{
    public class NetworkActiveBehaviour : NetworkBehaviour
    {
        [SerializeField] private bool _startActive;
        
        [Space]
        [SerializeField] private NetworkContextEventHandlers<NetworkActiveBehaviour> _onActive;
        [SerializeField] private NetworkContextEventHandlers<NetworkActiveBehaviour> _onInactive;

        [Networked, OnChangedRender(nameof(OnIsActiveChangedRender))]
        private bool IsActive { get; set; }

        public override void Spawned()
        {
            if (HasStateAuthority)
            {
                IsActive = _startActive;
            }
            // Each peer applies the state once at spawn, using either the value the authority just
            // seeded or the value it has received.
            ApplyState(IsActive);
        }
        
        private void OnIsActiveChangedRender() => ApplyState(IsActive);

        /// <summary>
        /// Sets the networked active state and applies it locally.
        /// Safe to call from non-authority peers: no-op unless <see cref="HasStateAuthority"/> is true.
        /// </summary>
        public void SetActive(bool active)
        {
            if (!HasStateAuthority)
                return;

            if (IsActive != active)
            {
                // The write happens only when the value differs, so the change callback and its
                // handlers fire only on a real change.
                IsActive = active;
            }
        }
        
        private void ApplyState(bool active)
        {
            if (active)
            {
                _onActive?.Invoke(this, this);
            }
            else
            {
                _onInactive?.Invoke(this, this);
            }
        }
    }
}
