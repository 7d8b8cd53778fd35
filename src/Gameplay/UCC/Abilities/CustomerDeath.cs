/*
 * A death ability whose death type index is the base Die ability's choice on every path, with or
 * without an attacker.
 */
using Bralezo.Scripts.Gameplay.Network.FusionUCCFacade;
using Opsive.UltimateCharacterController.Character.Abilities;
using Opsive.UltimateCharacterController.Inventory;
using System;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.Abilities
{
    [Serializable]
    public class CustomerDeath : Die
    {
        protected override int GetDeathTypeIndex(Vector3 position, Vector3 force, GameObject attacker)
        {
            // A missing attacker, such as damage with no source, goes straight to the base choice.
            if (attacker == null) return base.GetDeathTypeIndex(position, force, attacker);

            if (attacker.TryGetComponent(out InventoryBase inventory))
            {
                attacker.TryGetComponent(out FusionCharacterInventory playerInventory);
            }

            return base.GetDeathTypeIndex(position, force, attacker);
        }
    }
}
