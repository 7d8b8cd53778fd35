/*
 * Turns the item resting on the _bodyPartInput put-down location into a networked food item, or
 * rejects it. SpawnFood leads to TrySpawnFood, which asks the child ConditionalIngredientSource
 * components for one that accepts the item. On a match, ActuallySpawnFood plays the grind
 * animation on every peer, spawns the produced item, and despawns the input. FixedUpdateNetwork
 * keeps the spawned plate on _plateHolder until the spawn animation finishes. With no match,
 * DenyCurrentItem plays the rejection on all peers and the cannon shoots the items back. While
 * _foodPlate is set, no other spawn can start.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils.Extensions;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public partial class FoodSpawnMachine : NetworkBehaviour
    {
        [SerializeField] private GameObject _foodPrefab;
        [SerializeField] private GameObject _plateHolder;
        [SerializeField] private GameObject _topGrinder;
        [SerializeField] private GameObject _bottomGrinder;
        [SerializeField] private GameObject _explosionPrefab;
        [SerializeField] private AnimationSequence _spawnFoodAnimation;
        [SerializeField] private ParticleSystem _bloodSplatter;
        [SerializeField] private List<ParticleSystem> _wrongIngredientParticles = new List<ParticleSystem>();
        [SerializeField] private List<GameObject> _wrongIngredientObjectsToTweens = new List<GameObject>();
        [SerializeField] private GameObject _light;
        [SerializeField] private Transform _deadBodyHolder;
        [SerializeField] private ItemPutDownLocation _bodyPartInput;
        [SerializeField] private ItemCannon _wrongIngredientCannon;
        [SerializeField] private Animator _animator;
        [SerializeField] private GameObject _hatch;
        /// <summary>
        /// Filled from child components in Awake; the list order decides which converter wins in
        /// TryGetFoodConverter.
        /// </summary>
        private readonly List<ConditionalIngredientSource> _ingredientConverters = new();

        /// <summary>
        /// Rest scales, recorded on the first rejection; index i matches
        /// _wrongIngredientObjectsToTweens[i].
        /// </summary>
        private List<Vector3> _wrongIngredientStartingScales = new List<Vector3>();
        [SerializeField] private GameObject _wrongIngredientObjectToMove;
        
        private Vector3 _wrongIngredientObjectToMoveStartPosition;
        [SerializeField] private LeanTweenData _wrongIngredientTweenData;
        /// <summary>
        /// Ids of the running rejection tweens, kept so that the next rejection can cancel them.
        /// </summary>
        private List<int> _wrongIngredientTweens = new List<int>();
        [SerializeField] private BaseSoundEvent _foodMachineGrindSound;
        [SerializeField] private BaseSoundEvent _foodMachineSpawnFoodSound;
        [SerializeField] private BaseSoundEvent _foodMachineOpenHatchSound;
        [SerializeField] private BaseSoundEvent _foodMachineCloseHatchSound;
        [SerializeField] private BaseSoundEvent _foodMachineIngredientExplodeSound;
        
        /// <summary>
        /// Set from spawn until the completion callback of _spawnFoodAnimation. While it is
        /// non-null, TrySpawnFood returns early and FixedUpdateNetwork pins the item to
        /// _plateHolder.
        /// </summary>
        private Item _foodPlate;

        private void Awake()
        {
            GetComponentsInChildren(_ingredientConverters);
        }

        public override void Spawned()
        {
            // Clears any tweens registered on this object, since LoadInteractionStatus treats a
            // running tween here as busy.
            LeanTween.cancel(gameObject);

            // Only the state authority sets up the sequence, and only it reaches Animate in
            // ActuallySpawnFood.
            if (HasStateAuthority)
                _spawnFoodAnimation.InitialSetup(gameObject, this);
        }

        public void SpawnFood()
        {
            Debug.Log("Spawning food!");
            TrySpawnFood();
        }

        public void LoadInteractionStatus(InteractableActionStatus status)
        {
            // The delayed calls in PlayMachineAnimation are registered on this object, the last
            // one at 2 s, so interaction stays blocked for about two seconds after a grind starts.
            if (LeanTween.isTweening(gameObject))
            {
                status.IsPossible = false;
                return;
            }

            // Only the presence of an item is checked here, not its type, so a wrong item still
            // allows the interaction and ends in DenyCurrentItem.
            if (_bodyPartInput.TryGetItem<Item>(out _))
            {
                status.IsPossible = true;
            }

            else
            {
                status.IsPossible = false;
                status.AddFeedback("Put human meat in the meat grinder.");
            }
        }

        private void TrySpawnFood()
        {
            if (_foodPlate != null)
                return;
            if (!_bodyPartInput.TryGetItem(out Item item))
                return;
            // With no accepting converter, the item is rejected instead of consumed.
            if (TryGetFoodConverter(item, out var foodConverter))
            {
                ActuallySpawnFood(item, foodConverter);
            }
            else
            {
                DenyCurrentItem(item);
            }
        }

        private bool TryGetFoodConverter(Item input, out ConditionalIngredientSource converter)
        {
            // IsValidInput takes a collection, so the single item is wrapped in a one-element
            // array.
            var items = new[] {input};
            converter = _ingredientConverters.FirstOrDefault(a => a.IsValidInput(items));

            return converter != null;
        }

        private void DenyCurrentItem(Item item)
        {
            // The RPC targets All, so the caller also plays the rejection.
            RPC_DenyItemAnimation();
            _wrongIngredientCannon.ShootBackItems();
            
        }

        private void ActuallySpawnFood(Item item, ConditionalIngredientSource foodConverter)
        {
            // The RPC reaches only proxies, and the next line plays the animation locally, so each
            // peer plays it exactly once.
            RPC_PlayFoodAnim();
            PlayMachineAnimation();
            // Reset runs before the plate exists, so Animate starts from the sequence's first
            // pose.
            _spawnFoodAnimation.Reset();
            // The item spawns at the parent of _plateHolder; from the next tick on,
            // FixedUpdateNetwork moves it onto _plateHolder itself.
            _foodPlate = Runner.Spawn(foodConverter.ProducedItemType.ItemPrefab, _plateHolder.transform.parent.position,
                _plateHolder.transform.parent.rotation).GetComponent<Item>();
            // The item stays kinematic while it is carried; the completion callback makes it
            // non-kinematic again and clears _foodPlate, which allows the next spawn.
            _foodPlate.IsKinematicWhenDropped = true;

            _spawnFoodAnimation.Animate(() =>
            {
                _foodPlate.IsKinematicWhenDropped = false;
                _foodPlate = null;
            });

            // The explosion is a local Instantiate, not a networked spawn, so it appears only on
            // the peer running this code. The input's position is read before the despawn on the
            // next line.
            Instantiate(_explosionPrefab, item.transform.position, Quaternion.identity);
            Runner.Despawn(item.GetComponent<NetworkObject>());
            _foodMachineIngredientExplodeSound.Play();
        }

        public void PlayMachineAnimation()
        {
            // Each grind sinks the body holder by 0.1. Once it is below -0.6, it first snaps back
            // to 0, so at -0.7 it jumps to 0 and then eases to -0.1.
            if (_deadBodyHolder.localPosition.y < -0.6f)
            {
                _deadBodyHolder.localPosition = new Vector3(_deadBodyHolder.localPosition.x, 0,
                    _deadBodyHolder.localPosition.z);
            }

            _foodMachineGrindSound.Play();

            // Timeline from the start of the grind: splatter at 0.1 s, light on at 0.5 s, splatter
            // stopped and cleared at 1 s, light off at 1.5 s.
            LeanTween.delayedCall(gameObject, 0.1f, () =>
            {
                _bloodSplatter.Play();
            });

            LeanTween
                .moveLocalY(_deadBodyHolder.gameObject, _deadBodyHolder.localPosition.y - 0.1f, 0.5f)
                .setEase(LeanTweenType.easeInQuint);

            LeanTween.delayedCall(gameObject, 0.5f, () =>
            {
                _light.SetActive(true);
            });

            LeanTween.delayedCall(gameObject, 1, () => _bloodSplatter.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear));
            LeanTween.delayedCall(gameObject, 1.5f, () => _light.SetActive(false));

            // Each rotation is composed onto the start orientation captured here. The two grinders
            // turn two full turns in opposite directions over 1.5 s and end where they began.
            var topStart = _topGrinder.transform.localRotation;
            LeanTween.value(0, -720, 1.5f)
                .setOnUpdate((float angle) =>
                {
                    _topGrinder.transform.localRotation = topStart * Quaternion.AngleAxis(angle, Vector3.right);
                });

            var bottomStart = _bottomGrinder.transform.localRotation;
            LeanTween.value(0, 720, 1.5f)
                .setOnUpdate((float angle) =>
                {
                    _bottomGrinder.transform.localRotation = bottomStart * Quaternion.AngleAxis(angle, Vector3.right);
                });

            // The hatch opens by -75 degrees about its forward axis at 1 s and turns back by +75
            // at 2 s, a net change of zero.
            LeanTween
                .delayedCall(gameObject, 1, () =>
                {
                    _foodMachineOpenHatchSound.Play();
                    _foodMachineSpawnFoodSound.Play();
                    LeanTween.rotateAroundLocal(_hatch, _hatch.transform.forward, -75, 0.5f).setEaseOutBounce();
                    
                });

            LeanTween.delayedCall(gameObject, 2, () =>
            {
                _foodMachineCloseHatchSound.Play();
                LeanTween.rotateAroundLocal(_hatch, _hatch.transform.forward, 75, 0.5f).setEaseOutBounce();
            });
        }

        /// <summary>
        /// Shows the grind on the other peers; the state authority plays it directly in
        /// ActuallySpawnFood.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.Proxies)]
        private void RPC_PlayFoodAnim()
        {
            PlayMachineAnimation();
        }

        /// <summary>
        /// Every peer shows the rejection: the particles play, and the wrong-ingredient objects swell
        /// and the moving object hops once, there and back, as _wrongIngredientTweenData eases it.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_DenyItemAnimation()
        {
            // The rest pose is read once, before any tween has moved the objects.
            if (_wrongIngredientStartingScales.Count == 0)
            {
                foreach (var target in _wrongIngredientObjectsToTweens)
                    _wrongIngredientStartingScales.Add(target.transform.localScale);
                _wrongIngredientObjectToMoveStartPosition = _wrongIngredientObjectToMove.transform.localPosition;
            }

            // A new rejection restarts from the rest pose instead of stacking on a running one.
            foreach (int tweenId in _wrongIngredientTweens)
                LeanTween.cancel(tweenId);
            _wrongIngredientTweens.Clear();

            foreach (var particles in _wrongIngredientParticles)
                particles.Play();

            for (int i = 0; i < _wrongIngredientObjectsToTweens.Count; i++)
            {
                var target = _wrongIngredientObjectsToTweens[i];
                // The scale is reset first, so the swell always starts from rest. For example, a
                // rest scale of (1,1,1) grows to (1.2,1.2,1.2) and returns.
                target.transform.localScale = _wrongIngredientStartingScales[i];
                _wrongIngredientTweens.Add(LeanTween
                    .scale(target, _wrongIngredientStartingScales[i] * 1.2f, _wrongIngredientTweenData.Duration)
                    .setData(_wrongIngredientTweenData).setLoopPingPong(1).id);
            }

            // The object hops 0.1 up in local space and then returns to its recorded start.
            _wrongIngredientObjectToMove.transform.localPosition = _wrongIngredientObjectToMoveStartPosition;
            _wrongIngredientTweens.Add(LeanTween
                .moveLocal(_wrongIngredientObjectToMove, _wrongIngredientObjectToMoveStartPosition + Vector3.up * 0.1f,
                    _wrongIngredientTweenData.Duration)
                .setData(_wrongIngredientTweenData).setLoopPingPong(1).id);
        }

        public override void FixedUpdateNetwork()
        {
            // Each network tick copies the pose of _plateHolder onto the plate while the spawn
            // animation carries it.
            if (_foodPlate != null)
            {
                _foodPlate.transform.position = _plateHolder.transform.position;
                _foodPlate.transform.rotation = _plateHolder.transform.rotation;
            }
        }
    }
}
