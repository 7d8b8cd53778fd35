/*
 * Shows one ritual completion effect on every peer, driven by two networked properties that only
 * the state authority writes. SelectedEffect holds a one-based index into the prefab list, with
 * zero meaning none. Each change destroys the previous instance, instantiates the new prefab under
 * the spawn point (or this transform), and replays the current percentage into it.
 * CompletionPercentage is forwarded to the instance, and reaching 1 asks it to finish; the
 * instance's Completed event is re-raised as EffectCompleted.
 */
using System;
using System.Collections.Generic;
using DistantLands.Cozy;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public class RitualCompletionEffectManager : NetworkBehaviour
    {
        [SerializeField] private Transform _spawnPoint;
        [SerializeField] private List<RitualCompletionEffect> _effectPrefabs = new();
        /// <summary>
        /// Zero means no effect; any other value minus one indexes _effectPrefabs. The change
        /// callbacks below run on each peer.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnSelectedEffectChanged))] private int SelectedEffect { get; set; }
        [Networked, OnChangedRender(nameof(OnCompletionPercentageChanged))] private float CompletionPercentage { get; set; }

        private RitualCompletionEffect _spawnedEffect;

        public event Action EffectCompleted;

        public override void Spawned()
        {
            // Builds the effect for a peer where this object spawns after an effect was already
            // chosen.
            OnSelectedEffectChanged();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            DestroySpawnedEffect();
        }

        public void SpawnRandomEffect()
        {
            if (!HasStateAuthority || _effectPrefabs.Count == 0) return;

            CompletionPercentage = 0;
            // The integer Range excludes its upper bound, so with three prefabs this yields 1 to 3
            // and never the reserved 0. The percentage is reset first so the new effect starts
            // from zero.
            SelectedEffect = UnityEngine.Random.Range(0, _effectPrefabs.Count) + 1;
        }

        public void SetCompletionPercentage(float percentage)
        {
            if (!HasStateAuthority) return;
            CompletionPercentage = Mathf.Clamp01(percentage);
        }

        public void DestroyEffect()
        {
            if (!HasStateAuthority) return;
            SelectedEffect = 0;
        }

        private void OnSelectedEffectChanged()
        {
            DestroySpawnedEffect();

            if (SelectedEffect == 0) return;

            var effectPrefab = _effectPrefabs[SelectedEffect - 1];
            Transform effectParent = _spawnPoint != null ? _spawnPoint : transform;
            _spawnedEffect = Instantiate(effectPrefab, effectParent.position, effectParent.rotation, effectParent);
            _spawnedEffect.Completed += OnEffectCompleted;
            _spawnedEffect.StartRitualCompletionEffect();
            // Pushes the current percentage into the fresh instance, since the percentage may have
            // been set before this effect existed.
            OnCompletionPercentageChanged();
        }

        private void OnCompletionPercentageChanged()
        {
            _spawnedEffect?.UpdateRitualCompletionPercentage(CompletionPercentage);

            if(CompletionPercentage >= 1f) _spawnedEffect?.CompleteRitualCompletionEffect();
        }

        private void OnEffectCompleted()
        {
            EffectCompleted?.Invoke();
        }

        private void DestroySpawnedEffect()
        {
            if (_spawnedEffect != null)
            {
                // Unsubscribes before destroying, so a removed instance can no longer raise
                // EffectCompleted.
                _spawnedEffect.Completed -= OnEffectCompleted;
                Destroy(_spawnedEffect.gameObject);
            }

            _spawnedEffect = null;
        }
    }
}
