/*
 * Holds the grill's networked open/closed state, which comes from a lever or is forced open while
 * the grill burns. Lever interactions and SetForcedOpen both lead to UpdateOpenState, which only
 * the state authority applies: forced open wins, otherwise the grill is open while the lever is
 * active in the hierarchy and pulled, and closed in every other case. On every peer the render
 * callback sets the animator parameter, raises GrillOpenStateChanged and plays the open or close
 * sound; Spawned calls it once so the visuals match the starting state. The lever's interaction
 * type switches between toggle and hold based on the single-player and toggle-lever settings.
 */
using System;
using Fusion;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController.Interactables;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    public class GrillOpener : NetworkBehaviour
    {
        [SerializeField]
        Animator _animator;

        [SerializeField]
        InteractableLever _lever;

        [SerializeField]
        InteractableObject _interactable;

        [SerializeField]
        InteractableType _toggleInteractableType;

        [SerializeField]
        InteractableType _holdInteractableType;

        [SerializeField]
        float _autoCloseTime;

        [SerializeField]
        BaseSoundEvent _grillOpenSound;

        [SerializeField]
        BaseSoundEvent _grillCloseSound;
        
        [Networked, OnChangedRender(nameof(OnIsOpenChangedRender))]
        public GrillOpenState OpenState { get; private set; } = GrillOpenState.Closed;

        /// <summary>
        /// The parameter hash is computed once and shared by all instances.
        /// </summary>
        static readonly int OpenStateParameter = Animator.StringToHash("OpenState");

        public event Action<bool> GrillOpenStateChanged;
        /// <summary>
        /// True for any OpenState ordered after Closed, not only Open.
        /// </summary>
        public bool IsOpen => OpenState > GrillOpenState.Closed;

        private bool _forceOpen;

        void Awake()
        {
            _lever.Interacted += Lever_Interacted;
        }

        void OnDestroy()
        {
            _lever.Interacted -= Lever_Interacted;
        }

        public override void Spawned()
        {
            // Because this is the change handler, the spawn call also plays the open or close
            // sound.
            OnIsOpenChangedRender(); // handles visuals of grill opened

            GameManager.Settings.SharedGameValues.ToggleLevers.Subscribe(RefreshInteractionType);
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Subscribe(OnSinglePlayerModeChanged);
            RefreshInteractionType();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Skips unsubscribing when no GameManager is left during teardown.
            if (!GameManager.HasInstance)
                return;
            
            GameManager.Settings.SharedGameValues.ToggleLevers.Unsubscribe(RefreshInteractionType);
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Unsubscribe(OnSinglePlayerModeChanged);
        }

        private void OnSinglePlayerModeChanged(bool a)
        {
            RefreshInteractionType();	
        }

        private void RefreshInteractionType(bool a = false)
        {
            // Toggle interaction is used when either single-player mode or the toggle-levers
            // setting is on; otherwise the lever must be held.
            var useToggleInteraction = GameManager.Settings.SharedGameValues.SinglePlayerMode.Value || GameManager.Settings.SharedGameValues.ToggleLevers.Value;
            _interactable.InteractableType = useToggleInteraction ? _toggleInteractableType : _holdInteractableType;
        }

        void Lever_Interacted(bool pulled)
        {
            UpdateOpenState();
        }

        void UpdateOpenState()
        {
            if (!HasStateAuthority)
                return;
            
            if (_forceOpen)
            {
                OpenState = GrillOpenState.Open;
            }
            else if (_lever.gameObject.activeInHierarchy && _lever.IsPulled)
            {
                OpenState = GrillOpenState.Open;
            }
            else
            {
                OpenState = GrillOpenState.Closed;
            }
        }

        private void OnIsOpenChangedRender()
        {
            _animator.SetInteger(OpenStateParameter, (int)OpenState);
            GrillOpenStateChanged?.Invoke(IsOpen);
            
            if (IsOpen)
            {
                _grillOpenSound.Play();
            }
            else
            {
                _grillCloseSound.Play();
            }
        }

        public void SetForcedOpen(bool forceOpen)
        {
            // Calls with an unchanged value are ignored, so the lever is not pulled again or reset
            // on every call.
            if (forceOpen == _forceOpen)
                return;
            
            _forceOpen = forceOpen;

            if (forceOpen)
            {
                // While forced, the lever is locked in the pulled position; releasing the force
                // makes it interactable and resets it.
                _lever.IsInteractable = false;
                _lever.TrySetPulled(true);
            }
            else
            {
                _lever.IsInteractable = true;
                _lever.ResetLeverState();
            }
            
            // This runs after the lever update, so the lever's pulled state is already current
            // when the open state is worked out.
            UpdateOpenState();
        }
    }
}
