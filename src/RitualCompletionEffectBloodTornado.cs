/*
 * Scales a blood tornado, its rock particle effects and a ceiling piece in step with ritual
 * progress, then plays a timed finale. StartRitualCompletionEffect records each object's authored
 * scale, collapses it and tweens it back up to a size set by the current completion percentage.
 * After that, UpdateRitualCompletionPercentage re-tweens the same objects whenever progress
 * changes. CompleteRitualCompletionEffect stops those updates, grows everything past its maximum,
 * fades in a post-processing volume, spawns an explosion and finally hands over to the base
 * completion after 2.5 seconds.
 */
using System.Collections.Generic;
using GodspearP.GTween;
using Bralezo.Scripts.Audio;
using UnityEngine;
using UnityEngine.Rendering;

namespace Bralezo.Scripts
{
    public class RitualCompletionEffectBloodTornado : RitualCompletionEffect
    {
        [SerializeField] private GameObject _bloodTornadoGameObject;
        /// <summary>
        /// Authored scale captured at start; every target height is this Y times a factor between
        /// _minScale and _maxScale.
        /// </summary>
        private Vector3 _bloodTornadoStartScale;

        [SerializeField] private GameObject _bloodTornadoCeilingGameObject;
        private Vector3 _bloodTornadoCeilingStartScale;
        
        [SerializeField] private Volume _bloodTornadoVolume;
        [SerializeField] private GameObject _bloodTornadoEndExplosion;

        [SerializeField] private List<GameObject> _rockParticleEffects;
        /// <summary>
        /// Built in StartRitualCompletionEffect in the same order as _rockParticleEffects, so an
        /// index into one list finds the matching start scale in the other.
        /// </summary>
        private List<Vector3> _rockParticleEffectsStartScales;

        [SerializeField] private float _minScale = 0.5f;
        [SerializeField] private float _maxScale = 1.5f;
        
        /// <summary>
        /// Gates UpdateRitualCompletionPercentage: true only between start and completion, because
        /// before start the stored scales do not exist yet.
        /// </summary>
        private bool _isEffectUpdating;
        /// <summary>
        /// Ids of the progress-driven scale tweens, cancelled on each update so a new target
        /// replaces any tween still running.
        /// </summary>
        private List<int> _bloodTornadoScaleTweenIds = new();

        [SerializeField] private BaseSoundEvent _bloodTornadoAppearSoundEvent;
        [SerializeField] private BaseSoundEvent _bloodTornadoDisappearEndSoundEvent;
        [SerializeField] private BaseSoundEvent _bloodTornadoPresenceSoundEvent;
        [SerializeField] private BaseSoundEvent _bloodTornadoMorphSoundEvent;


        public override void UpdateRitualCompletionPercentage(float percentage)
        {
            base.UpdateRitualCompletionPercentage(percentage);

            if (!_isEffectUpdating)
                return;

            
            // Cancels the previous targets first; otherwise two tweens would drive the same scale
            // at once.
            LeanTween.cancel(_bloodTornadoScaleTweenIds);
                
            // Mathf.Lerp clamps the percentage to 0..1; with the defaults 0.5 and 1.5, a
            // percentage of 0.5 gives a factor of 1.0 (authored height) and 1.0 gives 1.5 times
            // it.
            _bloodTornadoScaleTweenIds.Add(
                LeanTween.scaleY(_bloodTornadoGameObject, _bloodTornadoStartScale.y * Mathf.Lerp(_minScale, _maxScale, percentage), 0.6f)
                    .setEase(LeanTweenType.easeOutBack).id);
            
            _bloodTornadoMorphSoundEvent.Play();
            
            foreach (GameObject particleEffect in _rockParticleEffects)
            {
                _bloodTornadoScaleTweenIds.Add(LeanTween.scale(particleEffect, _rockParticleEffectsStartScales[_rockParticleEffects.IndexOf(particleEffect)] * Mathf.Lerp(_minScale, _maxScale, percentage), 0.6f)
                                                   .setEase(LeanTweenType.easeOutBack).id);
            }
        }


        public override void StartRitualCompletionEffect()
        {
            _bloodTornadoStartScale = _bloodTornadoGameObject.transform.localScale;
            // Y is set to zero so the tornado rises from the floor into the tween, while X and Z
            // keep their authored values.
            _bloodTornadoGameObject.transform.localScale = new Vector3(_bloodTornadoStartScale.x, 0, _bloodTornadoStartScale.z);
            
            _bloodTornadoScaleTweenIds.Add(
                LeanTween.scaleY(_bloodTornadoGameObject, _bloodTornadoStartScale.y * Mathf.Lerp(_minScale, _maxScale, _ritualCompletionPercentage), 0.6f)
                    .setEase(LeanTweenType.easeOutBack).id);
            
            _bloodTornadoAppearSoundEvent.Play();
            _bloodTornadoPresenceSoundEvent.Play();
            
            _bloodTornadoCeilingStartScale = _bloodTornadoCeilingGameObject.transform.localScale;
            // The ceiling stays hidden at zero scale until the finale.
            _bloodTornadoCeilingGameObject.transform.localScale = Vector3.zero;
            
            _rockParticleEffectsStartScales = new List<Vector3>();
            foreach (GameObject particleEffect in _rockParticleEffects)
            {
                _rockParticleEffectsStartScales.Add(particleEffect.transform.localScale);
                // Each rock effect is collapsed after its scale is stored and grows back to the
                // size for the current percentage.
                particleEffect.transform.localScale = Vector3.zero;
                
                _bloodTornadoScaleTweenIds.Add(LeanTween.scale(particleEffect, _rockParticleEffectsStartScales[_rockParticleEffects.IndexOf(particleEffect)] * Mathf.Lerp(_minScale, _maxScale, _ritualCompletionPercentage), 0.6f)
                                                   .setEase(LeanTweenType.easeOutBack).id);
            }

            // Set last, so updates only begin once every start scale has been recorded.
            _isEffectUpdating = true;
        }


        public override void CompleteRitualCompletionEffect()
        {
            _isEffectUpdating = false;
            
            // Final height is 1.1 times the maximum: start Y × 1.5 × 1.1 = 1.65 times the authored
            // height with the defaults, reached over two seconds.
            LeanTween.scaleY(_bloodTornadoGameObject, _bloodTornadoStartScale.y * _maxScale * 1.1f, 2)
                .setEaseOutSine();

            // Delayed by one second and lasting one, so the ceiling finishes growing together with
            // the two-second tornado and volume tweens.
            LeanTween.scale(_bloodTornadoCeilingGameObject, _bloodTornadoCeilingStartScale * _maxScale * 1.1f, 1)
                .setEaseOutSine()
                .setDelay(1);
            
            // Fades the volume's blend weight from 0 to 1 over two seconds.
            LeanTween.value(_bloodTornadoVolume.gameObject, 0, 1, 2)
                .setOnUpdate((val) => { _bloodTornadoVolume.weight = val; })
                .setEaseOutSine();

            // At 1.4 seconds, while the tornado is still growing, the explosion spawns at its
            // position and the looping presence sound started in StartRitualCompletionEffect
            // stops.
            LeanTween.delayedCall(1.4f, () =>
            {
                Instantiate(_bloodTornadoEndExplosion, _bloodTornadoGameObject.transform.position, Quaternion.identity);
                
                _bloodTornadoDisappearEndSoundEvent.Play();
                _bloodTornadoPresenceSoundEvent.Stop();
            });
            
            // The base completion runs only after the finale has played out.
            LeanTween.delayedCall(2.5f, () =>
            {
                base.CompleteRitualCompletionEffect();
            });
        }
    }
}
