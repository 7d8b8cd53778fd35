/*
 * Plays an actor's hit, knockout and death visuals whenever its ActorLifeStatus reports a local
 * life-state change. Each change first restores the body's scale. A knockout then plays the hit
 * animation, a random body shake, an optional cut-blood particle and a sound. A death plays the
 * hit animation, shrinks the body away, spawns a blood explosion and plays the sound. The shake
 * and shrink run as LeanTween tweens, and their ids are kept so a later change can cancel them.
 */
using Fusion;
using Fusion.Addons.SimpleKCC;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using GodspearP.GTween;
using HighlightPlus;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Health
{
    [RequireComponent(typeof(ActorLifeStatus))]
    public class ActorLifeStatusVisualEffects : NetworkBehaviour
    {
        [SerializeField] private Animator _characterAnimator;
        [SerializeField] private AnimatorParameter _hitTrigger;
        [SerializeField] private AnimatorParameter _lifeStateParameter;
        [SerializeField] private AnimatorParameter _sittingParameter;
        [SerializeField] private AnimatorParameter _crouchingParameter;
        [SerializeField] private HighlightEffect _actorHighlight;
        [SerializeField] private GameObject _bodyScaleObject;
        [SerializeField] private LeanTweenData _bodyScaleTween;
        [SerializeField] private GameObject _bodyShakeObject;
        [SerializeField] private int _bodyShakeAmount;
        [SerializeField] private float _bodyShakeDistance;
        [SerializeField] private LeanTweenData _bodyShakeTween;
        [SerializeField] private ActorHitParticle _bodyCutPrefab;
        [SerializeField] private Transform _bloodExplosionSpawnParent;
        [SerializeField] private ActorHitParticle _bloodExplosionPrefab;
        
        private ActorLifeStatus _lifeStatus;
        private int _bodyScaleTweenId;
        private int _bodyShakeTweenId;
        /// <summary>
        /// The rest position of the shaking body: every shake offset is measured from it, and
        /// StopShaking returns to it.
        /// </summary>
        private Vector3 _originalShakePosition;

        [SerializeField] private BaseSoundEvent _hitSFX;

        private void Awake()
        {
            _lifeStatus = GetComponent<ActorLifeStatus>();
            _lifeStatus.LifeStateChangedLocal += LifeStatus_LifeStateChangedLocal;
            // Read before any shake has run, so it holds the authored local position.
            _originalShakePosition = _bodyShakeObject.transform.localPosition;
        }

        private void OnDestroy()
        {
            _lifeStatus.LifeStateChangedLocal -= LifeStatus_LifeStateChangedLocal;
        }

        private void LifeStatus_LifeStateChangedLocal(LifeStateChangedData args)
        {
            // Cancelling the shrink and restoring full size and visibility means a change back to
            // Alive after a death shows the body again.
            LeanTween.cancel(_bodyScaleTweenId);
            _bodyScaleObject.SetActive(true);
            _bodyScaleObject.transform.localScale = Vector3.one;
            
            // Alive has no case here, so it only gets the reset above and the animator parameter
            // below.
            switch (args.LifeState)
            {
                case LifeState.KnockedOut:
                    Hit();
                    StartShaking();
                    SpawnCutBloodEffect(args);
                    HitSFX();
                    break;
                
                case LifeState.Dead:
                    Hit();
                    DestroyBody();
                    SpawnExplosionBloodEffect();
                    HitSFX();
                    break;
            }

            // The animator gets the enum's integer value, so its states must match the LifeState
            // numbering.
            _lifeStateParameter.Set(_characterAnimator, (int)args.LifeState);
        }

        public override void Render()
        {
            // Animator sometimes has root motion and this component is related to animations, so doing this regardless
            // of which side this entity is at.
            if (_lifeStatus.LifeState == LifeState.Alive)
            {
                // Skipped while knocked out or dead, so the animator can move the model away from
                // its origin in those states.
                _characterAnimator.transform.localPosition = Vector3.zero;
            }
        }

        private void Hit()
        {
            _hitTrigger.Trigger(_characterAnimator);
            
            _actorHighlight.HitFX();

            // Hit clears the sitting and crouching flags, so the animator leaves those states on a
            // hit.
            _sittingParameter.Set(_characterAnimator, false);
            _crouchingParameter.Set(_characterAnimator, false);
        }

        private void DestroyBody()
        {
            LeanTween.cancel(_bodyScaleTweenId);

            // Scales down to a thousandth of full size over the configured duration and then hides
            // the object; the next life-state change cancels this tween and undoes both.
            _bodyScaleTweenId = LeanTween.scale(_bodyScaleObject, Vector3.one * 0.001f, _bodyScaleTween.Duration)
                .setData(_bodyScaleTween)
                .setOnComplete(() =>
                {
                    _bodyScaleObject.SetActive(false);
                }).id;
        }

        private void SpawnExplosionBloodEffect()
        {
            // Created with no parent, so the particle is not scaled or hidden along with the
            // shrinking body.
            ActorHitParticle bloodParticle = Instantiate(_bloodExplosionPrefab, _bloodExplosionSpawnParent.position, Quaternion.identity);
            bloodParticle.PlayParticle(_bloodExplosionSpawnParent.position, Vector3.up);
        }
        
        private void SpawnCutBloodEffect(LifeStateChangedData args)
        {
            // Only changes caused by an item hit carry real HitData; the others hold the default
            // value.
            if (!args.CausedByItemHit)
                return;
            
            ActorHitParticle bloodParticle = Instantiate(_bodyCutPrefab, transform.position, Quaternion.identity);
            // The instance is created at the actor, but the particle plays at the hit point along
            // the hit normal.
            bloodParticle.PlayParticle(args.HitData.HitPosition, args.HitData.HitNormal);
        }

        private void StartShaking()
        {
            // Stops a move left over from an earlier shake before a new chain starts.
            LeanTween.cancel(_bodyShakeTweenId);
            // The local function captures this counter, and each finished move calls ShakeNext
            // again. With _bodyShakeAmount 3, three random moves run, then a fourth move goes back
            // to rest. With 0 or less, the body goes straight back to rest.
            int shakesDone = 0;
            ShakeNext();
            return;

            void ShakeNext()
            {
                if (shakesDone >= _bodyShakeAmount)
                {
                    StopShaking();
                }
                else
                {
                    shakesDone++;
                    ShakeOnce(ShakeNext);
                }
            }
        }

        private void ShakeOnce(System.Action onComplete)
        {
            // Move body to a random offset from its original position.
            _bodyShakeTweenId = LeanTween.moveLocal(_bodyShakeObject, _originalShakePosition + Random.insideUnitSphere * _bodyShakeDistance, _bodyShakeTween.Duration)
                .setData(_bodyShakeTween)
                .setOnComplete(onComplete).id;
        }

        private void StopShaking()
        {
            // This move has no completion callback, so the shake chain ends here.
            _bodyShakeTweenId = LeanTween.moveLocal(_bodyShakeObject, _originalShakePosition, _bodyShakeTween.Duration)
                .setData(_bodyShakeTween).id;
        }

        private void HitSFX()
        {
            // The sound is optional; without one, nothing plays.
            _hitSFX?.Play();
        }
    }
}
