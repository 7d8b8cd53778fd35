/*
 * A designer asset that lists, in order of ritual number, which rituals, rewards and wrath
 * outcomes may be chosen. Each selection carries a random flag and a candidate list.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

namespace Bralezo.Scripts.Gameplay.Rituals
{
	[CreateAssetMenu(menuName = "Bralezo/Gods and Rituals/Ritual Progression Configuration")]
	public class RitualProgressionConfiguration : ScriptableObject
	{
		[SerializeField] private List<RitualEntry> _entries = new();


		/// <summary>
		/// Ritual numbers index the list from zero. With 3 entries, ritual 3 and later all get
		/// entry 2. The list needs at least one entry.
		/// </summary>
		public RitualEntry GetRitualEntry(int ritualNumber)
		{
			if (ritualNumber < _entries.Count)
				return _entries[ritualNumber];

			// Just replay the last ritual.
			return _entries[_entries.Count - 1];
		}

		[System.Serializable]
		public class RitualEntry
		{
			public RitualSelection RitualSelection;
			public RewardSelection RewardSelection;
			public RewardSelection WrathSelection;
		}

		[System.Serializable]
		public class RitualSelection
		{
			public bool IsRandom;
			public List<RitualConfiguration> PossibleRituals = new();
		}

		[System.Serializable]
		public class RewardSelection
		{
			public bool IsRandom;
			public List<RitualRewardConfiguration> PossibleRewards = new();
		}
	}
}
