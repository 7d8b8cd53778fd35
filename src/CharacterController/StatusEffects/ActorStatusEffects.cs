/*
 * Keeps an actor's list of up to five status effects and mirrors it into a Fusion networked array.
 * Local changes through Add, Remove and a data object's SetTimer rewrite the whole array via
 * UpdateNetworkData. When the array changes on the network, OnNetworkStatusEffectsChanged rebuilds
 * the local list. It reuses existing StatusEffectData objects matched by resource id and creates
 * new ones from GameManager resources. The list is exposed read-only, and OnChangedRender is
 * raised after each network-driven rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils.Extensions;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.StatusEffects
{
    public class ActorStatusEffects : ActorNetworkComponent, IReadOnlyCollection<StatusEffectData>
    {
        /// <summary>
        /// Also the networked array's capacity; Add refuses new effects beyond this count.
        /// </summary>
        private const int MaxStatusEffects = 5;

        private readonly List<StatusEffectData> _statusEffects = new();
        /// <summary>
        /// Scratch list reused by each rebuild so the live list is replaced in one step.
        /// </summary>
        private readonly List<StatusEffectData> _buffer = new();

        [Networked, OnChangedRender(nameof(OnNetworkStatusEffectsChanged)), Capacity(MaxStatusEffects)]
        private NetworkArray<StatusEffectNetworkData> NetworkedStatusEffects { get; }

        public int Count => _statusEffects.Count;

        public event System.Action<ActorStatusEffects> OnChangedRender;

        public override void Spawned()
        {
            // Builds the local list from whatever the array already holds when the object spawns.
            OnNetworkStatusEffectsChanged();
        }

        private void OnNetworkStatusEffectsChanged()
        {
            _buffer.Clear();
            foreach (StatusEffectNetworkData networkData in NetworkedStatusEffects)
            {
                // Slots whose id equals InvalidResourceId are empty and skipped.
                if (networkData.StatusEffectResourceId != ResourceBank.InvalidResourceId)
                {
                    // Existing objects are reused so references held elsewhere stay valid across
                    // updates.
                    StatusEffectData statusEffect = _statusEffects.FirstOrDefault(
                        se => se.StatusEffect.ToNetworkResourceId() == networkData.StatusEffectResourceId);
                    statusEffect ??= new StatusEffectData(this,
                        GameManager.GetResource<StatusEffectConfiguration>(networkData.StatusEffectResourceId));
                    statusEffect.UpdateFromNetworkData(networkData);
                    _buffer.Add(statusEffect);
                }
            }

            _statusEffects.Clear();
            _statusEffects.AddRange(_buffer);
            _statusEffects.Sort();
            OnChangedRender?.Invoke(this);
        }

        /// <summary>
        /// A negative duration, the default, means no timer. Adding an effect already present only
        /// resets its timer and returns the same object.
        /// </summary>
        public StatusEffectData Add(StatusEffectConfiguration statusEffect, float duration = -1)
        {
            StatusEffectData existing = Get(statusEffect);
            if (existing == null)
            {
                // When five effects are present, a new one is dropped and null is returned.
                if (_statusEffects.Count >= MaxStatusEffects)
                {
                    return null;
                }

                existing = new StatusEffectData(this, statusEffect, duration);
                _statusEffects.Add(existing);
                _statusEffects.Sort();
                UpdateNetworkData();
            }
            else
            {
                // SetTimer pushes the network data itself.
                existing.SetTimer(duration);
            }

            return existing;
        }

        public void Remove(StatusEffectConfiguration statusEffect)
        {
            Remove(Get(statusEffect));
        }

        public void Remove(StatusEffectData statusEffectData)
        {
            if (statusEffectData == null)
            {
                return;
            }

            // The network array is rewritten only if the entry was actually in the list.
            if (_statusEffects.Remove(statusEffectData))
            {
                UpdateNetworkData();
            }
        }

        public bool Contains(StatusEffectConfiguration statusEffect)
        {
            return Get(statusEffect) != null;
        }

        public StatusEffectData Get(StatusEffectConfiguration statusEffect)
        {
            return _statusEffects.FirstOrDefault(se => se.StatusEffect == statusEffect);
        }

        /// <summary>
        /// Writes entries into slots in list order and clears the rest; with three effects, slots
        /// 0–2 are filled and slots 3–4 are set to default.
        /// </summary>
        public void UpdateNetworkData()
        {
            for (int i = 0; i < _statusEffects.Count; i++)
            {
                NetworkedStatusEffects.Set(i, _statusEffects[i].ToNetworkData());
            }

            for (int i = _statusEffects.Count; i < MaxStatusEffects; i++)
            {
                NetworkedStatusEffects.Set(i, default);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<StatusEffectData> GetEnumerator()
        {
            return _statusEffects.GetEnumerator();
        }
    }
}
