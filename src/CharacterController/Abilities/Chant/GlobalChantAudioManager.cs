/*
 * Keeps the global count of chanting players, clamped at zero. It raises
 * FirstPlayerStartedChanting only when the count moves from zero to a positive value, which
 * per-character managers use to restart their events together.
 */
using System;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.Chant
{
    public class GlobalChantAudioManager : MonoBehaviour
    {
        private int _chantingPlayerCount;

        public int AmountOfChanters
        {
            get => _chantingPlayerCount;
            set
            {
                // The event fires before the new count is stored, so handlers still read 0. A
                // negative value is stored as 0.
                if (_chantingPlayerCount == 0 && value > 0)
                {
                    OnFirstPlayerStartedChanting();
                }

                _chantingPlayerCount = Mathf.Max(0,value);
                
            }
        }

        public event Action FirstPlayerStartedChanting;
        
        private void OnFirstPlayerStartedChanting()
        {
            FirstPlayerStartedChanting?.Invoke();
        }
    }
}
