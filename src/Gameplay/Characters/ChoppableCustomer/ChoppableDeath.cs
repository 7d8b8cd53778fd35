/*
 * Local, non-networked chop death. A hit counts only when the attacker's active item in slot 0 is
 * one of _itemsCausingChoppedDeath; the body then flashes, shrinks away and OnChopped fires. It
 * tracks its own chopped flag, so a body dies this way only once.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using GodspearP.GTween;
using Opsive.Shared.Inventory;
using Opsive.Shared.Utility;
using Opsive.UltimateCharacterController.Inventory;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.ChoppableCustomer
{
    public class ChoppableDeath : MonoBehaviour
    {
        [SerializeField]
        private ItemDefinitionBase[] _itemsCausingChoppedDeath;

        [SerializeField]
        private GameObject _bodyTweenPoint;

        [SerializeField]
        private LeanTweenData _hitFlashData;

        [SerializeField]
        private LeanTweenData _scaleDownData;

        [FormerlySerializedAs("_onChopped")]
        public UnityEvent OnChopped;

        private readonly List<NetworkObject> _spawnedObjects = new();

        private Renderer[] _renderers;
        private bool _isChopped;

        private void Awake()
        {
            _renderers = _bodyTweenPoint.GetComponentsInChildren<Renderer>();
        }

        public void WasChopped(Vector3 choppedPosition, Vector3 choppedDirection, GameObject attacker)
        {
            // The latch is set only after a qualifying hit, so rejected hits never block a later
            // valid one; nothing here clears it.
            if (_isChopped)
            {
                return;
            }

            // The hit is ignored if there is no attacker, or if the attacker's own GameObject has
            // no Opsive Inventory.
            if (attacker == null || !attacker.TryGetComponent<Opsive.UltimateCharacterController.Inventory.Inventory>(out var attackerInventory))
            {
                return;
            }

            var activeItem = attackerInventory.GetActiveCharacterItem(0);

            // An empty slot or an unlisted ItemDefinition leaves the body untouched.
            if (activeItem == null || !_itemsCausingChoppedDeath.Contains(activeItem.ItemDefinition))
            {
                return;
            }

            DisableBody();
            
            OnChopped.Invoke();
            _isChopped = true;
        }

        private void DisableBody()
        {
            // Same flash and shrink as ChoppableCustomer, but without its shake.
            LeanTween.value(0, 1, _hitFlashData.Duration)
                .setData(_hitFlashData)
                .setOnUpdate(x => { SetRenderMaterialHit(x); });

            LeanTween.scale(_bodyTweenPoint, Vector3.zero, _scaleDownData.Duration)
                .setData(_scaleDownData)
                .setOnComplete(() => { _bodyTweenPoint.SetActive(false); });
        }

        private void SetRenderMaterialHit(float hitBlend)
        {
            foreach (var meshRenderer in _renderers)
            {
                foreach (var material in meshRenderer.materials)
                {
                    // The blend is applied to each renderer's own material instances, obtained
                    // through Renderer.materials.
                    material.SetFloat("_HitBlend", hitBlend);
                }
            }
        }
    }
}
