/*
 * Runs a held airhorn item, with network-side calls for busy state and a minimum honk time, and
 * render-side calls for sound, camera shake, a horn squash tween and particles. StartUse starts a
 * tick timer from _minimumHonkDuration, and IsStoppable stays false until that timer expires, so a
 * honk lasts at least that long once started. The shake start and stop events share
 * GetInstanceID() as their key, so StopUseRender ends the same sustained shake that StartUseRender
 * began.
 */
using Fusion;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.PlayerCamera;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Items
{
    public class Airhorn : ItemNetworkComponent, IItemUseAction
    {
        [SerializeField]
        private ItemActionContextInfoSettings _actionInfoSettings;

        [SerializeField]
        private GameObject _horn;

        [SerializeField]
        private ParticleSystem _particles;

        [SerializeField]
        private BaseSoundEvent _honkSound;

        [SerializeField]
        private float _minimumHonkDuration = 0.5f;

        private int _tweenId;
        private TickTimer _minimumDuration = TickTimer.None;

        public NetworkBehaviourId NetworkBehaviourId => Id;
        public bool IsPossible => true;
        /// <summary>
        /// ExpiredOrNotRunning is also true before the first use, when the timer is still
        /// TickTimer.None.
        /// </summary>
        public bool IsStoppable => _minimumDuration.ExpiredOrNotRunning(Runner);
        public bool IsBusy { get; private set; }

        public void StartUse(ActorController actor)
        {
            IsBusy = true;
            _minimumDuration = TickTimer.CreateFromSeconds(Runner, _minimumHonkDuration);
        }

        public void StopUse()
        {
            IsBusy = false;
        }

        public void StartUseRender(ActorController actor)
        {
            _honkSound.Play();
            new StartPlayerCameraSustainedShakeEvent(PlayerCameraShakePreset.Airhorn, GetInstanceID(), transform)
                .Publish();

            // Cancelling the stored tween and resetting the scale first means a honk started
            // during the 0.25 s shrink-back from StopUseRender begins from the rest pose, not from
            // a half-scaled horn.
            GodspearP.GTween.LeanTween.cancel(_tweenId);
            _horn.transform.localScale = Vector3.one;
            _particles.Stop();
            // Particles start only after the 0.1 s squash completes, and the id is kept so the
            // next start or stop can replace this tween.
            _tweenId = GodspearP.GTween.LeanTween.scale(_horn, new Vector3(1f, 0.9f, 1.4f), 0.1f)
                .setOnComplete(() =>
                {
                    _particles.Play();
                }).id;
        }

        public void StopUseRender()
        {
            _honkSound.Stop();
            _particles.Stop();
            _tweenId = GodspearP.GTween.LeanTween.scale(_horn, Vector3.one, 0.25f).id;
            new StopPlayerCameraSustainedShakeEvent(GetInstanceID()).Publish();
        }

        public void UpdateActionContextInfo(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
        {
            _actionInfoSettings.Apply(primary, secondary);
        }
    }
}
