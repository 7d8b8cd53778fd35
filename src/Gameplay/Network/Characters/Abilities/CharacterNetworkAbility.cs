/*
 * Generic base that ties one ability type to its AbilityID and turns the shared
 * CharacterNetworkAbilities events into per-ability hooks. On spawn the state authority caches its
 * locomotion ability instance. Every peer subscribes to the shared events and filters them by ID
 * before calling the virtual hook and then its own event.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.UCC.Abilities;
using Bralezo.Scripts.Utils.Attributes;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Character.Abilities;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Abilities
{
	[System.Obsolete("UCC class, uses shared mode as well")]
	public abstract class CharacterNetworkAbility<TAbility> : NetworkBehaviour where TAbility : Ability
	{
		protected abstract AbilityID                      ID { get; }
		[SerializeField] [AutoAssign(false)]
		protected CharacterNetworkAbilities _networkAbilities;
		[SerializeField] [AutoAssign(false, true)]
		private UltimateCharacterLocomotion _locomotion;
		/// <summary>
		/// Assigned only on the state authority; other peers leave it null.
		/// </summary>
		protected TAbility                                _ability;
		/// <summary>
		/// Reads the shared active list, so it reflects only RPCs this peer has received.
		/// </summary>
		public    bool                                    IsActive                => _networkAbilities.IsAbilityActive(ID);
		public    UnityEvent                              OnAbilityActivatedEvent = new ();
		public    UnityEvent                              OnAbilityDeactivatedEvent = new ();

		#region lifecycle
		public override void Spawned()
		{
			if (HasStateAuthority)
				_ability = _locomotion.GetAbility<TAbility>();
			_networkAbilities.OnAbilityActivatedEvent.AddListener(OnAbilityActivated);
			_networkAbilities.OnAbilityDeactivatedEvent.AddListener(OnAbilityDeactivated);
		}

		private void OnAbilityActivated(AbilityID abilityID)
		{
			if (abilityID != ID)
				return;
			// The subclass hook runs before listeners of the event.
			OnAbilityActivated();
			OnAbilityActivatedEvent?.Invoke();
		}

		private void OnAbilityDeactivated(AbilityID abilityID)
		{
			if (abilityID != ID)
				return;
			OnAbilityDeactivated();
			OnAbilityDeactivatedEvent?.Invoke();
		}

		protected virtual void OnAbilityActivated()
		{
			
		}

		protected virtual void OnAbilityDeactivated()
		{
			
		}
		#endregion
		
		
	}
}
