/*
 * Scores rituals against the current ingredient stock and picks the next one by weighted chance.
 * RitualData.UpdateProbability has to run first, because it sets the novelty, complexity and
 * feasibility values that the selector's weight functions read. RandomRitualSelector keeps a pool
 * of candidates, removes each pick from it and refills the pool from the full list once it is
 * empty, so rituals cycle before repeating. Weighting favours rituals that bring a new ingredient,
 * sit one complexity step above the previous ritual and have been used less often.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

#endregion

namespace Bralezo.Scripts.Gameplay.Rituals
{
	public class RitualData
	{
		public RitualConfiguration RitualConfiguration { get; }
		public int LastUsedRitualNumber { get; set; }
		public int TimesUsed { get; set; }
		public float MaxNoveltyFactor { get; private set; }
		public float TotalNoveltyFactor { get; private set; }
		public int Complexity { get; private set; }
		public bool IsPossible { get; private set; }

		public RitualData(RitualConfiguration ritualConfiguration)
		{
			RitualConfiguration = ritualConfiguration;
		}

		/// <summary>
		/// All derived values are reset and then rebuilt slot by slot. For each required-item slot,
		/// the alternatives give the slot's highest ingredient level and highest novelty, and the
		/// slot counts as satisfiable if any alternative works.
		/// </summary>
		public void UpdateProbability(IngredientRegistry ingredients, int currentRitualNumber)
		{
			MaxNoveltyFactor = 0;
			TotalNoveltyFactor = 0f;
			IsPossible = true;
			Complexity = 0;

			foreach (var itemList in RitualConfiguration.RequiredItems)
			{
				var noveltyFactor = 0f;
				var ingredientLevel = 0;
				var hasPossibleIngredient = false;

				//Check all pickable items that might be used to fulfill this required item
				foreach (var itemData in itemList.Items)
				{
					var ingredient = ingredients.GetIngredient(itemData);

					// Complexity takes the highest level among all alternatives, including ones
					// that cannot be used right now.
					ingredientLevel = Math.Max(ingredientLevel, ingredient.IngredientLevel);

					// One usable alternative with at least the slot's Amount in stock is enough to
					// satisfy the slot.
					if (ingredient.IsPossibleToUse && ingredient.ItemsAvailable >= itemList.Amount)
					{
						hasPossibleIngredient = true;
					}

					noveltyFactor = Math.Max(noveltyFactor, ingredient.NoveltyFactor);
				}


				MaxNoveltyFactor = Math.Max(MaxNoveltyFactor, noveltyFactor);
				// For example, two slots with novelty 1 and 0.5 give MaxNoveltyFactor 1 and
				// TotalNoveltyFactor 1.5.
				TotalNoveltyFactor += noveltyFactor;
				Complexity += ingredientLevel;

				if (!hasPossibleIngredient)
				{
					IsPossible = false;
				}
			}

			// The order matters: the feasibility override runs first, then the once-only rule, so
			// a used once-only ritual is never possible even without a feasibility check.
			if (!RitualConfiguration.RequiresFeasibilityCheck)
			{
				IsPossible = true;
			}

			if (RitualConfiguration.PlayOnlyOnce && TimesUsed > 0)
			{
				IsPossible = false;
			}
		}
	}

	public class RandomRitualSelector
	{
		private readonly List<RitualData> _rituals;
		private int _complexityThreshold;
		private int _previousComplexity;
		private readonly List<RitualData> _candidates = new();

		public RandomRitualSelector(List<RitualData> allRituals)
		{
			_rituals = allRituals;
			_candidates.AddRange(_rituals);
		}

		public RitualConfiguration SelectRandomRitual(RitualData previousRitual)
		{
			if (_candidates.Count == 0)
			{
				_candidates.AddRange(_rituals);
			}

			// A null previous ritual is treated as complexity 0.
			int previousComplexity = previousRitual?.Complexity ?? 0;
			var selection = SelectBestRandomRitual(previousComplexity);

			_candidates.Remove(selection);

			return selection.RitualConfiguration;
		}

		/// <summary>
		/// Tries up to four passes. The first two require complexity of at least previous + 1,
		/// first among rituals with a fully new ingredient and then among any rituals. The last two
		/// drop the threshold to 0. A null result counts as no pick and moves on to the next pass.
		/// </summary>
		private RitualData SelectBestRandomRitual(int previousRitualComplexity)
		{
			_previousComplexity = previousRitualComplexity;
			_complexityThreshold = previousRitualComplexity + 1;


			var ritual = _candidates.GetWeightedRandom(ProbabilityForNewItem);
			if (ritual != null)
				return ritual;

			ritual = _candidates.GetWeightedRandom(ProbabilityForHighestNovelty);
			if (ritual != null)
				return ritual;

			_complexityThreshold = 0;

			ritual = _candidates.GetWeightedRandom(ProbabilityForNewItem);
			if (ritual != null)
				return ritual;

			ritual = _candidates.GetWeightedRandom(ProbabilityForHighestNovelty);

			return ritual;
		}

		private float ProbabilityForNewItem(RitualData ritual)
		{
			// Only rituals whose most novel ingredient has novelty of at least 1 count as bringing
			// a new item.
			if (ritual.MaxNoveltyFactor < 1)
				return 0;

			return ProbabilityForHighestNovelty(ritual);
		}

		private float ProbabilityForHighestNovelty(RitualData ritual)
		{
			// _complexityThreshold is set per pass by SelectBestRandomRitual, so these weight
			// functions are valid only during that call.
			if (ritual.Complexity < _complexityThreshold)
				return 0;

			var probability = 1000000f * ritual.MaxNoveltyFactor;

			// Extra novelty is the novelty beyond the top ingredient, capped to 0..6. Extra 1.5
			// multiplies the weight by 1.3^1.5 ≈ 1.48, while extra 3 multiplies it by 0.75^3 ≈
			// 0.42.
			var extraNovelty = Mathf.Clamp(ritual.TotalNoveltyFactor - ritual.MaxNoveltyFactor, 0f, 6f);
			if (extraNovelty > 2)
			{
				probability *= Mathf.Pow(0.75f, extraNovelty);
			}
			else
			{
				probability *= Mathf.Pow(1.3f, extraNovelty);
			}

			var complexityAdjust = 1.0f;
			// With previous complexity 2: complexity 3 doubles the weight, 0 gives 0.75^2 ≈ 0.56,
			// and 6 gives 0.85^3 ≈ 0.61 because the step is capped at 3.
			if (ritual.Complexity == _previousComplexity + 1)
			{
				complexityAdjust = 2.0f;
			}
			else if (ritual.Complexity < _previousComplexity)
			{
				//Vary complexity
				complexityAdjust = Mathf.Pow(0.75f, Mathf.Min(3, _previousComplexity - ritual.Complexity));
			}
			else if (ritual.Complexity > _previousComplexity)
			{
				//Add a little complexity
				complexityAdjust = Mathf.Pow(0.85f, Mathf.Min(3, ritual.Complexity - _previousComplexity));
			}

			// Each earlier use halves the weight, so 2 uses give ×0.25.
			var repetitionDemotion = Mathf.Pow(0.5f, ritual.TimesUsed);

			// The 0.001 floor keeps a small nonzero weight for any ritual that passes the
			// threshold, even one with zero novelty.
			return Mathf.Max(0.001f, probability * complexityAdjust * repetitionDemotion);
		}
	}
}
