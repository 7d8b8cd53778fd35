/*
 * Holds an integer ID that NetworkObjectIdentifierCollection assigns from list order and that
 * other code reads through ID.
 */
using Bralezo.Scripts.Utils.Attributes;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network
{
    public class NetworkObjectIdentifier : MonoBehaviour
    {
        [SerializeField] private int _objectID;
        public int ID => _objectID;
        
        public void OnValidateSetID(int id)
        {
            _objectID = id;
        }
    }
}
