/*
 * Base for modifiers that look up one shared game value by its key and change it. The public Apply
 * resolves the reference, and the protected overload makes the type-specific change.
 */
using System;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GameValues
{
    [Serializable]
    public abstract class SharedGameValueModifier
    {
        public SharedGameValue GameValue;

        protected abstract void Apply(Utils.ValueReferences.ValueReference valueReference);

        public void Apply(SharedGameValues gameValues)
        {
            var valueReference = gameValues.GetGameValue<Utils.ValueReferences.ValueReference>(GameValue);
            if (valueReference != null)
            {
                Apply(valueReference);
            }
            else
            {
                // A missing value is logged, not thrown, so a caller looping over modifiers
                // carries on with the rest.
                Debug.LogError($"Shared Game Value not found: {GameValue}");
            }
        }
    }
}
