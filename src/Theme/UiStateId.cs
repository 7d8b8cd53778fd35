/*
 * State identifier asset whose id is its asset name, with an optional int used for enum-based
 * lookups.
 */
using UnityEngine;

namespace Bralezo.Scripts.Theme
{
    [CreateAssetMenu(menuName = "Bralezo/Theme/UI State Identifier", order = 1003)]
    public class UiStateId : ScriptableObject
    {
        public string Id => name;

        [Tooltip("Can be used to link to an enum id value.")] public int EnumValue;
    }
}
