/*
 * Describes one ritual reward or wrath outcome. It holds a list of polymorphic Reward entries plus
 * eligibility fields: once-only, allowed gods, minimum ritual number, minimum player count and
 * inclusion in random picks. Reward subclasses cover spawning items, applying game value modifiers
 * and firing a networked event.
 */
#region

using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.GameValues;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

#endregion

namespace Bralezo.Scripts.Gameplay.Rituals
{
	[CreateAssetMenu(menuName = "Bralezo/Gods and Rituals/Ritual Reward Configuration")]
	public class RitualRewardConfiguration : IdentifiableScriptableObject
	{
		public string ReadableId;
		public bool IsWrath;

		public RewardImpactLevel ImpactLevel;

		/// <summary>
		/// SerializeReference lets one list hold different Reward subclasses.
		/// </summary>
		[SerializeReference] public List<Reward> Reward = new();


		public bool CanOnlyBeGivenOnce;

		/// <summary>
		/// Keeps values saved under the old field name when existing assets load.
		/// </summary>
		[FormerlySerializedAs("_godsThatCanGiveThisReward")]
		public GodFlags GodsThatCanGiveThisReward;

		[Tooltip("Minimum ritual number before this reward can appear.")]
		public int RitualNumberThreshold;

		[Space]
		public string RewardDescription;

		[SerializeField, Multiline(3)]
		private string _rewardGrantedMessage;

		/// <summary>
		/// Uses RewardDescription when no granted message is set.
		/// </summary>
		public string RewardGrantedMessage
		{
			get
			{
				if (!string.IsNullOrEmpty(_rewardGrantedMessage))
				{
					return _rewardGrantedMessage;
				}

				return RewardDescription;
			}
		}

		public bool IncludeInRandomRewards = true;

		[Tooltip("Minimum number of players before this reward can appear.")]
		public int PlayerCountThreshold = 1;
	}


	[System.Serializable]
	public abstract class Reward
	{
	}

	[System.Serializable]
	[TypeRegistryItem("Reward: Receive Items")]
	public class ItemReward : Reward
	{
		public List<ItemAmount> ItemsToSpawn = new();
	}

	[System.Serializable]
	[TypeRegistryItem("Reward: Modify Game Values")]
	[UnityEngine.Scripting.APIUpdating.MovedFrom(true, sourceNamespace: "Bralezo.Scripts.Gameplay.Rituals", sourceClassName: "StatReward")]
	public class GameValueModifierReward : Reward
	{
		[SerializeReference]
		public List<SharedGameValueModifier> GameValueModifiers = new();

		/// <summary>
		/// Applies each modifier to the shared values in list order.
		/// </summary>
		public void ApplyModifiers(SharedGameValues gameValues)
		{
			foreach (var modifier in GameValueModifiers)
			{
				modifier.Apply(gameValues);
			}
		}
	}

	[System.Serializable]
	[TypeRegistryItem("Reward: Event")]
	public class EventReward : Reward
	{
		/// <summary>
		/// Values saved under the old name EventKey load into this field.
		/// </summary>
		[FormerlySerializedAs("EventKey")]
		public NetworkedEventConfig _networkedEvent;

		[Header("New Event Key")]
		[SerializeField]
		private string _newEventKey;

		private const string folderPath = "Assets/00_MainProject/Configs/EventRewardKeys";

		public void AddKey()
		{
		}
	}
}
