/*
 * Sets one shared game value to the serialized bool. If the resolved reference is not a bool
 * reference, Apply changes nothing and logs nothing.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GameValues
{
    [Serializable, TypeRegistryItem("Bool Value", CategoryPath = "Game Values")]
    public class BoolGameValueModifier : SharedGameValueModifier
    {
        [SerializeField] private bool _valueToSet;

        protected override void Apply(Utils.ValueReferences.ValueReference valueReference)
        {
            // A numeric reference fails this type test and is skipped.
            if (valueReference is Utils.ValueReferences.ValueReference<bool> boolValue)
            {
                boolValue.Set(_valueToSet);
            }
        }

        public override string ToString()
        {
            return $"{GameValue}:{_valueToSet}";
        }
    }
}
