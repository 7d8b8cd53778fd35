/*
 * Picks a customer party type and one of its member compositions that fits a size limit. Each
 * selection first rebuilds a cached list of the party types that have at least one composition no
 * larger than the limit, along with those fitting compositions. The selection is then made from
 * that list, either for a requested type or for a random one. The party list comes from the caller
 * and is kept by reference, so parties added here also appear in the caller's list.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Gameplay.Characters.Roles.Party;
using Bralezo.Scripts.Utils.Extensions;
using GodspearP.BasicUtilities;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class CustomerPartySelector
    {
        /// <summary>
        /// Same list instance the constructor received; AddParty writes into it.
        /// </summary>
        private readonly List<CustomerPartyType> _allParties;
        /// <summary>
        /// Rebuilt on every selection call, so it always reflects the latest limit and any added
        /// parties.
        /// </summary>
        private readonly List<ValidParty> _possibleParties = new List<ValidParty>();
        
        public CustomerPartySelector(List<CustomerPartyType> allParties)
        {
            _allParties = allParties;
        }

        public void AddParty(CustomerPartyType partyType)
        {
            _allParties.AddUnique(partyType);
        }

        public bool SelectParty(int maxPartySize, CustomerPartyType partyType, out CustomerPartyType.PartyComposition composition)
        {
            RefreshPossibleParties(maxPartySize);

            // ValidParty is a struct, so a type that is not in the list yields a default value
            // whose Compositions is null, and the null check below catches it.
            ValidParty selectedParty = _possibleParties.FirstOrDefault(vp => vp.PartyType == partyType);
            if (selectedParty.Compositions == null)
            {
                composition = null;
                return false;
            }
                    
            // Picks uniformly among the fitting compositions.
            composition = selectedParty.Compositions.GetRandom();
            return true;
        }
        
        public bool SelectRandomParty(int maxPartySize, out CustomerPartyType partyType, out CustomerPartyType.PartyComposition composition)
        {
            RefreshPossibleParties(maxPartySize);

            ValidParty selectedParty = _possibleParties.GetRandom();
            // A default ValidParty has null Compositions, so this check rejects it the same way as
            // in SelectParty.
            if (selectedParty.Compositions == null)
            {
                partyType = null;
                composition = null;
                return false;
            }
                    
            partyType = selectedParty.PartyType;
            composition = selectedParty.Compositions.GetRandom();
            return true;
        }

        private void RefreshPossibleParties(int maxPartySize)
        {
            _possibleParties.Clear();
            List<CustomerPartyType.PartyComposition> validCompositions = new List<CustomerPartyType.PartyComposition>();
                
            foreach (var possibleParty in _allParties)
            {
                validCompositions.Clear();
               
                foreach (var probItem in possibleParty.PossibleCompositions)
                {
                    // A composition fits when its member count is at or below the limit, for
                    // example 3 members with a limit of 3, but not 4. Only each entry's Value is
                    // read.
                    if (probItem.Value.Members.Length <= maxPartySize)
                    {
                        validCompositions.Add(probItem.Value);
                    }
                }

                if (validCompositions.Count > 0)
                {
                    _possibleParties.Add(new ValidParty { PartyType = possibleParty, Compositions = validCompositions });
                    // The stored ValidParty keeps this list, so a fresh one is needed before the
                    // next Clear empties it.
                    validCompositions = new List<CustomerPartyType.PartyComposition>();
                }
            }
        }
        
        private struct ValidParty
        {
            public CustomerPartyType PartyType;
            public List<CustomerPartyType.PartyComposition> Compositions;
        }
    }
}
