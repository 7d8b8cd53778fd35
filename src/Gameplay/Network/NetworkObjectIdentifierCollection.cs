/*
 * Maps integer IDs to listed identifier components. In the editor, OnValidate gives each
 * identifier its list index as its ID. TryGetIdentifier finds an identifier with a linear scan,
 * and TryGetIdentifierAs returns a component of type T from the matching object.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Utils.Attributes;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network
{
    public class NetworkObjectIdentifierCollection : MonoBehaviour
    {
        [SerializeField, AutoAssign]
        private List<NetworkObjectIdentifier> _identifiers = new List<NetworkObjectIdentifier>();
        
        public bool TryGetIdentifier(int id, out NetworkObjectIdentifier foundIdentifier)
        {
            foreach (var identifier in _identifiers)
            {
                if (identifier != null && identifier.ID == id)
                {
                    foundIdentifier = identifier;
                    return true;
                }
            }
            foundIdentifier = null;
            return false;
        }
        
        public bool TryGetIdentifierAs<T>(int id, out T component) where T : Component
        {
            component = null;
            // Returns false if the ID is unknown or the matching object has no T.
            return TryGetIdentifier(id, out var foundIdentifier) && foundIdentifier.TryGetComponent(out component);
        }
        
        private void OnValidate()
        {
            // Null entries are skipped but still use up their index. For example, a null at index
            // 1 makes the next identifier's ID 2.
            for (int i = 0; i < _identifiers.Count; i++)
            {
                if (_identifiers[i] != null)
                {
                    _identifiers[i].OnValidateSetID(i);
                }
            }
        }
    }
}
