/*
 * Wraps an InteractableLever for the press machine, passing the interaction calls through to it
 * while adding press-specific blocking. LoadActionStatus first lets the lever fill in the status,
 * then claims the action and vetoes it when the parent ItemPressMachine reports a blocked output
 * or is still waiting for items. Once spawned, it follows two shared game settings and switches
 * the interactable between its toggle and hold types whenever either setting changes.
 */
using Fusion;
using Bralezo.Scripts.CharacterController.Abilities.Interact;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.Utils;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain.PressMachine
{
    public class ItemPressLever : NetworkBehaviour, IInteractableAction
    {
        [UnityEngine.SerializeField] private InteractableLever _lever;
        [UnityEngine.SerializeField] private InteractableObject _interactable;

        [UnityEngine.SerializeField] private InteractableType _toggleInteractableType;
        [UnityEngine.SerializeField] private InteractableType _holdInteractableType;

        private ItemPressMachine _pressMachine;

        public bool IsPulled => _lever.IsPulled;

        private void Awake()
        {
            // LoadActionStatus reads _pressMachine without a null check, so this lever must sit on
            // or under an ItemPressMachine.
            _pressMachine = GetComponentInParent<ItemPressMachine>();
        }

        private void OnEnable()
        {
            // Subscribing in OnEnable and unsubscribing in OnDisable keeps exactly one handler
            // attached across enable and disable cycles.
            _lever.Interacted += Lever_Interacted;
        }

        private void OnDisable()
        {
            _lever.Interacted -= Lever_Interacted;
        }

        public override void Spawned()
        {
            // The subscriptions live from Spawned to Despawned. The direct refresh below applies
            // the current setting values right away.
            GameManager.Settings.SharedGameValues.ToggleLevers.Subscribe(RefreshInteractionType);
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Subscribe(OnSinglePlayerModeChanged);

            RefreshInteractionType();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // When no GameManager instance remains, its settings cannot be reached, so
            // unsubscribing is skipped.
            if (!GameManager.HasInstance)
            {
                return;
            }

            GameManager.Settings.SharedGameValues.ToggleLevers.Unsubscribe(RefreshInteractionType);
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Unsubscribe(OnSinglePlayerModeChanged);
        }

        /// <summary>
        /// Adapts the SinglePlayerMode callback to the shared refresh. The bool is ignored because
        /// the refresh rereads both settings.
        /// </summary>
        private void OnSinglePlayerModeChanged(bool _)
        {
            RefreshInteractionType();
        }

        private void RefreshInteractionType(bool _ = false)
        {
            // Toggle is used when either setting is on, and hold only when both are off. For
            // example, single player off with toggle levers on gives the toggle type.
            bool useToggleInteraction =
                GameManager.Settings.SharedGameValues.SinglePlayerMode.Value ||
                GameManager.Settings.SharedGameValues.ToggleLevers.Value;

            _interactable.InteractableType = useToggleInteraction
                ? _toggleInteractableType
                : _holdInteractableType;
        }

        private void Lever_Interacted(bool pulled)
        {
        }

        public void ResetLeverState()
        {
            _lever.ResetLeverState();
        }

        public string GetActionLabel(ActorInteractAbility ability, InteractableObject interactable)
        {
            return (_lever.GetActionLabel(ability, interactable));
        }

        public void LoadActionStatus(InteractableActionStatus status)
        {
            _lever.LoadActionStatus(status);

            // Set after the lever has filled in the status, so the action routes through this
            // wrapper instead of straight to the lever.
            status.Action = this;

            var isPossible = status.IsPossible;

            // Each check runs only while the action is still possible, and a state matches only
            // one case, so at most one feedback message is added.
            if (isPossible && _pressMachine.PressState == ItemPressMachine.ItemPressState.OutputAreaBlocked)
            {
                isPossible = false;
                status.AddFeedback("Oppressor output is blocked.");
            }

            if (isPossible && _pressMachine.PressState == ItemPressMachine.ItemPressState.WaitingForItems)
            {
                isPossible = false;
                status.AddFeedback("The Oppressor requires 2 ingredients.");
            }

            status.IsPossible = isPossible;
        }

        /// <summary>
        /// The interaction lifecycle calls go straight to the lever. The press-specific blocking
        /// applies only through LoadActionStatus.
        /// </summary>
        public void StartInteraction(ActorInteractAbility ability)
        {
            _lever.StartInteraction(ability);
        }

        public void StopInteraction(ActorInteractAbility ability)
        {
            _lever.StopInteraction(ability);
        }

        public void StartInteractionRender(ActorInteractAbility ability)
        {
            _lever.StartInteractionRender(ability);
        }

        public void UpdateInteraction(ActorInteractAbility ability)
        {
            _lever.UpdateInteraction(ability);
        }

        public void StopInteractionRender(ActorInteractAbility ability)
        {
            _lever.StopInteractionRender(ability);
        }
    }
}
