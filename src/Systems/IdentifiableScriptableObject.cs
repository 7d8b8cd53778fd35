/*
 * Base asset type carrying a string id that is entered in the inspector.
 */
using UnityEngine;

namespace Bralezo.Scripts.Systems
{
    public abstract class IdentifiableScriptableObject : ScriptableObject
    {
        [SerializeField] private string _uniqueId;
        public string UniqueId => _uniqueId;
    }
}
