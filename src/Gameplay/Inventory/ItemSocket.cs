/*
 * Tags a transform as an item socket of one serialized socket type.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public class ItemSocket : MonoBehaviour
    {
        [SerializeField]
        private ItemSocketType _socketType;
        public ItemSocketType SocketType => _socketType;
    }
}
