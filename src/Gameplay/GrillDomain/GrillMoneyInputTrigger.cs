/*
 * Takes money into the grill in two ways: money items that enter the sibling ItemDropArea, and
 * RequestFillWithMoney calls made through IMoneyFillable. Both raise MoneyFillRequested with a
 * position, and GrillFuel and GrillMoneyRequirementHandler subscribe to it. An item counts only if
 * it is the configured money item, the opener is open or closed for less than _openDisableCooldown
 * seconds, and the grill is accepting money. Drop-area handling runs only on the state authority,
 * which raises one request per remaining charge and then despawns the item. The same check is
 * handed to the item cannon as its ignore callback, and detection prompts depend on sacrifice mode
 * and burning state.
 */
using System;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Utils.Network;
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    [RequireComponent(typeof(ItemDropArea))]
    public class GrillMoneyInputTrigger : NetworkBehaviour, IMoneyFillable
    {
        [SerializeField]
        ItemData _moneyItemData;
        
        [SerializeField]
        ItemCannon _grillItemCannon;
        
        [SerializeField]
        private float _openDisableCooldown = 0.5f;

        Grill _grill;
        ItemDropArea _dropArea;

        /// <summary>
        /// Grace window after the grill closes; a delayed call clears it, and so does any later
        /// change of the open state.
        /// </summary>
        private bool _hostIsOnOpenCooldown;
        private int _openCooldownId;

        public bool IsSpawned => IsValid;

        public NetworkBehaviourId NetworkBehaviourId => Id;

        public bool CanBeFilled => GameManager.Grill.IsAcceptingMoney;

        public string FillActionName => "Add Fuel";

        public event Action<Vector3> MoneyFillRequested;

        private void Awake()
        {
            _dropArea = GetComponent<ItemDropArea>();
            _dropArea.OnItemEnter += DropArea_ItemEnter;
            _grill = GetComponentInParent<Grill>();
            _grillItemCannon.ShouldIgnoreItemCallback = GrillItemCannon_ShouldIgnoreItem;
            _grill.Opener.GrillOpenStateChanged += Opener_GrillOpenStateChanged;
        }

        private void Opener_GrillOpenStateChanged(bool isOpen)
        {
            // Cancelling the pending call first stops an older delayed call from ending a newer
            // window; opening the grill clears the window outright.
            _hostIsOnOpenCooldown = false;
            LeanTween.cancel(_openCooldownId);
            
            if (isOpen)
            {
                return;
            }

            _hostIsOnOpenCooldown = true;
            // Example: if the grill closes at time t, money is still accepted until t + 0.5 with
            // the default cooldown.
            _openCooldownId = LeanTween.delayedCall(gameObject, _openDisableCooldown, () =>
            {
                _hostIsOnOpenCooldown = false;
            }).id;
        }

        private void OnDestroy()
        {
            _dropArea.OnItemEnter -= DropArea_ItemEnter;
        }

        bool GrillItemCannon_ShouldIgnoreItem(Item item)
        {
            // The cannon ignores exactly the items that this trigger would accept.
            return CanItemBeThrownIn(item);
        }

        bool CanItemBeThrownIn(Item item)
        {
            if (item.Data == _moneyItemData)
            {
                // Open or within the grace window is still not enough; the grill must also be
                // accepting money.
                if (_grill.Opener.IsOpen || (_hostIsOnOpenCooldown))
                {
                    return _grill.IsAcceptingMoney;
                }
            }

            return false;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            contextInfo.IsVisible = true;
            // The sacrifice-mode prompt takes precedence over the burning and not-burning prompts.
            if (_grill.IsInSacrificeMode)
            {
                contextInfo.DisplayName = "Dying Embers";
                contextInfo.HighlightMode = DetectableHighlightMode.Neutral;
                contextInfo.ContextMessages.Add("Crawl in to relight the fire");
                return;
            }
            
            if (GameManager.Grill.Fuel.IsBurning)
            {
                contextInfo.DisplayName = "Fire";
                contextInfo.HighlightMode = DetectableHighlightMode.Neutral;
                contextInfo.ContextMessages.Add("Throw in bills as fuel");
            }
            else
            {
                contextInfo.DisplayName = "Empty Fireplace";
                contextInfo.HighlightMode = DetectableHighlightMode.Neutral;
                contextInfo.ContextMessages.Add("Only burns during a ritual");
            }
        }

        public void RequestFillWithMoney(Vector3 lookatPoint)
        {
            MoneyFillRequested?.Invoke(lookatPoint);
        }

        private void DropArea_ItemEnter(Item item)
        {
            // this has to be ran on the server, item cannon's logic doesn't run on the server
            if (!HasStateAuthority)
            {
                return;
            }
            
            if (CanItemBeThrownIn(item))
            {
                if (item.TryGetComponent(out MoneyThrowItemAction moneyThrowItemAction))
                {
                    // Each remaining charge raises its own request, so an item with 3 charges adds
                    // three money's worth of fuel and supplies money 3 times.
                    for (int i = 0; i < moneyThrowItemAction.RemainingCharges; i++)
                    {
                        RequestFillWithMoney(item.RigidBody.position);
                    }
                }
                
                // Only accepted items are despawned; an accepted item without MoneyThrowItemAction
                // is still despawned but adds nothing.
                Runner.Despawn(item.Object);
            }
        }

        public bool CanBeDetectedBy(ActorController actor)
        {
            return _grill.IsOpen;
        }
    }
}
