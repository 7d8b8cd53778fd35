/*
 * Asset holding a list of modifiers, serialized by reference so each subclass keeps its own
 * fields. ApplyAll runs them in list order against one SharedGameValues.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GameValues
{
    [CreateAssetMenu(menuName = "Bralezo/Configuration/Shared Game Values")]
    public class SharedGameValueConfiguration : ScriptableObject
    {
        [SerializeReference] private List<SharedGameValueModifier> _modifiers = new();

        public void ApplyAll(SharedGameValues sharedGameValues)
        {
            // Order matters when two entries target the same value.
            foreach (var modifier in _modifiers)
            {
                modifier.Apply(sharedGameValues);
            }
        }
    }
}
