/*
 * Turns a swing of a held item into at most one hit on whatever the holder is looking at. StartUse
 * publishes an ItemUseHitEvent and, after _hitDelay, GatherHitData copies the look detector's
 * raycast into _hitData. The next FixedUpdateNetwork on the holder with input authority hands that
 * data to the first accepting IItemHitReactor on the same object and then clears it.
 * StartUseRender drives the visual side on its own: animator state, hit sequence, swish sound and
 * the end of IsBusy. Pick-up and drop events set and clear the look detector, so hits are only
 * gathered while the item sits in an actor's inventory.
 */
using Fusion;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils.Extensions;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using System.Linq;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting.Base
{
    /// <summary>
    /// Implemented by components on the same object as ItemUseHit; reactors are asked in priority
    /// order, and CanBeHit lets one decline so the next gets a chance.
    /// </summary>
    public interface IItemHitReactor
    {
        /// <summary>
        /// Default 0; ItemUseHit sorts descending, so a reactor returning 1 is tried before any
        /// left at the default.
        /// </summary>
        public int HitReactionPritority => 0;

        public bool CanBeHit(ItemUseHitData hitData) => true;

        /// <summary>
        /// Called only on the first reactor whose CanBeHit returned true, once per gathered hit.
        /// </summary>
        void HitSomething(ItemUseHitData hitData);
    }
    
    [RequireComponent(typeof(ItemAnimatorStateSetter), typeof(Item))]
    public class ItemUseHit : ItemNetworkComponent, IItemUseAction
    {
        [SerializeField] private float _hitDelay = 0.1f;
        [SerializeField] private float _animationDuration;
        [SerializeField] private ItemActionContextInfoSettings _actionInfoSettings;
        [SerializeField] private AnimationSequence _hitSequence;
        [SerializeField] private BaseSoundEvent _swishSoundEvent;

        [Tooltip("This should only contain the material impact of the WEAPON, nothing fleshy unless the weapon is made of flesh")]
        [SerializeField] private BaseSoundEvent _hitSoundEvent;
        
        /// <summary>
        /// LeanTween id of the pending GatherHitData call; StartUse ignores new uses while it is
        /// still tweening.
        /// </summary>
        private int _hitDelayId;
        private ItemAnimatorStateSetter _itemAnimatorStateSetter;
        private ActorLookDetector _lookDetector;
        
        private IItemHitReactor[] _hitReactorsOnItem;
        private ItemUseHitData _hitData;

        private int _animationTweenId;
        
        public NetworkBehaviourId NetworkBehaviourId => Id;
        
        public bool IsStoppable => true;
        public bool IsPossible => true;

        public bool IsBusy { get; private set; }
        
        protected override void OnAwake()
        {
            _itemAnimatorStateSetter = GetComponent<ItemAnimatorStateSetter>();
            Item.PickedUp += Item_PickedUp;
            Item.Dropped += Item_Dropped;
            
            // Sort by priority
            _hitReactorsOnItem = GetComponents<IItemHitReactor>();
            // OrderByDescending is stable, so reactors that share a priority keep the order
            // GetComponents returned them in.
            _hitReactorsOnItem = _hitReactorsOnItem.OrderByDescending(hitReactor => hitReactor.HitReactionPritority).ToArray();
            
            _hitSequence.InitialSetup(gameObject, this);
        }

        private void OnDestroy()
        {
            Item.PickedUp -= Item_PickedUp;
            Item.Dropped -= Item_Dropped;
        }
        
        private void Item_PickedUp(ActorInventory inventory)
        {
            // The detector is looked up above the inventory, on the holding actor, so raycasts
            // come from the holder's view.
            _lookDetector = inventory.GetComponentInParent<ActorLookDetector>();    
        }
        
        private void Item_Dropped()
        {
            _lookDetector = null;
            // Clearing _hitData here stops a hit gathered before the drop from being applied by
            // the next FixedUpdateNetwork.
            _hitData = null;
        }

        public void StartUse(ActorController actor)
        {
            // A second use while the hit delay is pending is dropped entirely, including the event
            // and the IsBusy change.
            if (LeanTween.isTweening(_hitDelayId))
                return;

            IsBusy = true;
            GameEvent.Publish(new ItemUseHitEvent(actor, Item));
            _hitDelayId = LeanTween.delayedCall(_hitDelay, GatherHitData).id;
        }

        private void GatherHitData()
        {
            // Cleared first so that a failed check below leaves no stale hit from an earlier
            // swing.
            _hitData = null;

            if (_lookDetector == null)
                return;
            
            if (_lookDetector.RaycastObject == null)
                return;

            // Only the holder with input authority gathers data, the same peer that
            // FixedUpdateNetwork lets apply it.
            if (!Item.IsHeld || !Item.CurrentItemHolder.HasInputAuthority)
                return;

            _hitData = new ItemUseHitData(_lookDetector.RaycastObject, _lookDetector.RaycastPoint, _lookDetector.RaycastHitNormal);
        }

        public override void FixedUpdateNetwork()
        {
            // Resimulated ticks are skipped so a hit is not applied again when Fusion replays
            // earlier ticks.
            if (Runner.IsResimulation)
                return;
            
            if (!Item.IsHeld || !Item.CurrentItemHolder.HasInputAuthority)
                return;
            
            if (_hitData == null)
                return;

            // If the struck object fails IsValidUnityObject after the delay, the hit is discarded
            // without any sound.
            if (_hitData.HitObject.IsValidUnityObject())
            {
                foreach (var hitReactor in _hitReactorsOnItem)
                {
                    // The first reactor that accepts wins; on an alive target, a kill reactor that
                    // requires a knockout first declines and the knockout reactor handles it.
                    if (hitReactor.CanBeHit(_hitData))
                    {
                        // The impact sound plays only when some reactor accepted the hit.
                        _hitSoundEvent?.Play();
                        hitReactor.HitSomething(_hitData);
                        break;
                    }
                }
            }

            // Cleared on every path so each gathered hit is processed at most once.
            _hitData = null;
        }

        public void StartUseRender(ActorController actor)
        {
            AnimateItem(actor.gameObject);
        }

        private void AnimateItem(GameObject user)
        {
            // Ignores repeated render calls while the previous animation is still running.
            if (LeanTween.isTweening(_animationTweenId))
                return;
            
            _itemAnimatorStateSetter.SetItemState(ItemAnimatorState.Hit);
            _hitSequence.Cancel();
            _hitSequence.Animate();
            // The swish is fixed at 0.4 s after the start, independent of _hitDelay and
            // _animationDuration.
            LeanTween.delayedCall(0.4f, () =>
            {
                _swishSoundEvent?.Play();
            });
            // IsBusy, set in StartUse, is cleared in this class only here at the end of the
            // animation.
            _animationTweenId = LeanTween.delayedCall(_animationDuration, () =>
            {
                _itemAnimatorStateSetter.SetItemState(ItemAnimatorState.Idle);
                IsBusy = false;
            }).id;
        }

        public void UpdateActionContextInfo(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
        {
            _actionInfoSettings.Apply(primary, secondary);
        }
    }
    
    /// <summary>
    /// Holds one gathered hit: the object struck, plus the point and normal packed into
    /// NetworkedItemHitData for life-state requests.
    /// </summary>
    public class ItemUseHitData
    {
        public ItemUseHitData(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal)
        {
            HitObject = hitObject;
            HitData = new NetworkedItemHitData(hitPoint, hitNormal);
        }

        public GameObject HitObject { get; private set; }
        public NetworkedItemHitData HitData { get; private set; }
    }
}
