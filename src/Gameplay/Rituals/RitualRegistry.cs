/*
 * Keeps one RitualData per RitualConfiguration and works together with the ingredient registry.
 * Refresh recomputes every ritual's scores, RegisterUse records a use, and LoadAllPossibleRituals
 * gathers the rituals that are currently feasible.
 */
#region

using System.Collections.Generic;
using Bralezo.Scripts.Utils;
using UnityEngine;

#endregion

namespace Bralezo.Scripts.Gameplay.Rituals
{
	public class RitualRegistry
	{
		private readonly Dictionary<RitualConfiguration, RitualData> _rituals = new();
		private readonly IngredientRegistry _ingredients;

		public RitualRegistry(IngredientRegistry ingredients, IEnumerable<RitualConfiguration> possibleRituals)
		{
			_ingredients = ingredients;

			foreach (RitualConfiguration ritualConfig in possibleRituals)
			{
				// A configuration that appears more than once collapses into a single entry.
				_rituals[ritualConfig] = new RitualData(ritualConfig);
			}
		}

		public void Refresh(int currentRitualNumber)
		{
			// Ingredients are refreshed first because UpdateProbability reads their current state.
			_ingredients.Refresh(currentRitualNumber);
			foreach (RitualData ritual in _rituals.Values)
			{
				ritual.UpdateProbability(_ingredients, currentRitualNumber);
			}
		}

		/// <summary>
		/// TimesUsed feeds both the once-only rule and the selector's halving per use.
		/// </summary>
		public void RegisterUse(RitualConfiguration ritualConfig, int ritualNumber)
		{
			RitualData ritual = GetRitual(ritualConfig);
			ritual.LastUsedRitualNumber = ritualNumber;
			ritual.TimesUsed++;
		}

		public RitualData GetRitual(RitualConfiguration ritualConfig)
		{
			// An unknown configuration is added on demand. Its scores stay at their defaults (not
			// possible) until the next Refresh.
			if (_rituals.TryGetValue(ritualConfig, out RitualData ritualData) == false)
			{
				ritualData = new RitualData(ritualConfig);
				_rituals[ritualConfig] = ritualData;
			}

			return ritualData;
		}

		/// <summary>
		/// Appends to the caller's list without clearing it first.
		/// </summary>
		public void LoadAllPossibleRituals(List<RitualData> list)
		{
			foreach (var ritual in _rituals.Values)
			{
				if (ritual.IsPossible)
					list.Add(ritual);
			}
		}
	}
}
