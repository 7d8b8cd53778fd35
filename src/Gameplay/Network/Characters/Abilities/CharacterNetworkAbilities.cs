/*
 * Mirrors a character's ability activation state across the network. On the state authority,
 * locomotion ability events are mapped from ability type to AbilityID and sent by RPC to all
 * peers. Each peer then updates its active list and raises the activated or deactivated event.
 * Abilities whose exact type is not in the map are not shared.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Gameplay.UCC.Abilities;
using Bralezo.Scripts.Utils.Attributes;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Character.Abilities;
using Opsive.UltimateCharacterController.Character.Abilities.Items;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Abilities
{
	public partial class CharacterNetworkAbilities : NetworkBehaviour
	{
		/// <summary>
		/// Active ids in arrival order; a repeated activation adds a duplicate entry, and each
		/// deactivation removes one entry.
		/// </summary>
		private readonly            List<AbilityID>                          _activeAbilities = new();
		/// <summary>
		/// Lookup uses the exact runtime type, so a subclass of these abilities gets no id.
		/// </summary>
		private readonly            IReadOnlyDictionary<System.Type, AbilityID> _abilityIDs      = new Dictionary<System.Type, AbilityID>
		                                                                  {
			                                                                  [typeof(UCC.Abilities.Chant)] = AbilityID.Chant,
			                                                                  [typeof(UCC.Abilities.CustomerDeath)] = AbilityID.CustomerDeath,
			                                                                  [typeof(UCC.Abilities.CustomInteract)] = AbilityID.CustomInteract,
			                                                                  [typeof(UCC.Abilities.DropOrThrow)] = AbilityID.DropOrThrow,
			                                                                  [typeof(UCC.Abilities.Emote)] = AbilityID.Emote,
			                                                                  [typeof(UCC.Abilities.InteractivePickup)] = AbilityID.InteractivePickup
		                                                                  };
		public                      IReadOnlyList<AbilityID>                 ActiveAbilities => _activeAbilities;
		[SerializeField] [AutoAssign(false)]
		private                     UltimateCharacterLocomotion         _locomotion;
		public                      UnityEvent<AbilityID>               OnAbilityActivatedEvent;
		public                      UnityEvent<AbilityID>               OnAbilityDeactivatedEvent;

		/// <summary>
		/// True while at least one entry for the id remains.
		/// </summary>
		public bool IsAbilityActive(AbilityID abilityID) => _activeAbilities.Contains(abilityID);
		public override void Spawned()
		{
			// Only the state authority listens to locomotion; other peers learn of changes only
			// through the RPC.
			if (!HasStateAuthority)
				return;
			_locomotion.OnAbilityActiveEvent.AddListener(OnAbilityActive);
			_locomotion.OnItemAbilityActiveEvent.AddListener(OnItemAbilityActive);
		}

		private void OnAbilityActive(Ability ability, bool active)
		{
			// Unmapped abilities are dropped without notice.
			if (!_abilityIDs.TryGetValue(ability.GetType(), out var id))
				return;
			Rpc_OnAbilityActiveEvent(id, active);
		}
		
		private void OnItemAbilityActive(ItemAbility ability, bool active)
		{
			if (!_abilityIDs.TryGetValue(ability.GetType(), out var id))
				return;
			Rpc_OnAbilityActiveEvent(id, active);
		}
		
		/// <summary>
		/// Every peer keeps the shared list of active abilities and raises the matching event.
		/// </summary>
		[Rpc(RpcSources.StateAuthority, RpcTargets.All)]
		private void Rpc_OnAbilityActiveEvent(AbilityID abilityID, bool active)
		{
			// On the authority as well, the list and events change only inside this RPC, not in
			// the locomotion callbacks.
			if (active)
			{
				_activeAbilities.Add(abilityID);
				OnAbilityActivatedEvent?.Invoke(abilityID);
			}
			else
			{
				_activeAbilities.Remove(abilityID);
				OnAbilityDeactivatedEvent?.Invoke(abilityID);
			}
		}
	}
}
