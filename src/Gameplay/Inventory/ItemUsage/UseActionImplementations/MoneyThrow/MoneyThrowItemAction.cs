/*
 * Lets a held money bundle be spent charge by charge on an IMoneyFillable that the holder looks
 * at. RemainingCharges is networked: state authority sets it from _maxCharges on spawn,
 * FillMoneyFillable lowers it after the throw delay, and an empty bundle is dropped and despawned.
 * Every change reruns OnRemainingChargesChangedRender, which tweens the mesh, collider and IK
 * target so the stack visibly shrinks. The charge count is also appended to the detected-object
 * name and to the action prompts.
 */
using System;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow
{
    [RequireComponent(typeof(Item))]
    public class MoneyThrowItemAction : ItemNetworkComponent, IItemUseAction, IDetectableObjectDelegate
    {
        [SerializeField] public NetworkContextEventHandlers<Item> OnMoneyThrown = new();
        [SerializeField] private AnimationSequence _throwSequence;
        [SerializeField] private float _throwEventDelay;
        /// <summary>
        /// The starting charge count, copied into RemainingCharges only in Spawned.
        /// </summary>
        [SerializeField] private int _maxCharges;
        [SerializeField] private float _maxMeshScale = 1f;
        [SerializeField]
        [Tooltip("Charges at which the max scale is reached, any charges under this max amount will lerp between 0 and max scale")]
        private float _maxScaleCharges = 10;
        [SerializeField] private GameObject _meshScaleObject;
        [SerializeField] private GameObject _colliderScaleObject;
        [SerializeField] private LeanTweenData _meshScaleTweenData;
        [SerializeField] private GameObject _ikMoveObject;
        [SerializeField] private float _ikMoveOffsetOnMaxScale = 0.1f;
        [SerializeField] private float _dropEmptyMoneyDelay = 0.5f;
        [SerializeField] private float _destroyEmptyMoneyDelay = 1f;
        [Space] 
        [SerializeField] private ItemActionContextInfoSettings _actionInfoSettings;

        private int _throwEventId;
        private int _meshScaleId;
        /// <summary>
        /// The last applied scale fraction, from 0 to 1; the next tween starts from it so a shrink
        /// continues from the current size.
        /// </summary>
        private float _currentScaleLerpValue;

        [Networked, OnChangedRender(nameof(OnRemainingChargesChangedRender))]
        public int RemainingCharges { get; private set; }

        public bool IsStoppable => true;
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Use is refused once the charges run out.
        /// </summary>
        public bool IsPossible => RemainingCharges > 0;

        public NetworkBehaviourId NetworkBehaviourId => Id;


        public override void Spawned()
        {
            if (HasStateAuthority)
            {
                RemainingCharges = _maxCharges;
            }

            // Called directly so the mesh matches the spawned charge count without waiting for a
            // change.
            OnRemainingChargesChangedRender();
        }
        
        protected override void OnAwake()
        {
            _throwSequence.InitialSetup(gameObject, this);
        }

        public void SetMaxCharges(int charges)
        {
            if (!HasStateAuthority)
                return;

            // Only the field read in Spawned changes; RemainingCharges on an object that has
            // already spawned stays as it is.
            _maxCharges = charges;
        }
        
        public bool CanBeDetected(ActorController actor)
        {
            return true;
        }
        
        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            // For example, a name of Cash with 3 charges shows as Cash (3x).
            contextInfo.DisplayName = $"{contextInfo.DisplayName} ({RemainingCharges}x)";
        }

        public void StartUse(ActorController actor)
        {
            IsBusy = true;
        }

        public void StartUseRender(ActorController actor)
        {
            // A throw that is already pending ignores further render calls.
            if (LeanTween.isTweening(_throwEventId))
                return;
            
            IsBusy = true;
            _throwEventId = LeanTween.delayedCall(_throwEventDelay, () =>
            {
                OnMoneyThrown.Invoke(actor, Item);
                FillMoneyFillable();
                IsBusy = false;
            }).id;
            _throwSequence.Animate(null, false);
        }

        private void FillMoneyFillable()
        {
            // A drop before the delay elapses leaves the holder null; nothing is filled then.
            if (Item.CurrentItemHolder == null) return;
            var actor = Item.CurrentItemHolder.GetComponentInParent<ActorController>();
            // Only the holder actor's state authority fills the target and spends charges.
            if (!actor.HasStateAuthority) return;
            
            if (actor.LookAt.DetectedObject is IMoneyFillable moneyFillable)
            {
                if (moneyFillable.CanBeFilled)
                {
                    // A charge is spent only when the target reports CanBeFilled; the raycast
                    // point is passed along with the fill request.
                    SubtractCharge();
                    moneyFillable.RequestFillWithMoney(actor.LookAt.RaycastPoint);
                }
            }
        }

        public void StopUseRender()
        {
            IsBusy = false;
        }

        private void SubtractCharge()
        {
            RemainingCharges--;
            // The despawn is scheduled only on state authority; at 0 charges, IsPossible already
            // blocks further use.
            if (RemainingCharges <= 0 && HasStateAuthority)
                DestroyMoney();
        }

        private void DestroyMoney()
        {
            // The drop (default 0.5 s) comes before the despawn (default 1 s) so the item leaves
            // the holder's inventory first.
            LeanTween.delayedCall(_dropEmptyMoneyDelay, () =>
            {
                if (Item.CurrentItemHolder == null) return;
                Item.CurrentItemHolder.RequestDropItem(true);
            });

            LeanTween.delayedCall(_destroyEmptyMoneyDelay, () =>
            {
                // Skips despawning when the runner stopped during the delay.
                if (Runner != null && Runner.IsRunning)
                {
                    Runner.Despawn(Object);
                }
            });
        }

        private void OnRemainingChargesChangedRender()
        {
            // Stops any running scale tween so that two tweens never write the scale at once.
            LeanTween.cancel(_meshScaleId);

            // This is float division because _maxScaleCharges is a float: 4 charges with 10 gives
            // 0.4, and 15 charges clamps to 1.
            float currentScaleLerp = Mathf.Min(RemainingCharges / _maxScaleCharges, 1.0f);
            
            // Exit early and scale the mesh down so that money doesn't return past 0 if scale is 0
            if (currentScaleLerp <= 0.0f)
            {
                // Resetting here makes a later refill tween grow from empty.
                _currentScaleLerpValue = 0.0f;
                
                _meshScaleId = LeanTween.scale(_meshScaleObject, Vector3.zero, _meshScaleTweenData.Duration).setData(_meshScaleTweenData).id;
                return;
            }
            
            // Tweens from the last applied fraction to the new one, e.g. from 0.5 to 0.4 when one
            // charge is spent with 10 max-scale charges.
            _meshScaleId = LeanTween.value(gameObject, _currentScaleLerpValue, currentScaleLerp, _meshScaleTweenData.Duration).setOnUpdate((float val) =>
            {
                UpdateScaleObjects(val);
            }).setData(_meshScaleTweenData).id;
        }

        private void UpdateScaleObjects(float currentScaleLerpValue)
        {
            _currentScaleLerpValue = currentScaleLerpValue;
            // Only Y scales, with a floor of 0.01: at 0.4 with _maxMeshScale 1, Y is 0.01 + 0.4 ×
            // 0.99 = 0.406 for both the mesh and the collider.
            Vector3 minScale = new Vector3(1, 0.01f, 1);
            Vector3 maxScale = new Vector3(1, _maxMeshScale, 1);
            
            _colliderScaleObject.transform.localScale = Vector3.Lerp(minScale, maxScale, currentScaleLerpValue);
            _meshScaleObject.transform.localScale = Vector3.Lerp(minScale, maxScale, currentScaleLerpValue);

            Vector3 minLocalPos = Vector3.zero;
            Vector3 maxLocalPos = Vector3.up * _ikMoveOffsetOnMaxScale;
            float yValue = Mathf.Lerp(minLocalPos.y, maxLocalPos.y, _currentScaleLerpValue);
            // The IK target rises with the stack: at 0.4 with the default 0.1 offset it sits at y
            // = 0.04, and X and Z are reset to 0.
            _ikMoveObject.transform.localPosition = new Vector3(0f, yValue, 0f);
        }
        
        public void UpdateActionContextInfo(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
        {
            _actionInfoSettings.Apply(primary, secondary);

            var detected = GameManager.LocalPlayer.LookAt.DetectedObject;
            
            if (detected is IMoneyFillable fillable)
            {
                // The fill prompt is shown only when the detected object's network object is
                // valid.
                var networkObject = detected.NetworkBehaviourId.Object;
                if (networkObject.IsValid)
                {
                    // Both labels take the fill action name, but only primary is marked Possible.
                    if (fillable.CanBeFilled && fillable.FillActionName.IsNotNullOrEmpty())
                    {
                        primary.Label = fillable.FillActionName;
                        secondary.Label = fillable.FillActionName;
                        primary.DisplayStyle = PlayerActionContextInfoStyle.Possible;
                    }
                }
            }

            // The count is appended to any non-empty label, e.g. Pay becomes Pay (3x); empty or
            // null labels become empty strings.
            secondary.Label = secondary.Label.IsNullOrEmpty() ? "" : $"{secondary.Label} ({RemainingCharges}x)";
            primary.Label = primary.Label.IsNullOrEmpty() ? "" : $"{primary.Label} ({RemainingCharges}x)";
        }
    }
}
