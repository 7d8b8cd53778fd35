/*
 * Shows or hides an NPC's behaviour effect objects each frame from the actor's behaviour flags,
 * and hides all of them when disabled. On awake it creates a ControlList from the template icon.
 */
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.StatusEffects.UI
{
    public class StatusEffectVisualsController : ActorComponent<NpcActor>
    {
        [SerializeField]
        private StatusEffectIcon _control;

        [SerializeField]
        private GameObject _huntingFX;

        [SerializeField]
        private GameObject _searchingFX;

        [SerializeField]
        private GameObject _hypnotizedFX;

        [SerializeField]
        private GameObject _waitingFX;

        private ControlList<StatusEffectIcon> _controlList;

        protected override void OnAwake()
        {
            _controlList = new ControlList<StatusEffectIcon>(_control, null, null);
            EnableIfActorSpawned();
        }

        private void OnDisable()
        {
            // Hides every effect so none stays visible while the component is disabled.
            _huntingFX.SetActive(false);
            _searchingFX.SetActive(false);
            _hypnotizedFX.SetActive(false);
            _waitingFX.SetActive(false);
        }

        private void LateUpdate()
        {
            _huntingFX.SetActive(Actor.HasFlag(NpcBehaviourFlags.Hunting));
            // Searching is hidden while hunting, so only the hunting effect shows when both flags
            // are set.
            _searchingFX.SetActive(Actor.HasFlag(NpcBehaviourFlags.Searching)
                                   && !Actor.HasFlag(NpcBehaviourFlags.Hunting));
            _hypnotizedFX.SetActive(Actor.HasFlag(NpcBehaviourFlags.Hypnotized));
            // Both flags are combined with bitwise OR and passed to HasFlag as one mask.
            _waitingFX.SetActive(Actor.HasFlag(NpcBehaviourFlags.WantsFood
                                               | NpcBehaviourFlags.HasEaten));
        }
    }
}
