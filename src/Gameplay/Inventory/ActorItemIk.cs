/*
 * Blends the actor's hand IK onto a held item's grip points, and back off when the item is
 * dropped. It listens to the inventory's HeldItemChanged event from Awake until OnDestroy and
 * branches on the current HeldItem, not on the event argument. On pickup it aims each hand that
 * has an active ItemIkPoints transform and tweens that hand's weight from 0 to 1. On drop it pins
 * both targets where they are relative to the parent transform and tweens both weights to 0. Tween
 * ids are kept so that a new change cancels the blends still running.
 */
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    [RequireComponent(typeof(ActorInventory))]
    public class ActorItemIk : MonoBehaviour
    {
        [SerializeField] private AnimatorIkUpdater _ikSetter;
        [SerializeField] private LeanTweenData _ikInTweenData;
        [SerializeField] private LeanTweenData _ikOutTweenData;
        
        private ActorInventory _characterInventory;

        /// <summary>
        /// Ids of the running weight tweens, passed to LeanTween.cancel before new blends start.
        /// </summary>
        private int _leftHandIkPointTweenId;
        private int _rightHandIkPointTweenId;


        private void Awake()
        {
            _characterInventory = GetComponent<ActorInventory>();
            _characterInventory.HeldItemChanged += Inventory_HeldItemChanged;
        }
        
        private void OnDestroy()
        {
            _characterInventory.HeldItemChanged -= Inventory_HeldItemChanged;
        }

        private void Inventory_HeldItemChanged(Item itemChangedTo)
        {
            if (_characterInventory.HeldItem != null)
            {
                ItemPickedUp(_characterInventory.HeldItem);
            }
            
            else
            {
                ItemDropped();
            }
        }

        private void ItemPickedUp(Item heldItem)
        {
            // Items without an ItemIkPoints component leave the current IK targets and weights
            // untouched.
            if (!heldItem.TryGetComponent(out ItemIkPoints ikPoints))
                return;

            CancelIkTweens();
            
            if (ikPoints.LefthandIkPoint != null)
            {
                _ikSetter.SetIkTarget(AvatarIKGoal.LeftHand, ikPoints.LefthandIkPoint);
                // The weight is reset to 0 before the tween starts, so each pickup blends in from
                // zero rather than from a half-finished drop blend.
                _ikSetter.SetIkWeight(AvatarIKGoal.LeftHand, 0f);

                TweenInLeftHandIk();
            }
            else
            {
                // A missing or inactive left-hand point turns left-hand IK off at once; the right
                // hand has no such branch.
                _ikSetter.SetIkWeight(AvatarIKGoal.LeftHand, 0f);
            }

            if (ikPoints.RightHandIKPoint != null)
            {
                _ikSetter.SetIkTarget(AvatarIKGoal.RightHand, ikPoints.RightHandIKPoint);
                _ikSetter.SetIkWeight(AvatarIKGoal.RightHand, 0f);

                TweenInRightHandIk();
            }
        }

        private void ItemDropped()
        {
            // Freezing turns the live item targets into poses relative to the parent, so the hands
            // ease out from where the item was instead of following it away.
            FreezeIkPoints();
            CancelIkTweens();
            
            TweenOutIk();
        }

        private void FreezeIkPoints()
        {
            _ikSetter.FreezeIkTargetLocally(AvatarIKGoal.LeftHand, transform.parent);
            _ikSetter.FreezeIkTargetLocally(AvatarIKGoal.RightHand, transform.parent);
        }

        private void TweenInLeftHandIk()
        {
            // Starts at the current weight, which ItemPickedUp has just set to 0, and reaches 1
            // over the in-tween's Duration; setData takes the rest of the tween settings from
            // _ikInTweenData.
            _leftHandIkPointTweenId = LeanTween
                .value(_ikSetter.GetIkWeight(AvatarIKGoal.LeftHand), 1f, _ikInTweenData.Duration)
                .setData(_ikInTweenData)
                .setOnUpdate(value => _ikSetter.SetIkWeight(AvatarIKGoal.LeftHand, value)).id;
        }

        private void TweenInRightHandIk()
        {
            _rightHandIkPointTweenId = LeanTween.value(_ikSetter.GetIkWeight(AvatarIKGoal.RightHand), 1f,
                _ikInTweenData.Duration).setData(_ikInTweenData).setOnUpdate(value => _ikSetter.SetIkWeight(AvatarIKGoal.RightHand, value)).id;
        }

        private void TweenOutIk()
        {
            // Both hands start from their current weights, so a drop during a pickup blend at,
            // say, 0.4 fades from 0.4 to 0.
            _rightHandIkPointTweenId = LeanTween.value(_ikSetter.GetIkWeight(AvatarIKGoal.RightHand), 0f,
                _ikOutTweenData.Duration).setData(_ikOutTweenData).setOnUpdate(value => _ikSetter.SetIkWeight(AvatarIKGoal.RightHand, value)).id;

            _leftHandIkPointTweenId = LeanTween
                .value(_ikSetter.GetIkWeight(AvatarIKGoal.LeftHand), 0f, _ikOutTweenData.Duration)
                .setData(_ikOutTweenData)
                .setOnUpdate(value => _ikSetter.SetIkWeight(AvatarIKGoal.LeftHand, value)).id;
        }

        private void CancelIkTweens()
        {
            LeanTween.cancel(_leftHandIkPointTweenId);
            LeanTween.cancel(_rightHandIkPointTweenId);
        }
    }
}
