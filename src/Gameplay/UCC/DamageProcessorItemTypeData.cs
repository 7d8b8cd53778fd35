/*
 * Pairs an item definition with a Fusion network prefab reference. Serializable lets Unity store
 * and edit each pairing as inspector data.
 */
using System;
using Opsive.Shared.Events;
using Opsive.Shared.Inventory;
using Opsive.Shared.Utility;
using Opsive.UltimateCharacterController.Events;
using Opsive.UltimateCharacterController.Game;
using Opsive.UltimateCharacterController.Inventory;
using Opsive.UltimateCharacterController.Items.Actions.Impact;
using UnityEngine;

using Fusion;

namespace Bralezo.Scripts.Gameplay.UCC
{
    /// <summary>
    /// Without an access modifier, the struct is internal to its assembly.
    /// </summary>
    [Serializable]
    struct DamageProcessorItemTypeData
    {
        public ItemDefinitionBase ItemDefinition;

        public NetworkPrefabRef DroppedWeaponOnTargetPrefab;
    }
}
