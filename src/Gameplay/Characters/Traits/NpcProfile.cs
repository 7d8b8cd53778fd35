/*
 * Asset describing an NPC type: its sex, suspicion profile group, candidate models, fixed traits
 * and weighted random trait selectors. AssignTo writes three things onto an NpcActor's customer
 * and suspicion data: this profile, a new list holding the fixed traits, and the suspicion group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.Characters.Model;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Systems;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Traits
{
    [CreateAssetMenu(menuName = "Bralezo/Characters/Customer Profile")]
    public class NpcProfile : IdentifiableScriptableObject
    {
        public NpcSex Sex;
        public SuspicionProfileGroup SuspicionProfileGroup;
        
        [Space]
        public CharacterModelDefinition[] PossibleModels;
        
        [Space]
        [Tooltip("Specific traits active on this npc.")]
        public NpcTrait[] FixedTraits;
        
        [Space]
        [Tooltip("At least one random trait of each of these will be present.")]
        public RandomTraitSelector[] TraitSelectors;

        /// <summary>
        /// Pairs a trait selector with the chance that it contributes a trait.
        /// </summary>
        [Serializable]
        public class RandomTraitSelector
        {
            public NpcTraitSelector TraitSelector;
            [Tooltip("Use 1 to ensure a trait from this set will be added.")]
            public float Probability = 1;
        }

        public void AssignTo(NpcActor npc)
        {
            // SetTraits receives a separate list rather than the asset's own FixedTraits array.
            var traits = new List<NpcTrait>();
            traits.AddRange(FixedTraits);
            npc.CustomerData.NpcProfile = this;
            npc.CustomerData.SetTraits(traits);
            npc.Suspicion.SuspicionProfileGroup = SuspicionProfileGroup;
        }
    }
}
