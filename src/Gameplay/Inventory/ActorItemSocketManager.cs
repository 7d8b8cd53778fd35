/*
 * Maps each socket type to one socket component found under a configured root, so held items can
 * be placed relative to it. Awake scans the root's children once, keeps the first socket for each
 * enum value and logs a warning for types that have none. The lookup methods turn an item's socket
 * type, offset and rotation into a world position and rotation, or return the socket transform
 * itself. They index the dictionary directly, so Awake must have run first, and a type that had no
 * socket at that point throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;
using GodspearP.BasicUtilities;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public class ActorItemSocketManager : MonoBehaviour
    {
        private Dictionary<ItemSocketType, ItemSocket> _itemSockets = new Dictionary<ItemSocketType, ItemSocket>();
        [SerializeField, Tooltip("The root transform to be checked for sockets")]
        private Transform _checkSocketTransform;
        
        private void Awake()
        {
            //collect socket transforms of this actor
            ItemSocket[] tempSockets = _checkSocketTransform.GetComponentsInChildren<ItemSocket>();
            
            //fill it in to a dictionary
            foreach (ItemSocketType type in System.Enum.GetValues(typeof(ItemSocketType)))
            {
                // FirstOrDefault keeps only the first match, so any extra sockets of the same type
                // under the root are ignored.
                ItemSocket tempSocket = tempSockets.FirstOrDefault(s => s.SocketType == type);
                if (tempSocket != null)
                {
                    _itemSockets.AddOrModifyValue(type, tempSocket);
                }
                else
                {
                    Debug.LogWarning($"No socket found for type {type} on {_checkSocketTransform.name}. This may cause issues when trying to equip items using this socket.");
                }
            }
        }
        
        public Vector3 GetItemPosition(ItemData item)
        {
            if (item == null)
            {
                Debug.LogError($"Item is null when trying to get position on {_checkSocketTransform.name}.");
                return Vector3.zero;
            }
            
            // TransformPoint treats SocketOffset as local to the socket, so the offset follows the
            // socket's rotation and scale; at unit scale, an offset of (0,0,1) on a socket turned
            // 90° about Y lands one unit along world X.
            return _itemSockets[item.ItemSocket].transform.TransformPoint(item.SocketOffset);
        }
        
        public Quaternion GetItemRotation(ItemData item)
        {
            if (item == null)
            {
                Debug.LogError($"Item is null when trying to get rotation on {_checkSocketTransform.name}.");
                return Quaternion.identity;
            }
            
            // The item's Euler angles are multiplied after the socket rotation, so they act in the
            // socket's local frame.
            return _itemSockets[item.ItemSocket].transform.rotation * Quaternion.Euler(item.SocketRotation);
        }
        
        public Transform GetSocketTransform(ItemData item)
        {
            if (item == null)
            {
                Debug.LogError($"Item is null when trying to get transform on {_checkSocketTransform.name}.");
                return null;
            }
            return _itemSockets[item.ItemSocket].transform;
        }
        
        /// <summary>
        /// This overload has no null or missing-key handling, so a socket type that was not
        /// registered throws.
        /// </summary>
        public Transform GetSocketTransform(ItemSocketType socketType)
        {
            return _itemSockets[socketType].transform;
        }
    }
}
