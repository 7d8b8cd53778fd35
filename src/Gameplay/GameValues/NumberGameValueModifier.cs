/*
 * Hands the resolved shared value reference unchanged to a serialized NumberValueModifier, which
 * does the actual change. ToString shows the target value next to the modifier.
 */
using System;
using Bralezo.Scripts.Utils.ValueReferences;
using Sirenix.OdinInspector;

namespace Bralezo.Scripts.Gameplay.GameValues
{
    [Serializable, TypeRegistryItem("Number Value", CategoryPath = "Game Values")]
    public class NumberGameValueModifier : SharedGameValueModifier
    {
        public NumberValueModifier Modifier = new();

        protected override void Apply(Utils.ValueReferences.ValueReference valueReference)
        {
            Modifier.Apply(valueReference);
        }

        public override string ToString()
        {
            return $"{GameValue} {Modifier}";
        }
    }
}
