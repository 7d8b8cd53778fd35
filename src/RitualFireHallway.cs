/*
 * Turns a hallway of fire traps on when the room closes and off when it opens. Close schedules the
 * fire visuals and the kill triggers on separate delays, so the two delays set whether flames show
 * before or after the triggers become deadly. Open cancels whatever is still pending and switches
 * both off at once.
 */
using GodspearP.GTween;
using Bralezo.Scripts.Gameplay.Rituals;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class RitualFireHallway : RitualRoomCloser
    {
        [SerializeField] private GameObject[] _triggers;
        [SerializeField] private float _enableDelay;
        [SerializeField] private float _enableKillTriggersDelay;

        private int _enableDelayTweenId;
        private int _enableKillTriggersDelayTweenId;

        private RitualFireTrap[] _fireTraps;

        protected override void Awake()
        {
            base.Awake();
            // Collected once at Awake, from active child objects only.
            _fireTraps = GetComponentsInChildren<RitualFireTrap>();
        }

        protected override void Open()
        {
            // Cancelling first stops a delayed enable scheduled by Close from switching things
            // back on after the room opened.
            LeanTween.cancel(_enableDelayTweenId);
            LeanTween.cancel(_enableKillTriggersDelayTweenId);
            EnableKillTriggers(false);
            EnableFireTrapVisuals(false);
        }

        protected override void Close()
        {
            LeanTween.cancel(_enableDelayTweenId);
            LeanTween.cancel(_enableKillTriggersDelayTweenId);

            // Tweens are tied to this GameObject, and their ids are kept so the next Open or Close
            // can cancel them.
            _enableDelayTweenId = LeanTween.delayedCall(gameObject, _enableDelay, () => { EnableFireTrapVisuals(true); }).id;

            _enableKillTriggersDelayTweenId = LeanTween.delayedCall(gameObject, _enableKillTriggersDelay, () => { EnableKillTriggers(true); }).id;
        }

        private void EnableKillTriggers(bool enabled)
        {
            foreach (GameObject trigger in _triggers)
                trigger.SetActive(enabled);
        }

        private void EnableFireTrapVisuals(bool enabled)
        {
            foreach (RitualFireTrap trap in _fireTraps)
                trap.ActivateFire(enabled);
        }
    }
}
