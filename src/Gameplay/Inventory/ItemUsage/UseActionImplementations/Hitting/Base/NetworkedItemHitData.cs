/*
 * A network struct that holds a hit's world position and surface normal; it is carried inside
 * LifeStateChangedData.
 */
using System.Runtime.InteropServices;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting.Base
{
    /// <summary>
    /// Two Vector3 values of 12 bytes each make 24 bytes, which is six 4-byte words.
    /// </summary>
    [NetworkStructWeaved(6)]
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    public struct NetworkedItemHitData : INetworkStruct
    {
        public NetworkedItemHitData(Vector3 hitPoint, Vector3 hitNormal)
        {
            HitPosition = hitPoint;
            HitNormal = hitNormal;
        }

        [field: FieldOffset(0)]
        public Vector3 HitPosition { get; private set; }
        [field: FieldOffset(12)]
        public Vector3 HitNormal { get; private set; }
    }
}
