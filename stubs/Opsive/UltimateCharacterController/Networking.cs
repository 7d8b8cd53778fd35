// Stand-in for UCC's networking interfaces and network object pool (plain: the interfaces are what a
// network layer implements; the pool hands spawning and destroying to the active subclass).
using Opsive.Shared.Game;
using Opsive.Shared.Inventory;
using Opsive.UltimateCharacterController.Character.Abilities;
using Opsive.UltimateCharacterController.Items.Actions;
using Opsive.UltimateCharacterController.Items.Actions.Impact;
using Opsive.UltimateCharacterController.Items.Actions.Modules;
using Opsive.UltimateCharacterController.Items.Actions.Modules.Melee;
using Opsive.UltimateCharacterController.Items.Actions.Modules.Shootable;
using Opsive.UltimateCharacterController.Traits.Damage;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Networking.Character
{
    public interface INetworkCharacter
    {
        void ChangeModels(int modelIndex);

        void ExecuteBoolEvent(string eventName, bool value);

        void PushRigidbody(Rigidbody targetRigidbody, Vector3 force, Vector3 point);

        void ResetRotationPosition();

        void SetActive(bool active, bool uiEvent);

        void SetPosition(Vector3 position, bool snapAnimator);

        void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool snapAnimator, bool stopAllAbilities);

        void SetRotation(Quaternion rotation, bool snapAnimator);
    }
}

namespace Opsive.UltimateCharacterController.Networking.Inventory
{
    public interface INetworkCharacterInventory
    {
        enum CastEffectState
        {
        }

        void EnableThrowableObjectMeshRenderers(ActionModule module, bool enable);

        void EquipUnequipItem(IItemIdentifier itemIdentifier, int slotID, bool equip);

        void InvokeGenericEffectModule(ActionModule module);

        void InvokeMagicBeginEndModules(CharacterItemAction itemAction, ActionModuleGroupBase moduleGroup, int invokedBitmask, bool start,
            MagicUseDataStream data);

        void InvokeMagicCastEffectsModules(CharacterItemAction itemAction, ActionModuleGroupBase moduleGroup, int invokedBitmask,
            CastEffectState state, MagicUseDataStream data);

        void InvokeMagicImpactModules(CharacterItemAction itemAction, ActionModuleGroupBase moduleGroup, int invokedBitmask,
            ImpactCallbackContext context);

        void InvokeMeleeAttackEffectModule(ActionModule module, MeleeUseDataStream data);

        void InvokeMeleeAttackModule(MeleeAttackModule module, MeleeUseDataStream data);

        void InvokeMeleeImpactModules(CharacterItemAction itemAction, ActionModuleGroupBase moduleGroup, int invokedBitmask,
            MeleeImpactCallbackContext context);

        void InvokeShootableDryFireEffectModules(CharacterItemAction itemAction, ActionModuleGroupBase moduleGroup, int invokedBitmask,
            ShootableUseDataStream data);

        void InvokeShootableFireEffectModules(CharacterItemAction itemAction, ActionModuleGroupBase moduleGroup, int invokedBitmask,
            ShootableUseDataStream data);

        void InvokeShootableImpactModules(CharacterItemAction itemAction, ActionModuleGroupBase moduleGroup, int invokedBitmask,
            ShootableImpactCallbackContext context);

        void InvokeThrowableEffectModules(CharacterItemAction itemAction, ActionModuleGroupBase moduleGroup, int invokedBitmask,
            ThrowableUseDataStream data);

        void InvokeUseAttributeModifierToggleModule(ActionModule module, bool on);

        void ItemIdentifierPickup(IItemIdentifier itemIdentifier, int slotID, int amount, bool immediatePickup, bool forceEquip);

        void ItemReloadComplete(ShootableReloaderModule module, bool success, bool immediateReload);

        void LoadDefaultLoadout();

        void ReloadItem(ShootableReloaderModule module, bool fullClip);

        void RemoveAllItems();

        void RemoveItemIdentifierAmount(IItemIdentifier itemIdentifier, int slotID, int amount, bool drop, bool removeCharacterItem,
            bool destroyCharacterItem);

        void StartItemReload(ShootableReloaderModule module);
    }
}

namespace Opsive.UltimateCharacterController.Networking.Traits
{
    public interface INetworkHealthMonitor
    {
        void OnDamage(float amount, Vector3 position, Vector3 direction, float forceMagnitude, int frames, float radius, IDamageSource source,
            Collider hitCollider);

        void Die(Vector3 position, Vector3 force, GameObject attacker);

        void Heal(float amount);
    }

    public interface INetworkInteractableMonitor
    {
        void Interact(GameObject character, Interact interactAbility);
    }

    public interface INetworkRespawnerMonitor
    {
        void Respawn(Vector3 position, Quaternion rotation, bool transformChange);
    }
}

namespace Opsive.UltimateCharacterController.Networking.Game
{
    // The active pool (the last one awake) decides how objects are spawned and destroyed over the network.
    public abstract class NetworkObjectPool : MonoBehaviour
    {
        private static NetworkObjectPool s_Instance;

        public static bool IsNetworkActive() => s_Instance != null;

        public static void Destroy(GameObject obj)
        {
            if (s_Instance != null)
            {
                s_Instance.DestroyInternal(obj);
            }
            else
            {
                ObjectPoolBase.Destroy(obj);
            }
        }

        protected virtual void Awake() => s_Instance = this;

        protected virtual void OnDestroy()
        {
            if (s_Instance == this)
            {
                s_Instance = null;
            }
        }

        protected abstract void NetworkSpawnInternal(GameObject original, GameObject instanceObject, bool sceneObject);

        protected abstract bool SpawnedWithPoolInternal(GameObject obj);

        protected abstract void DestroyInternal(GameObject obj);
    }
}
