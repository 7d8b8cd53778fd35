/*
 * Runs a networked item that is either held in an ActorInventory socket or lying free in the
 * world. The networked flags CurrentItemHolder, IsKinematicWhenDropped, HasPhysicsCollision and
 * CanBePickedUp are the source of truth. ApplySimulationState turns them into the rigidbody's
 * kinematic flag and the physics colliders. It runs on spawn, before every tick and after each
 * pickup or drop request. Each network tick a held item is snapped to its holder's socket, and a
 * free item's pose is recorded. Render-side change callbacks switch the pickup colliders and raise
 * PickedUp or Dropped once per holder change, and spawn and despawn are reported to the
 * GameManager item registry.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Fusion.Addons.Physics;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public class Item : NetworkBehaviour, IDetectableObject, IUnityObject, ISpawnAware, IBeforeTick, ILocationAware
    {
        /// <summary>
        /// Supplies the socket lookups, the detect-while-holding flag, name, icon and suspicion
        /// profile. ChangeItemData swaps this plain field on this instance only; it is not one of
        /// the [Networked] properties.
        /// </summary>
        [SerializeField] private ItemData _data;

        /// <summary>
        /// Spawned reads the root Rigidbody from this component's GameObject, so it must sit on the
        /// same object as the body that gets moved.
        /// </summary>
        [SerializeField] private NetworkRigidbody _itemNetworkedRigidbody;

        /// <summary>
        /// Only the first entry's activeSelf is read as the state of the whole group, so each array
        /// needs at least one entry, and all its entries must be switched together.
        /// </summary>
        [SerializeField] private GameObject[] _physicsCollisionObjects;
        [SerializeField] private GameObject[] _pickupCollisionObjects;

        /// <summary>
        /// Null means the item lies in the world. Changes run OnCurrentItemHolderChangedRender on
        /// the render side.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnCurrentItemHolderChangedRender))] public ActorInventory CurrentItemHolder { get; set; }
        /// <summary>
        /// Keeps the body kinematic after a drop; RequestDrop sets it and Shoot clears it.
        /// </summary>
        [Networked] public NetworkBool IsKinematicWhenDropped { get; set; }
        /// <summary>
        /// Gates both detection and the pickup colliders.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnCollisionStateChangedRender))] public NetworkBool CanBePickedUp { get; set; } = true;

        /// <summary>
        /// Only takes effect while the item is not held; held items always have physics collision
        /// off.
        /// </summary>
        [Networked] public NetworkBool HasPhysicsCollision { get; set; } = true;

        public NetworkBehaviourId NetworkBehaviourId => Id;
        public int DetectionPriority => 100;
        public ItemData Data => _data;
        public bool IsHeld => CurrentItemHolder != null;

        public ValueReference<Location> Location { get; } = new();

        public event Action Dropped;
        public event Action<ActorInventory> PickedUp;

        private readonly ActivatorEvent<Item> _spawnStatus = new();
        public ActivatorEvent<Item>.ActivatorEventReference OnSpawned => _spawnStatus.Active;
        public ActivatorEvent<Item>.ActivatorEventReference OnDespawned => _spawnStatus.Inactive;
        public bool IsSpawned => _spawnStatus.IsActivated;

        public Rigidbody RigidBody => _itemRigidBody;
        
        public NetworkRigidbody NetworkedRigidbody => _itemNetworkedRigidbody;

        /// <summary>
        /// The holder for which PickedUp was last raised. It makes PickedUp and Dropped fire once
        /// per real change, even when the render callback runs again for the same value, for
        /// example from Spawned.
        /// </summary>
        private ActorInventory _localItemHolder;

        private Rigidbody _itemRigidBody;
        /// <summary>
        /// GetComponentsInChildren includes the root's own Rigidbody and inactive children, so the
        /// array has at least one entry whenever the root has a body.
        /// </summary>
        private Rigidbody[] _childRigidBodies;

        private readonly List<IDetectableObjectDelegate> _detectableObjectDelegates = new();

        /// <summary>
        /// Refreshed every tick while the item is free and left unchanged while it is held, so it
        /// keeps the pose from just before the pickup.
        /// </summary>
        public Vector3 LastNonHeldPosition;
        public Quaternion LastNonHeldRotation;

        /// <summary>
        /// The rigidbodies must be cached before ApplySimulationState, which reads _itemRigidBody.
        /// The render callback is then run once, so the colliders and PickedUp match a holder the
        /// item already has at spawn.
        /// </summary>
        public override void Spawned()
        {
            _itemRigidBody = _itemNetworkedRigidbody.GetComponent<Rigidbody>();
            _childRigidBodies = GetComponentsInChildren<Rigidbody>(true);

            ApplySimulationState();
            OnCurrentItemHolderChangedRender();

            // Fills the list with the delegates on this GameObject only; detection and
            // context-info updates consult them.
            GetComponents(_detectableObjectDelegates);

            // Activated last so that OnSpawned subscribers see a fully configured item.
            _spawnStatus.Activate(this);
            GameManager.Items.ItemSpawned(this);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (CurrentItemHolder != null)
            {
                // An item despawned while held asks its holder to drop it first.
                CurrentItemHolder.RequestDropItem();
            }
            _spawnStatus.Deactivate();
            NetworkObjectDespawned.Publish(Object);
            // The registry is only touched while the GameManager singleton still exists.
            if (SingletonMonoBehaviour<GameManager>.Instance != null)
            {
                GameManager.Items.ItemDespawned(this);
            }
        }

        [SerializeField] private BaseSoundEvent _itemThrowSound;
        
        /// <summary>
        /// Reapplies the networked flags before every tick, so values that arrive from the network
        /// take effect as well as local requests.
        /// </summary>
        void IBeforeTick.BeforeTick()
        {
            ApplySimulationState();
        }

        public override void FixedUpdateNetwork()
        {
            MoveHeldItemToSocket();
        }

        public void Despawn()
        {
            Runner.Despawn(Object);
        }

        public void ChangeItemData(ItemData itemData)
        {
            _data = itemData;
        }

        /// <summary>
        /// Moves both the rigidbody and the transform, so the new pose is visible at once.
        /// Velocities are cleared only on a dynamic body, so the item doesn't carry its old motion.
        /// </summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            _itemRigidBody.position = position;
            _itemRigidBody.rotation = rotation;
            if (!_itemRigidBody.isKinematic)
            {
                _itemRigidBody.linearVelocity = Vector3.zero;
                _itemRigidBody.angularVelocity = Vector3.zero;
            }
            transform.position = position;
            transform.rotation = rotation;
        }

        /// <summary>
        /// Returns without change for a null holder, a caller without authority, or a repeat
        /// request from the current holder. Otherwise ApplySimulationState runs at once, so the
        /// item goes kinematic and loses physics collision in the same step.
        /// </summary>
        internal void RequestPickup(ActorInventory itemHolder)
        {
            if (itemHolder == null) return;
            if (!CanSimulateInteractionFor(itemHolder.Object)) return;
            if (CurrentItemHolder == itemHolder) return;

            CurrentItemHolder = itemHolder;
            ApplySimulationState();
        }

        /// <summary>
        /// The flags are written before ApplySimulationState reads them. With the defaults the
        /// dropped item ends up dynamic, colliding and pickable. Authority is checked against the
        /// holder's object before the holder is cleared.
        /// </summary>
        internal void RequestDrop(bool stayKinematic = false, bool hasPhysicsCollision = true, bool canBePickedUp = true)
        {
            ActorInventory itemHolder = CurrentItemHolder;
            if (itemHolder == null) return;
            if (!CanSimulateInteractionFor(itemHolder.Object)) return;

            CurrentItemHolder = null;
            IsKinematicWhenDropped = stayKinematic;
            HasPhysicsCollision = hasPhysicsCollision;
            CanBePickedUp = canBePickedUp;
            ApplySimulationState();
        }

        public void PlayThrowSound()
        {
            if (_itemThrowSound != null)
            {
                _itemThrowSound.RPCPlay();
            }
        }
        
        /// <summary>
        /// Writes the rigidbody directly and does not touch CurrentItemHolder. While the item is
        /// still held, the next ApplySimulationState makes it kinematic again, so the impulse only
        /// lasts on a free item. The physics colliders follow HasPhysicsCollision at the next
        /// ApplySimulationState.
        /// </summary>
        public void Shoot(Vector3 force)
        {
            IsKinematicWhenDropped = false;
            CanBePickedUp = true;
            HasPhysicsCollision = true;
            RigidBody.isKinematic = false;
            RigidBody.WakeUp();
            RigidBody.AddForce(force, ForceMode.Impulse);
        }
        
        /// <summary>
        /// Looks only on this item's own GameObject, not its children.
        /// </summary>
        public bool Is<T>(out T item)
        {
            item = GetComponent<T>();
            return item != null;
        }
        
        /// <summary>
        /// All three checks must pass, and then any delegate can still veto. For example, an actor
        /// already holding something gets false unless DetectableWhileHoldingItem is set.
        /// </summary>
        public bool CanBeDetectedBy(ActorController actor)
        {
            bool result = !IsHeld && (!actor.Inventory.IsHoldingItem || _data.DetectableWhileHoldingItem) && CanBePickedUp;

            if (result)
            {
                foreach (IDetectableObjectDelegate detectable in _detectableObjectDelegates)
                {
                    if (!detectable.CanBeDetected(actor))
                    {
                        return false;
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Uses the local player's inventory, not a given actor. The item is hidden when the local
        /// player holds something and the item isn't detectable while holding. When it is
        /// detectable while holding, the highlight becomes Persistent. Delegates run last and can
        /// overwrite any of these fields.
        /// </summary>
        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            bool isHoldingItem = GameManager.LocalPlayer.Inventory.IsHoldingItem;
            bool detectableWhileHoldingItem = _data.DetectableWhileHoldingItem;
			
            contextInfo.IsVisible = !(isHoldingItem && !detectableWhileHoldingItem);
            contextInfo.DisplayName = _data.Name;
            contextInfo.DisplayIcon = _data.Icon;
            contextInfo.SuspicionProfile = _data.ItemSuspicionProfile.GetSuspicionProfile(SuspicionProfileGroup.Customer);
            contextInfo.HighlightMode = detectableWhileHoldingItem && isHoldingItem ? DetectableHighlightMode.Persistent : DetectableHighlightMode.Neutral;

            foreach (IDetectableObjectDelegate detectable in _detectableObjectDelegates)
            {
                detectable.UpdateDetectableObjectContextInfo(contextInfo);
            }
        }
        
        /// <summary>
        /// Colliders are updated before the visual events, so PickedUp and Dropped handlers see the
        /// new collider state.
        /// </summary>
        private void OnCurrentItemHolderChangedRender()
        {
            OnCollisionStateChangedRender();

            if (IsHeld)
            {
                CurrentItemHolderPickedUpVisually();
            }
            else
            {
                CurrentItemHolderDroppedVisually();
            }
        }

        private void OnCollisionStateChangedRender()
        {
            // Comparing against the first entry skips SetActive calls when nothing changed.
            bool enablePickupCollision = !IsHeld && CanBePickedUp;
            if(_pickupCollisionObjects[0].activeSelf != enablePickupCollision)
            {
                EnablePickupCollision(enablePickupCollision);
            }
        }

        private void EnablePickupCollision(bool enabled)
        {
            foreach (GameObject collisionObject in _pickupCollisionObjects)
            {
                collisionObject.SetActive(enabled);
            }
        }

        private void CurrentItemHolderPickedUpVisually()
        {
            if (_localItemHolder == CurrentItemHolder) return;
            _localItemHolder = CurrentItemHolder;
            
            PickedUp?.Invoke(CurrentItemHolder);
        }
        
        public void CurrentItemHolderDroppedVisually()
        {
            if (_localItemHolder == null) return;
            _localItemHolder = null;
            Dropped?.Invoke();
        }

        /// <summary>
        /// Allows the state authority, the input authority over the item, or a client with input
        /// authority over the holder's object. The last case lets a player act on its own pickups
        /// and drops.
        /// </summary>
        private bool CanSimulateInteractionFor(NetworkObject holder)
        {
            if (HasStateAuthority) return true;
            if (HasInputAuthority) return true;
            return holder != null && holder.HasInputAuthority;
        }

        /// <summary>
        /// Acts only when the kinematic flag must flip. On the switch to kinematic, child bodies
        /// are snapped and velocities cleared before the flag is set. On the switch to dynamic, the
        /// body is woken so it responds to gravity at once.
        /// </summary>
        private void ApplySimulationState()
        {
            bool kinematic = IsHeld || IsKinematicWhenDropped;
            if (_itemRigidBody.isKinematic != kinematic)
            {
                if (kinematic)
                {
                    SnapChildRigidBodiesToHeldPose();
                    _itemRigidBody.linearVelocity = Vector3.zero;
                    _itemRigidBody.angularVelocity = Vector3.zero;
                }

                _itemRigidBody.isKinematic = kinematic;
                if (!kinematic)
                {
                    _itemRigidBody.WakeUp();
                }
            }

            bool enableCollision = !IsHeld && HasPhysicsCollision;
            if (enableCollision != _physicsCollisionObjects[0].activeSelf)
            {
                EnableCollision(enableCollision);
            }
        }

        /// <summary>
        /// Runs only while held and when more than the root body exists. Each body's offset from
        /// the root is rotated by the difference between the socket rotation and the root's current
        /// rotation, then placed relative to the socket. Example: root at the origin with identity
        /// rotation, a child at (1,0,0), and a socket at (0,1,0) turned 90° about Y; the child
        /// lands at (0,1,-1). The root itself has zero offset, so it lands exactly on the socket
        /// pose.
        /// </summary>
        private void SnapChildRigidBodiesToHeldPose()
        {
            if (!IsHeld || _childRigidBodies == null || _childRigidBodies.Length <= 1) return;

            Vector3 holderPosition = CurrentItemHolder.SocketManager.GetItemPosition(_data);
            Quaternion holderRotation = CurrentItemHolder.SocketManager.GetItemRotation(_data);
            Vector3 rootPosition = _itemRigidBody.position;
            Quaternion localToHolderRotation = holderRotation * Quaternion.Inverse(_itemRigidBody.rotation);

            foreach (Rigidbody childRigidBody in _childRigidBodies)
            {
                if (childRigidBody == null) continue;

                Vector3 childOffset = childRigidBody.position - rootPosition;
                Vector3 childPosition = holderPosition + localToHolderRotation * childOffset;
                Quaternion childRotation = localToHolderRotation * childRigidBody.rotation;

                // Children with a NetworkRigidbody are moved through Teleport, so the jump is
                // treated as a teleport rather than as motion.
                if (childRigidBody.TryGetComponent<NetworkRigidbody>(out NetworkRigidbody networkRigidbody))
                {
                    networkRigidbody.Teleport(childPosition, childRotation);
                }
                else
                {
                    childRigidBody.position = childPosition;
                    childRigidBody.rotation = childRotation;
                }

                if (!childRigidBody.isKinematic)
                {
                    childRigidBody.linearVelocity = Vector3.zero;
                    childRigidBody.angularVelocity = Vector3.zero;
                    childRigidBody.WakeUp();
                }
            }
        }

        private void EnableCollision(bool enabled)
        {
            foreach (GameObject collisionObject in _physicsCollisionObjects)
            {
                collisionObject.SetActive(enabled);
            }
        }

        /// <summary>
        /// A held item is written to the socket pose each tick through both the rigidbody and its
        /// transform. A free item only has its last pose recorded.
        /// </summary>
        void MoveHeldItemToSocket()
        {
            if (!IsHeld)
            {
                LastNonHeldPosition = _itemRigidBody.position;
                LastNonHeldRotation = _itemRigidBody.rotation;
                return;
            }

            Vector3 holderPosition = CurrentItemHolder.SocketManager.GetItemPosition(_data);
            Quaternion holderRotation = CurrentItemHolder.SocketManager.GetItemRotation(_data);

            _itemRigidBody.position = holderPosition;
            _itemRigidBody.rotation = holderRotation;
            _itemRigidBody.transform.position = holderPosition;
            _itemRigidBody.transform.rotation = holderRotation;
        }
    }
}
