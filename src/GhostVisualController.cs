/*
 * Drives a ghost's appear and disappear visuals. Awake freezes the animator on the first frame of
 * the appear state, and Start releases it only after an optional god-specific particle effect has
 * scaled up. PlayDisappear fires the disappear trigger, replays the same effect, and stops the
 * ghost sound after the animation length. The god that picks the effect defaults to the game
 * manager's current god, and SetGod can replace it before Start runs.
 */
using System;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class GhostVisualController : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float _particleScaleDuration = 0.25f;
        [SerializeField, Min(0f)] private float _animationDuration = 1.05f;
        [SerializeField] private GodPrefabSetter _appearDisappearParticleEffect;
        [SerializeField] private Animator _animator;
        private static readonly int AppearState = Animator.StringToHash("Ghost_Appear");
        [SerializeField] private BaseSoundEvent _ghostSound;
        private Gods _god;
        
        
        /// <summary>
        /// Total time until the ghost is gone. With the effect it is scale-up plus animation plus
        /// scale-down, e.g. 0.25 * 2 + 1.05 = 1.55 seconds with the defaults; without the effect it
        /// is just the animation.
        /// </summary>
        public float DisappearDuration => _appearDisappearParticleEffect == null
            ? _animationDuration
            : _particleScaleDuration * 2 + _animationDuration;

        private void Awake()
        {
            _animator.Play(AppearState, 0, 0);
            // Speed zero holds the pose at normalized time 0 until PlayAppearance sets the speed
            // back to 1.
            _animator.speed = 0f;
            _god = GameManager.God?.CurrentGod ?? Gods.None;
        }

        private void Start()
        {
            PlayAppearance();
        }

        public void PlayDisappear()
        {
            _animator.speed = 1f;
            _animator.SetTrigger("Disappear");
            PlayEffect();
            gameObject.LeanDelayedCall(_animationDuration, _ghostSound.Stop);
        }

        public void SetGod(Gods god)
        {
            _god = god;
        }

        private void PlayAppearance()
        {
            PlayEffect(() =>
            {
                _animator.speed = 1f; 
            });
        }

        private void PlayEffect(Action playAnimation = null)
        {
            if (_appearDisappearParticleEffect == null)
            {
                playAnimation?.Invoke();
                return;
            }
            
            _appearDisappearParticleEffect.UpdatePrefab(_god);
            GameObject effect = _appearDisappearParticleEffect.CurrentPrefab;
            
            // With no prefab for the current god, the animation starts at once instead of waiting
            // on a scale tween.
            if(effect == null)
            {
                playAnimation?.Invoke();
                return;
            }
            
            // Starting from zero scale lets the effect grow in. After the animation delay it
            // shrinks back and is destroyed.
            effect.transform.localScale = Vector3.zero;
            
            effect.LeanScale(Vector3.one, _particleScaleDuration).setOnComplete(() =>
            {
                playAnimation?.Invoke();
                effect.LeanScale(Vector3.zero, _particleScaleDuration).setDelay(_animationDuration).setOnComplete(() =>
                {
                    Destroy(effect);
                });
            });
        }
    }
}
