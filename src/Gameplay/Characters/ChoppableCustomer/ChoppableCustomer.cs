/*
 * Networked prop that, when chopped, tweens its visible body away and bursts into physics-driven
 * body parts spawned through the Fusion runner. Any peer calls WasChopped, which sends an RPC to
 * the state authority. That peer flashes, shrinks and shakes the body, spawns the parts, marks
 * IsChopped and fires _onChopped. ResetDeath restores the body and material blend, heals the
 * health component and despawns the parts recorded in _spawnedObjects.
 */
using System.Collections.Generic;
using Fusion;
using GodspearP.GTween;
using Opsive.UltimateCharacterController.Traits;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.ChoppableCustomer
{
    public class ChoppableCustomer : NetworkBehaviour
    {
        [SerializeField]
        private int _spawnAmountPerPrefab = 2;

        [SerializeField]
        private NetworkObject[] _spawnPrefabs;

        [SerializeField]
        private Vector2 _minMaxSpawnForce;

        [SerializeField]
        private Transform[] _spawnPoint;

        [FormerlySerializedAs("_bodyPrefab")]
        [SerializeField]
        private GameObject _bodyTweenPoint;

        [SerializeField]
        private LeanTweenData _hitFlashData;

        [SerializeField]
        private LeanTweenData _scaleDownData;

        [SerializeField]
        private float _shakeAmount;

        [SerializeField]
        private LeanTweenData _shakeData;

        [SerializeField]
        private UnityEvent _onChopped;

        /// <summary>
        /// Parts this peer spawned, kept so that ResetDeath can despawn them.
        /// </summary>
        private readonly List<NetworkObject> _spawnedObjects = new();

        private Renderer[] _renderers;
        private NetworkObject _networkObject;

        [Networked, HideInInspector] private bool IsChopped { get; set; }

        private void Awake()
        {
            // These renderers are the ones the hit flash tints; this search skips inactive
            // children.
            _renderers = _bodyTweenPoint.GetComponentsInChildren<Renderer>();
        }

        public override void Spawned()
        {
            base.Spawned();

            _networkObject = GetComponent<NetworkObject>();
        }

        public void WasChopped()
        {
            RPC_WasChopped();
        }

        /// <summary>
        /// Runs on the state authority whichever peer calls it, so the tweens, spawns and
        /// _onChopped all happen on that peer.
        /// </summary>
        [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
        [ContextMenu("WasChopped")]
        private void RPC_WasChopped()
        {
            DisableBody();
            SpawnBodyParts();
            IsChopped = true;
            _onChopped.Invoke();
        }

        private void DisableBody()
        {
            // Drives _HitBlend from 0 to 1 over the flash duration on each cached renderer.
            LeanTween.value(0, 1, _hitFlashData.Duration)
                .setData(_hitFlashData)
                .setOnUpdate(x => { SetRenderMaterialHit(x); });
            
            // The body shrinks to zero and is deactivated when the tween completes; ResetDeath
            // restores both.
            LeanTween.scale(_bodyTweenPoint, Vector3.zero, _scaleDownData.Duration)
                .setData(_scaleDownData)
                .setOnComplete(() => { _bodyTweenPoint.SetActive(false); });

            // Shake-eased local move with an offset of _shakeAmount on every axis.
            LeanTween.moveLocal(_bodyTweenPoint, Vector3.one * _shakeAmount, _shakeData.Duration)
                .setData(_shakeData)
                .setEaseShake();
        }

        private void SetRenderMaterialHit(float hitBlend)
        {
            foreach (var meshRenderer in _renderers)
            {
                // Renderer.materials returns this renderer's own material instances, so other
                // objects sharing the material are not tinted.
                foreach (var material in meshRenderer.materials)
                {
                    material.SetFloat("_HitBlend", hitBlend);
                }
            }
        }

        private void SpawnBodyParts()
        {
            var spawnIndex = 0;

            for (var index = 0; index < _spawnPrefabs.Length; index++)
            {
                var bodyPartToSpawn = _spawnPrefabs[index];

                for (var i = 0; i < _spawnAmountPerPrefab; i++)
                {
                    // Spawn points are used in order across all prefabs. With 2 prefabs, 2 parts
                    // each and 3 points, the fourth part finds no point, logs a warning and is
                    // skipped.
                    if (spawnIndex >= _spawnPoint.Length)
                    {
                        Debug.LogWarning(
                            $"Not enough spawn points assigned for prefab {bodyPartToSpawn.name}. Skipping spawn.");

                        continue;
                    }

                    var spawnPoint = _spawnPoint[spawnIndex];

                    SpawnIndividualBodyPart(bodyPartToSpawn, spawnPoint);

                    spawnIndex++;
                }
            }
        }

        private void SpawnIndividualBodyPart(NetworkObject bodyPartToSpawn, Transform spawnPoint)
        {
            var spawnedObject = Runner.Spawn(bodyPartToSpawn, spawnPoint.position, Quaternion.identity);

            _spawnedObjects.Add(spawnedObject);

            if (spawnedObject.TryGetComponent<Rigidbody>(out var spawnedRb))
            {
                var finalDirection = Random.onUnitSphere;
                // Making y non-negative keeps the launch direction in the upper hemisphere.
                finalDirection.y = Mathf.Abs(finalDirection.y);

                spawnedRb.isKinematic = false;
                spawnedRb.useGravity = true;

                // The impulse size is drawn between _minMaxSpawnForce.x and .y, and the spin
                // impulse is half of it, so a force of 6 gives a torque of 3 about a random axis.
                var force = Random.Range(_minMaxSpawnForce.x, _minMaxSpawnForce.y);
                spawnedRb.AddForce(finalDirection * force, ForceMode.Impulse);
                spawnedRb.AddTorque(Random.onUnitSphere * (force * 0.5f), ForceMode.Impulse);
            }
        }

        public void ResetDeath()
        {
            _bodyTweenPoint.SetActive(true);
            _bodyTweenPoint.transform.localScale = Vector3.one;

            // Looks again, this time including inactive children, when Awake found no renderers.
            if (_renderers.IsNullOrEmpty())
            {
                _renderers = _bodyTweenPoint.GetComponentsInChildren<Renderer>(true);
            }

            foreach (var meshRenderer in _renderers)
            {
                foreach (var material in meshRenderer.materials)
                {
                    material.SetFloat("_HitBlend", 0);
                }

                GetComponent<CharacterHealth>().Heal(1);
            }

            // IsChopped is networked state, which only the state authority writes.
            if (HasStateAuthority)
            {
                IsChopped = false;
            }

            foreach (NetworkObject spawnedObject in _spawnedObjects)
            {
                // Entries that were already despawned are no longer valid and are skipped.
                if (spawnedObject is { IsValid: true })
                {
                    Runner.Despawn(spawnedObject);
                }
            }

            _spawnedObjects.Clear();
        }
    }
}
