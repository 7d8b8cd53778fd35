/*
 * Networked claim flag for a dropped item, so that the item can be picked up on only one peer. If
 * this peer has state authority, RequestPickUp runs the callback at once. Otherwise it requests
 * authority and runs the callback from StateAuthorityChanged once authority arrives. IsPickedUp is
 * set only when the callback does not return false. While a request is pending, or after the item
 * is picked up, further requests do nothing.
 */
using System;
using Fusion;

namespace Bralezo.Scripts.Gameplay.Network.Items
{
    public class NetworkDroppedItem : NetworkBehaviour, IStateAuthorityChanged
    {
        [Networked]
        public bool IsPickedUp { get; set; }


        private Func<bool> _onPickUpAuthorized;
        private bool _isWaitingForAuthority;

        public void RequestPickUp(Func<bool> onPickUpAuthorized)
        {
            if (IsPickedUp || _isWaitingForAuthority)
            {
                return;
            }
            _onPickUpAuthorized = onPickUpAuthorized;
            if (HasStateAuthority)
            {
                OnPickUpAuthorized();
            }
            else
            {
                _isWaitingForAuthority = true;
                Object.RequestStateAuthority();
            }
        }

        public void MarkAsNotDropped()
        {
            IsPickedUp = false;
        }

        void IStateAuthorityChanged.StateAuthorityChanged()
        {
            if (!_isWaitingForAuthority)
            {
                return;
            }
            _isWaitingForAuthority = false;
            if (!HasStateAuthority || IsPickedUp)
            {
                return;
            }
            OnPickUpAuthorized();
        }

        private void OnPickUpAuthorized()
        {
            // A null callback also counts as success, because null is not equal to false.
            if (_onPickUpAuthorized?.Invoke() != false)
            {
                IsPickedUp = true;
            }
        }
    }
}
