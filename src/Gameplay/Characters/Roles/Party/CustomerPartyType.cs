/*
 * Asset holding weighted party compositions, each a list of members with weighted profile choices.
 * GetCompositionsForSize splits a requested size greedily: it repeatedly takes the largest
 * composition that still fits, choosing by weight among those of equal size. With compositions of
 * size 2 and 3 and a request for 7, it takes 3 and 3, then finds nothing of size 1 or less and
 * stops, covering 6 members. A size of zero or less returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.Roles.Party
{
    [CreateAssetMenu(menuName = "Bralezo/Characters/Party Type")]
    public class CustomerPartyType : IdentifiableScriptableObject
    {
        [FormerlySerializedAs("Compositions")]
        [Space]
        public ProbabilityItem<PartyComposition>[] PossibleCompositions;

        public List<PartyComposition> GetCompositionsForSize(int partySize)
        {
            int remainingMembers = partySize;
            List<PartyComposition> possibleCompositions = new List<PartyComposition>();

            while (remainingMembers > 0)
            {
                PartyComposition largestComposition = FindLargestComposition(remainingMembers);
                // When the weighted pick yields nothing, the remaining members stay uncovered and
                // the loop ends.
                if (largestComposition == null) break;

                possibleCompositions.Add(largestComposition);
                remainingMembers -= largestComposition.PartySize;
            }

            return possibleCompositions;
        }

        private PartyComposition FindLargestComposition(int partySize)
        {
            List<ProbabilityItem<PartyComposition>> possibilities = new List<ProbabilityItem<PartyComposition>>();
            // The largest composition that does not exceed the members still needed is used.
            int maxSizeWeCanSatisfy = PossibleCompositions.Where(pc => pc.Value.PartySize <= partySize).Select(pc => pc.Value.PartySize).DefaultIfEmpty(0).Max();
            possibilities.AddRange(PossibleCompositions.Where(pc => pc.Value.PartySize == maxSizeWeCanSatisfy));

            ProbabilityItem<PartyComposition> result = RandomUtils.GetWeightedRandom(possibilities, pc => pc.Probability);
            return result?.Value;
        }

        [Serializable]
        public class PartyComposition
        {
            public PartyMember[] Members;

            public int PartySize => Members.Length;
        }

        [Serializable]
        public class PartyMember
        {
            public ProbabilityItem<NpcProfile>[] PossibleProfiles;
        }
    }
}
