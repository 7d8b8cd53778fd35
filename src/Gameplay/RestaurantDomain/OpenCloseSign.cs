/*
 * Drives a sign that players use to open the restaurant, and swings the sign when it opens. Start
 * finds the scene's Restaurant and hooks DoFlipAnimation to its open-changed event. An interaction
 * that passes CanInteract is sent as an RPC to the state authority, which calls Restaurant.Open;
 * the networked IsOpen change then raises that event. The interacting peer also plays the
 * animation at once through StartInteractionRender, and the _isFlipped flag stops the swing from
 * replaying when the event arrives afterwards.
 */
using Fusion;
using GodspearP.TweeningAnimations;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Interact;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Attributes;
using QFSW.QC;
using UnityEngine;
using UnityEngine.Scripting;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public partial class OpenCloseSign : NetworkBehaviour, IInteractableAction
    {
        [SerializeField] private string _interactMessage = "Open Restaurant";
        [SerializeField] private string _cantInteractMessage = "";

        [SerializeField, AutoAssign]
        private AnimationExecutor _signSwingAnimation;
        [SerializeField, AutoAssign] 
        private CustomerSpawner _customerSpawner;
        
        private Restaurant _restaurant;
        /// <summary>
        /// True while the sign shows the opened pose. It is set on the first open notice and
        /// cleared on close, so only one swing plays per opening.
        /// </summary>
        private bool _isFlipped = false;
        
        private void Start()
        {
            // A Restaurant must exist in the scene when Start runs, because the next line
            // dereferences the result.
            _restaurant = FindAnyObjectByType<Restaurant>();
            _restaurant.OnOpenedChangedEvent += DoFlipAnimation;
        }

        private void OnDestroy()
        {
            if (_restaurant != null)
            {
                _restaurant.OnOpenedChangedEvent -= DoFlipAnimation;
            }
        }

        private void DoFlipAnimation()
        {
            if (_restaurant == null)
            {
                return;
            }
            
            // On opening, the sign animates only on the first notice. On closing, the sequence is
            // rewound without playing, so the next opening swings from the start.
            if (_restaurant.IsOpen)
            {
                if (_isFlipped)
                {
                    return;
                }
                
                _isFlipped = true;
                _signSwingAnimation.ResetSequence();
                _signSwingAnimation.Animate();
            }
            else
            {
                _isFlipped = false;
                _signSwingAnimation.ResetSequence();
            }
        }

        public bool CanBeDetectedBy(ActorController actor)
        {
            return CanInteract();
        }

        #region ACTION METHODS

        public string GetActionLabel(ActorInteractAbility ability, InteractableObject interactable)
        {
            if (!CanInteract())
            {
                return _cantInteractMessage;
            }

            return _interactMessage;
        }

        public void LoadActionStatus(InteractableActionStatus status)
        {
            status.ResetAction(this);
            // IsPossible mirrors CanInteract, so the status, the label and detection all agree on
            // whether the sign is usable.
            status.IsPossible = CanInteract();

            if (!status.IsPossible)
            {
                status.AddFeedback("Restaurant will only close when ritual finishes!");
                return;
            }
            
            status.AddFeedback("Customers will start arriving as soon as you open.");
        }
        
        public void StartInteraction(ActorInteractAbility ability)
        {
            if (CanInteract())
            {
                RPC_OpenRestaurant();
            }
        }
        
        /// <summary>
        /// The state authority opens the restaurant; the open state and its event reach every peer
        /// through Restaurant.IsOpen.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_OpenRestaurant()
        {
            _restaurant.Open();
        }
        
        public void StartInteractionRender(ActorInteractAbility ability)
        {
            DoFlipAnimation();
        }
        
        #endregion

        #region INTERACTION LOGIC
        
        /// <summary>
        /// Interaction is allowed only while the restaurant exists, is still closed and the game
        /// state is RitualInProgress. Once the restaurant is open, the sign cannot close it.
        /// </summary>
        private bool CanInteract()
        {
            return _restaurant != null 
                   && !_restaurant.IsOpen 
                   && GameManager.Instance.GameStateManager.CurrentGameState.Value == GameStateManager.GameState.RitualInProgress;
        }

        #endregion
    }
}
