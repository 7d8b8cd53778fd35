/*
 * Applies a serialized set, add, subtract or multiply with a float operand to an untyped
 * ValueReference, depending on whether it holds a float or an int. For int targets the operand is
 * converted with the chosen rounding strategy, except for multiply, which rounds the product
 * instead. The static helpers run the same path with a fixed operation. Any other value type
 * throws NotSupportedException.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;

namespace Bralezo.Scripts.Utils.ValueReferences
{
    [TypeRegistryItem("Number Value")]
    [Serializable]
    public class NumberValueModifier
    {
        public OperationType Operation;

        // value to use in operation
        public float Value;

        // optional rounding behaviour for int value references
        [Tooltip("Strategy to use in case value needs rounding (eg applying float to int type).")]
        public RoundingStrategy Rounding;

        public enum OperationType
        {
            Set,
            Add,
            Subtract,
            Multiply
        }

        public enum RoundingStrategy
        {
            Round,
            Ceil,
            Floor
        }

        public void Apply(ValueReference valueRef)
        {
            Apply(valueRef, Operation, Value, Rounding);
        }

        private static void Apply(ValueReference valueRef, OperationType operation, float value, RoundingStrategy round)
        {
            if (valueRef is ValueReference<float> floatRef)
            {
                switch (operation)
                {
                    case OperationType.Set: floatRef.Set(value); break;
                    // Add and Subtract go through the Value setter, which calls Set, so the change
                    // event and equality check behave as they do for Set.
                    case OperationType.Add: floatRef.Value += value; break;
                    case OperationType.Multiply: floatRef.Set(floatRef.Value * value); break;
                    case OperationType.Subtract: floatRef.Value -= value; break;
                }
            }
            else if (valueRef is ValueReference<int> intRef)
            {
                switch (operation)
                {
                    case OperationType.Set: intRef.Set(RoundToInt(value, round)); break;
                    // Add rounds the operand while Multiply rounds the product. With value 3,
                    // operand 1.5 and Round, Add gives 3 + 2 = 5 and Multiply gives
                    // RoundToInt(4.5) = 4; with Ceil, Multiply gives 5.
                    case OperationType.Add: intRef.Value += RoundToInt(value, round); break;
                    case OperationType.Multiply: intRef.Set(RoundToInt(intRef.Value * value, round)); break;
                    case OperationType.Subtract: intRef.Value -= RoundToInt(value, round); break;
                }
            }
            else
            {
                // A null valueRef fails both type tests and then throws NullReferenceException
                // from GetType rather than this exception.
                throw new NotSupportedException($"Unable to apply {nameof(NumberValueModifier)} on {valueRef.GetType()}");
            }
        }

        private static int RoundToInt(float floatValue, RoundingStrategy rounding)
        {
            // The default arm covers Round and any undefined enum value. Mathf.RoundToInt rounds
            // halves to the even integer, so 2.5 becomes 2 and 3.5 becomes 4.
            return rounding switch
            {
                RoundingStrategy.Ceil => Mathf.CeilToInt(floatValue),
                RoundingStrategy.Floor => Mathf.FloorToInt(floatValue),
                _ => Mathf.RoundToInt(floatValue)
            };
        }

        #region Static API

        public static void SetValue(ValueReference valueRef, float value, RoundingStrategy rounding = RoundingStrategy.Round)
        {
            Apply(valueRef, OperationType.Set, value, rounding);
        }

        public static void AddValue(ValueReference valueRef, float value, RoundingStrategy rounding = RoundingStrategy.Round)
        {
            Apply(valueRef, OperationType.Add, value, rounding);
        }

        public static void SubtractValue(ValueReference valueRef, float value, RoundingStrategy rounding = RoundingStrategy.Round)
        {
            Apply(valueRef, OperationType.Subtract, value, rounding);
        }
        
        public static void MultiplyValue(ValueReference valueRef, float value, RoundingStrategy rounding = RoundingStrategy.Round)
        {
            Apply(valueRef, OperationType.Multiply, value, rounding);
        }

        #endregion
    }
}
