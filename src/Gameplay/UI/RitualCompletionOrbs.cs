/*
 * Shows orbs for the rituals completed for one god, spread across several visual effects that each
 * cover a numbered range of orbs. While enabled it listens for god progress events and also
 * applies the current progress at once. Each update passes the god's completed count to every orb
 * config, and each config works out how many of its own orbs to show.
 */
using System;
using Bralezo.Scripts.Gameplay.Rituals.Analytics;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using UnityEngine.VFX;

namespace Bralezo.Scripts.Gameplay.UI
{
    public class RitualCompletionOrbs : MonoBehaviour
    {
        [SerializeField]
        private Gods _god;
        
        /// <summary>
        /// Property ID looked up once and shared by every config, so no string lookup is needed on
        /// each update.
        /// </summary>
        private static readonly int OrbCount = Shader.PropertyToID("Orb Count");
        
        [Serializable]
        private class OrbConfig
        {
            [SerializeField]
            private int _firstOrbNumber = 1;
            
            [SerializeField]
            private int _lastOrbNumber = 1;

            [SerializeField]
            private VisualEffect _orbEffect;

            public void ActivateOrbs(int numberOfOrbs)
            {
                // Counts only the orbs that fall inside this config's range. Example: with first 4
                // and last 6, 5 completed gives min(6,5) - 3 = 2 orbs, and 9 completed gives 3.
                // With 2 completed the result is -1, so the effect is hidden.
                int orbCount = Math.Min(_lastOrbNumber, numberOfOrbs) - (_firstOrbNumber - 1);
                if (orbCount > 0)
                {
                    // The effect is turned off and on, restarting it, only when the count differs.
                    // An unchanged count leaves a running effect alone.
                    if (orbCount != _orbEffect.GetInt(OrbCount))
                    {
                        _orbEffect.gameObject.SetActive(false);
                        _orbEffect.SetInt(OrbCount, orbCount);
                        _orbEffect.gameObject.SetActive(true);
                    }
                }
                else
                {
                    _orbEffect.gameObject.SetActive(false);
                }
            }
        }

        [SerializeField]
        private OrbConfig[] _orbConfigs;

        private void Awake()
        {
            GameManager.EnableIfGameBusy(this);
        }

        private void OnEnable()
        {
            GameEvents.GameEvent.AddListener<GodProgressUpdatedEvent>(OnGodProgressUpdated);
            // Applied straight away so the orbs are correct without waiting for the next progress
            // event.
            OnGodProgressUpdated();
        }

        private void OnDisable()
        {
            GameEvents.GameEvent.RemoveListener<GodProgressUpdatedEvent>(OnGodProgressUpdated);
        }

        private void OnGodProgressUpdated(GodProgressUpdatedEvent _ = null)
        {
            GodProgress godProgress = GameManager.God.GetGodProgress(_god);

            foreach (OrbConfig orbConfig in _orbConfigs)
            {
                orbConfig.ActivateOrbs(godProgress.RitualsCompleted);
            }
        }
    }
}
