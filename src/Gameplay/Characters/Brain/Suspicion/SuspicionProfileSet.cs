/*
 * Maps each SuspicionProfileGroup to a SuspicionProfile as an editor asset, so one object can
 * present different profiles to different observer groups.
 */
using GodspearP.BasicUtilities;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    [CreateAssetMenu(menuName = "Bralezo/Misc/Suspicion Profile Set")]
    public class SuspicionProfileSet : Bralezo.Scripts.Systems.IdentifiableScriptableObject
    {
        [SerializeField] private EnumDictionary<SuspicionProfileGroup, SuspicionProfile> _profilesByGroup = new();

        public EnumDictionary<SuspicionProfileGroup, SuspicionProfile> ProfilesByGroup => _profilesByGroup;

        /// <summary>
        /// Returns null for a group with no entry, and callers then treat the object as not
        /// suspicious.
        /// </summary>
        public SuspicionProfile GetSuspicionProfile(SuspicionProfileGroup group) =>
            _profilesByGroup.TryGetValue(group, out SuspicionProfile profile) ? profile : null;
    }
}
