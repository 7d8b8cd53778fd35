/*
 * Attaches a draggable customer body to whoever picks up one particular item. When the pickup
 * reports that item, the pickup object is destroyed. One frame later the body's spring joint is
 * connected to the item's rigidbody, the holder's IK setter is given this body's four hand
 * targets, and the fake hands are shown. The holder's inventory-remove event is then watched.
 * Dropping the required item releases the joint, turns IK off, hides the fake hands and
 * instantiates the dropped-item prefab under this object. _dragCharacter records the current
 * holder so that its event can be unregistered.
 */
using System.Collections;
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Utils.Attributes;
using Bralezo.Scripts.Utils.Extensions;
using Opsive.Shared.Events;
using Opsive.Shared.Inventory;
using Opsive.UltimateCharacterController.Items;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.Items
{
    public class CustomerDragInitializer : MonoBehaviour
    {
        [SerializeField]
        private ItemDefinitionBase _requiredItem;
        [SerializeField] 
        private List<GameObject> _fakeHands = new();
        [SerializeField]
        private GameObject _droppedItemPrefab;
        [SerializeField]
        private uint _playerHandsID;
        
        
        [SerializeField]
        private Transform _firstPersonRightTarget;
        [SerializeField]
        private Transform _firstPersonLeftTarget;
        [SerializeField]
        private Transform _thirdPersonRightTarget;
        [SerializeField]
        private Transform _thirdPersonLeftTarget;
        
        [SerializeField, AutoAssign] 
        private NetworkItemPickup _itemPickup; 
        [SerializeField, AutoAssign] 
        private SpringJoint _springJoint; 
        [SerializeField, AutoAssign]
        private List<SkinnedMeshRenderer> _skinnedMeshRenderers = new();

        private GameObject _dragCharacter;

        private void Start()
        {
            // Skinned meshes keep updating while off screen, so the dragged body still deforms and
            // keeps correct bounds when the camera is not looking at it.
            SetRenderWhenOffScreen();
            // The fake hands stay hidden until the required item is picked up.
            SetFakeHandsActive(false);
            _itemPickup.OnPickup += OnItemPickup;
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent<CharacterItem>("OnInventoryAddItem", OnItemPickup);
            EventHandler.UnregisterEvent<CharacterItem, int>("OnInventoryRemoveItem", OnDrop);
            if (_dragCharacter != null)
            {
                EventHandler.UnregisterEvent<CharacterItem, int>(_dragCharacter, "OnInventoryRemoveItem", OnDrop);
            }
        }

        private void SetRenderWhenOffScreen()
        {
            foreach (var meshRenderer in _skinnedMeshRenderers)
            {
                meshRenderer.updateWhenOffscreen = true;
            }
        }

        private void OnItemPickup(CharacterItem item)
        {
            // Pickups of any other item leave the body untouched.
            if (item.ItemDefinition != _requiredItem)
                return;
            if (_itemPickup != null)
            {
                Destroy(_itemPickup.gameObject);
            }

            // Joint and IK setup are deferred by one frame (see AssignJoint). The holder is
            // recorded immediately.
            StartCoroutine(AssignJoint(item));
            _dragCharacter = item.Character;
            // Registered on the holder's own event, so drops by other characters are not seen.
            EventHandler.RegisterEvent<CharacterItem, int>(item.Character, "OnInventoryRemoveItem", OnDrop);
        }

        private IEnumerator AssignJoint(CharacterItem item)
        {
            // Everything below runs one frame after the pickup.
            yield return null;
            // Uses the first SpringJoint found on this object or its children, not the
            // auto-assigned _springJoint field.
            if (this.TryGetComponentInChildren<SpringJoint>(out var spring))
            {
                spring.connectedBody = item.GetComponent<Rigidbody>();
                // Turning off auto-configuration keeps the connected anchor fixed instead of
                // letting the joint recompute it from the bodies' current positions.
                spring.autoConfigureConnectedAnchor = false;
            }
            
            // The IK setter is searched for under the root of the item's hierarchy, so it belongs
            // to the character holding the item.
            if(item.transform.root.TryGetComponentInChildren<PlayerCustomerDragIkSetter>(out var ikSetter))
            {
                ikSetter.ShouldSetIk = true;
                ikSetter.FirstPersonLeftTarget = _firstPersonLeftTarget;
                ikSetter.FirstPersonRightTarget = _firstPersonRightTarget;
                ikSetter.ThirdPersonLeftTarget = _thirdPersonLeftTarget;
                ikSetter.ThirdPersonRightTarget = _thirdPersonRightTarget;
            }

            if (_fakeHands != null)
            {
                SetFakeHandsActive(true, item.Character);
            }
        }

        private void SetFakeHandsActive(bool active, GameObject character = null)
        {
            foreach (var hands in _fakeHands)
            {
                hands.SetActive(active);
            }

            if (character == null || character.TryGetComponent<LookTarget>(out var lookTarget) == false)
                return;
            
            foreach (var target in lookTarget.Targets)
            {
            }
        }

        private void OnDrop(CharacterItem item, int amount)
        {
            // Other items dropped by the same holder are ignored.
            if (item.ItemDefinition != _requiredItem)
                return;
            if (_dragCharacter != null)
            {
                // The event is unregistered before anything else, so a later drop by this
                // character no longer reaches this body.
                EventHandler.UnregisterEvent<CharacterItem, int>(_dragCharacter, "OnInventoryRemoveItem", OnDrop);
                _dragCharacter = null;
            }
            if(item.gameObject.transform.root.TryGetComponentInChildren<PlayerCustomerDragIkSetter>(out var ikSetter))
            {
                ikSetter.ShouldSetIk = false;
            }
            if (this.TryGetComponentInChildren<SpringJoint>(out var spring))
            {
                // Re-enabling auto-configuration lets the joint derive its connected anchor again.
                spring.autoConfigureConnectedAnchor = true;
            }
            SetFakeHandsActive(false, item.Character);
            // A new dropped-item instance is created under this object on every drop of the
            // required item.
            Instantiate(_droppedItemPrefab, transform);
        }
    }
}
