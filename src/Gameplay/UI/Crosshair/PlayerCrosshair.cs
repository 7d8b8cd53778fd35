/*
 * Switches the local player's crosshair between a standard one and a suspicion one, depending on
 * whether the local player's suspicious actor is being observed. Start shows the standard
 * crosshair silently, and once the local player is assigned the component listens for observer
 * changes. Being observed swaps to the suspicion crosshair at once. When observation ends, the
 * suspicion crosshair changes its sprite first and the standard crosshair returns only after a
 * cooldown delay.
 */
using Bralezo.Scripts.Gameplay.LocalPlayer;
using Bralezo.Scripts.Gameplay.UI.Crosshair;
using GodspearP.GTween;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.Crosshair
{
    public class PlayerCrosshair : LocalPlayerMonoBehaviour
    {
        [SerializeField] private AppearableElement _standardCrosshair;
        [SerializeField] private PlayerSuspicionCrosshair _suspiciousCrosshair;
        /// <summary>
        /// Seconds the suspicion crosshair stays up, showing its not-suspicious sprite, before the
        /// standard crosshair comes back.
        /// </summary>
        [SerializeField] private float _noLongerSuspiciousCooldown;

        private int _noLongerSuspiciousTweenId;

        private bool _isShowingSuspiciousCrosshair = false;
        
        private void Start()
        {
            _standardCrosshair.Appear(true);
            _suspiciousCrosshair.Disappear(true);
        }

        protected override void OnLocalPlayerAssigned()
        {
            GameManager.SuspiciousObjects.OnObserversChanged += SuspiciousObjects_ObserversChanged;
        }

        private void OnDestroy()
        {
            // Skipped when the game manager instance no longer exists.
            if (GameManager.Instance != null)
            {
                GameManager.SuspiciousObjects.OnObserversChanged -= SuspiciousObjects_ObserversChanged;
            }
        }
        private void SuspiciousObjects_ObserversChanged(global::Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.SuspiciousObjectTracker.ObserverData data)
        {
            if (data.SuspiciousObject != GameManager.LocalPlayer.SuspiciousActor)
            {
                return;
            }

            // Repeated reports of the same state are ignored, so the switch animation is not
            // replayed.
            if (_isShowingSuspiciousCrosshair == data.IsBeingObserved)
            {
                return;
            }

            _isShowingSuspiciousCrosshair = data.IsBeingObserved;

            // Cancels any pending restore. For example, with a 2 second cooldown, if observation
            // ends at 10 s and resumes at 11 s, the restore planned for 12 s never runs.
            LeanTween.cancel(_noLongerSuspiciousTweenId);
            _suspiciousCrosshair.SwitchState(data.IsBeingObserved);
            if (data.IsBeingObserved)
            {
                _standardCrosshair.Disappear();
                _suspiciousCrosshair.Appear();
            }
            else
            {
                _noLongerSuspiciousTweenId = LeanTween.delayedCall(_noLongerSuspiciousCooldown,
                            () =>
                            {
                                _standardCrosshair.Appear();
                                _suspiciousCrosshair.Disappear();
                            })
                        .id;
            }
        }
    }
}
