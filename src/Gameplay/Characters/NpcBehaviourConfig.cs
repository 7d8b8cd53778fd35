/*
 * Sets an NPC up for a scripted scene once its actor has spawned, replacing the defaults that the
 * NpcConfig in the same hierarchy put in place. Awake waits for the child ActorController's
 * OnSpawned event. ApplyBehaviourConfig then switches the brain back on, merges profile traits,
 * builds or joins a party and sets the behaviour flags. Last, it fires Spawned so that follower
 * configs can join this actor's party. The state commands and Revive act on the NpcActor stored in
 * _npcCommands, so they work only after the spawn has happened.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.LookAt;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.EditorTools;
using Bralezo.Scripts.Gameplay.Characters.Brain;
using Bralezo.Scripts.Gameplay.Characters.Model;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.Characters.Roles.Party;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Gameplay.Characters.UI;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Network;
using Bralezo.Scripts.Gameplay.Network.Characters.Player;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Utils;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
	/// <summary>
	/// Its Awake runs just after NpcConfig, which uses int.MinValue. So this only subscribes after
	/// NpcConfig has switched the brain off.
	/// </summary>
	[DefaultExecutionOrder(int.MinValue + 1)]
	public class NpcBehaviourConfig : MonoBehaviour
	{
		[SerializeField] private List<NpcTrait> _fixedTraits = new();
		[SerializeField] private NpcProfile _npcProfile;
		
		[SerializeField] private bool _addToOtherParty;
		[SerializeField] private NpcBehaviourConfig _partyLeader;
		
		[SerializeField] private Table _assignedTable;
		[SerializeField] private CustomerPartyType _partyType;
		
		[SerializeField] private bool _overrideFlags;
		[SerializeField] private NpcBehaviourFlags _behaviourFlags;
		
		public ActivatorEvent<NpcBehaviourConfig> Spawned { get; } = new();
		private GameTesterNpcCommands _npcCommands = new();

		private void Awake()
		{
			GetComponentInChildren<ActorController>().OnSpawned.Subscribe(ApplyBehaviourConfig);
		}

		private void ApplyBehaviourConfig(ActorController actor)
		{
			Debug.Log("Applying NPC behaviour settings to: " + name);

			// The cast throws if the spawned actor is not an NpcActor.
			_npcCommands.NPC = (NpcActor) actor;

			NpcActor npcActor = _npcCommands.NPC;
			npcActor.GetComponentInChildren<NpcBrain>(true).gameObject.SetActive(true);

			Customer customer = npcActor.CustomerData;
			
			// Fixed traits replace any profile trait of the same category, but only when a profile
			// is assigned. Example: profile traits [A1, B1] with fixed trait [B2] give [A1, B2].
			if (_npcProfile != null)
			{
				_npcProfile.AssignTo(npcActor);

				List<NpcTrait> currentTraits = new List<NpcTrait>(customer.Traits);
				foreach (NpcTrait fixedTrait in _fixedTraits)
				{
					currentTraits.RemoveAll(t => t.Category == fixedTrait.Category);
				}
				
				currentTraits.AddRange(_fixedTraits);
				customer.SetTraits(currentTraits);
			}

			if (_addToOtherParty)
			{
				// Requires _partyLeader. The leader fires Spawned only after it has created its
				// own party, so Party is already set when this member is added.
				_partyLeader.Spawned.Active.Subscribe(npc => { npc.GetComponentInChildren<NpcActor>().Party.AddMember(_npcCommands.NPC); });
			}
			else
			{
				NpcActorParty npcActorParty = new NpcActorParty
				{
					PartyType = _partyType,
					AssignedTable = _assignedTable
				};

				npcActor.Party = npcActorParty;
				npcActorParty.AddMember(npcActor);
			}

			if (_overrideFlags)
			{
				customer.Actor.ReplaceFlags(_behaviourFlags);
			}
			else
			{
				// Without an override, every configured NPC starts with WantsFood as its only
				// flag.
				customer.Actor.ReplaceFlags(NpcBehaviourFlags.WantsFood);
			}

			Spawned.Activate(this);
		}

		public void ActivateState(string stateName)
		{
			// Enum.Parse throws if stateName is not an exact NpcTestCommand name.
			_npcCommands.ToggleState(Enum.Parse<NpcTestCommand>(stateName), true);
		}

		public void DeactivateState(string stateName)
		{
			_npcCommands.ToggleState(Enum.Parse<NpcTestCommand>(stateName), false);
		}

		public void Revive()
		{
			NpcActor npc = _npcCommands.NPC;
			// The new party keeps the type but has no assigned table, and the seat is cleared. The
			// revived NPC therefore starts over without its old placement.
			npc.Party = new NpcActorParty
			{
				PartyType = npc.Party.PartyType
			};
			npc.Party.AddMember(npc);
			
			npc.CustomerData.Seat = null;
			
			npc.LifeStatus.RequestLifeStateChange(GameManager.LocalPlayer.Object, LifeState.Alive);
			npc.SetFlag(NpcBehaviourFlags.Worried, false);
			npc.Suspicion.SetSuspicionLevel(0);
		}
	}
}
