/*
 * Wraps one Animator parameter in an asset created from the editor menu, so code can set, trigger,
 * test and reset it through a cached hash instead of a string. The serialized type and default
 * value drive IsSet and ResetToDefault. The Set overloads and Trigger write whatever the caller
 * passes.
 */
using System;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    [CreateAssetMenu(menuName = "Bralezo/Misc/Animator Parameter")]
    public class AnimatorParameter : ScriptableObject
    {
        [SerializeField] private string _name;
        [SerializeField, TextArea] private string _description;
        [SerializeField] private ParameterType _type;
        /// <summary>
        /// Stored as a float for every type. Bool treats any non-zero value as true. Int rounds
        /// with Mathf.RoundToInt, which sends a .5 value to the even neighbour, so 2.5 becomes 2.
        /// </summary>
        [SerializeField, Tooltip("Will be used in ResetToDefault(). For bool: 0 = false. For int: value will be rounded.")] private float _defaultValue;

        private int _hash;

        public enum ParameterType
        {
            Bool,
            Int,
            Float,
            Trigger
        }

        public string Name => _name;

        /// <summary>
        /// Hashes the name on first read and keeps the result in _hash for later reads.
        /// </summary>
        public int Hash => _hash == 0 ? _hash = Animator.StringToHash(_name) : _hash;

        public void Set(Animator animator, bool value) => animator.SetBool(Hash, value);
        public void Set(Animator animator, int value) => animator.SetInteger(Hash, value);
        public void Set(Animator animator, float value) => animator.SetFloat(Hash, value);

        public void Trigger(Animator animator) => animator.SetTrigger(Hash);

        /// <summary>
        /// Reports whether the animator's current value differs from this asset's default. For
        /// Float, values within Mathf.Approximately count as equal. A Trigger type throws because
        /// its state cannot be read back this way.
        /// </summary>
        public bool IsSet(Animator animator)
        {
            return _type switch
            {
                ParameterType.Bool => animator.GetBool(Hash) != (_defaultValue != 0f),
                ParameterType.Int => animator.GetInteger(Hash) != Mathf.RoundToInt(_defaultValue),
                ParameterType.Float => !Mathf.Approximately(animator.GetFloat(Hash), _defaultValue),
                ParameterType.Trigger => throw new InvalidOperationException("Cannot check if a trigger is set."),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Writes the default into the animator with the same bool and int conversions that IsSet
        /// uses. A Trigger type is left untouched.
        /// </summary>
        public void ResetToDefault(Animator animator)
        {
            switch (_type)
            {
                case ParameterType.Bool:    animator.SetBool(Hash, _defaultValue != 0f);  break;
                case ParameterType.Int:     animator.SetInteger(Hash, Mathf.RoundToInt(_defaultValue)); break;
                case ParameterType.Float:   animator.SetFloat(Hash, _defaultValue);       break;
                case ParameterType.Trigger: break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void EnsureType(ParameterType expected)
        {
            if (_type != expected)
                throw new InvalidOperationException(
                    $"Animator parameter '{_name}' is of type {_type}, not {expected}.");
        }
    }
}
