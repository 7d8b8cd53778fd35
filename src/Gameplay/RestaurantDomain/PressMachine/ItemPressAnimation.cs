/*
 * Animates the press machine's moving parts and their sounds with LeanTween: three hatches rotated
 * by lerping a 0..1 level, a pump scaled on Y, and squash shakes on the body. Tweens that belong
 * to a press phase are collected in _activeTweens, so that the next phase (charge, breakdown,
 * deflate, hit, deposit opening) can cancel them before it starts its own. HatchesStatus records
 * which hatches were last asked to open as ItemPressMachine.HatchStatus flags. SetHatches snaps
 * the hatches to a given status without tweening. Awake must run before any other method, because
 * it builds the Hatch helpers.
 */
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Utils;
using GodspearP.GTween;
using UnityEngine;
using static GodspearP.GTween.LeanTween;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain.PressMachine
{
    public class ItemPressAnimation : MonoBehaviour
    {
        [SerializeField] private GameObject _leftDeposit;
        [SerializeField] private GameObject _rightDeposit;
        [SerializeField] private GameObject _outputHatch;
        [SerializeField] private GameObject _mainShake;
        [SerializeField] private GameObject _impactShake;
        [SerializeField] private GameObject _pump;
        [SerializeField] private ParticleSystem _bloodCloud;
        [SerializeField] private float _outputHatchOpen = -150f;
        /// <summary>
        /// The flags change as soon as an open or close is requested, not when the hatch tween
        /// finishes.
        /// </summary>
        public ItemPressMachine.HatchStatus HatchesStatus { get; private set; }

        [SerializeField] private BaseSoundEvent _leftDepositOpenSound;
        [SerializeField] private BaseSoundEvent _leftDepositCloseSound;
        [SerializeField] private BaseSoundEvent _rightDepositOpenSound;
        [SerializeField] private BaseSoundEvent _rightDepositCloseSound;
        [SerializeField] private BaseSoundEvent _outputHatchOpenSound;
        [SerializeField] private BaseSoundEvent _outputHatchCloseSound;
        [SerializeField] private BaseSoundEvent _pressWorkingSound;
        [SerializeField] private BaseSoundEvent _pressFailureSound;
        [SerializeField] private BaseSoundEvent _pressHitSound;
        [SerializeField] private BaseSoundEvent _pumpDeflateSound;

        private readonly LeanTweenGroup _activeTweens = new LeanTweenGroup();

        private Hatch _leftHatch;
        private Hatch _rightHatch;
        private Hatch _middleHatch;
        
        private void Awake()
        {
            // The left and right deposits swing in mirror, +90 and -90 about local Z. The output
            // hatch tilts -150 about local X.
            _leftHatch = new Hatch(_leftDeposit, 0, 90, Vector3.forward);
            _rightHatch = new Hatch(_rightDeposit, 0, -90, Vector3.forward);
            _middleHatch = new Hatch(_outputHatch, 0, -150, Vector3.right);
        }

        /// <summary>
        /// Closes everything now, then reopens the output hatch after 3 s and the deposits after 5
        /// s. These delayed calls are not in _activeTweens, so cancelling the group does not stop
        /// them.
        /// </summary>
        public void PlayHatchAnimations()
        {
            CloseOutputHatch();
            CloseDepositHatches();

            delayedCall(gameObject, 3, OpenOutputHatch);
            delayedCall(gameObject, 5, OpenDepositHatches);
        }

        public void CloseOutputHatch()
        {
            // The hatch tweens and plays its sound only if it is not already fully closed. The
            // flag is cleared in either case.
            if (_middleHatch.CurrentLevel > 0)
            {
                _middleHatch.Close(0.15f);
                _outputHatchCloseSound?.Play();
            }

            HatchesStatus &= ~ItemPressMachine.HatchStatus.MiddleOpen;
        }

        public void OpenOutputHatch()
        {
            // A level below 1 means the hatch is partly or fully closed, so it only animates when
            // it has somewhere to move.
            if (_middleHatch.CurrentLevel < 1)
            {
                _middleHatch.Open(0.15f);
                _outputHatchOpenSound?.Play();
            }

            HatchesStatus |= ItemPressMachine.HatchStatus.MiddleOpen;
        }

        /// <summary>
        /// Unlike the output hatch, the deposits always re-tween and play both sounds, even when
        /// they are already closed.
        /// </summary>
        public void CloseDepositHatches()
        {
            _leftHatch.Close(0.15f);
            _rightHatch.Close(0.15f);

            _leftDepositCloseSound?.Play();
            _rightDepositCloseSound?.Play();

            HatchesStatus &= ~ItemPressMachine.HatchStatus.LeftOpen;
            HatchesStatus &= ~ItemPressMachine.HatchStatus.RightOpen;
        }

        public void OpenDepositHatches()
        {
            // Opening the deposits ends a press cycle: the running or failure sound stops and any
            // shake or pump tween still in the group is cancelled.
            _pressWorkingSound?.Stop();
            _pressFailureSound?.Stop();

            _activeTweens.Cancel();

            _leftHatch.Open(0.15f);
            _rightHatch.Open(0.15f);

            _leftDepositOpenSound?.Play();
            _rightDepositOpenSound?.Play();

            HatchesStatus |= ItemPressMachine.HatchStatus.LeftOpen;
            HatchesStatus |= ItemPressMachine.HatchStatus.RightOpen;
        }

        public void ChargePump()
        {
            _activeTweens.Cancel();

            _pressWorkingSound?.Play();

            // The body shake starts 0.3 s after the pump starts moving. It ping-pongs until a
            // later Cancel, and its completion handler resets _mainShake to unit scale so no
            // squash is left behind.
            _activeTweens.Add(delayedCall(0.3f, () =>
            {
                _activeTweens.Add(scale(_mainShake, new Vector3(1.005f, 0.995f, 1.005f), 0.06f)
                    .setEaseInOutSine()
                    .setLoopPingPong()
                    .setOnComplete(() => { _mainShake.transform.localScale = Vector3.one; }), true);
            }));

            // At the same time, the pump compresses to Y 0.7 over 2 s.
            _activeTweens.Add(scaleY(_pump, 0.7f, 2.0f)
                .setEaseInOutSine());
        }

        public void StartBreakdownShake()
        {
            _pressWorkingSound?.Stop();
            _pressFailureSound?.Play();

            _activeTweens.Cancel();
            // The breakdown shake is stronger than the charge shake (1% against 0.5%) and faster
            // (0.05 s against 0.06 s per swing).
            _activeTweens.Add(scale(_mainShake, new Vector3(1.01f, 0.99f, 1.01f), 0.05f).setEaseInOutSine()
                .setLoopPingPong()
                .setOnComplete(() => { _mainShake.transform.localScale = Vector3.one; }), true);
        }

        public void DeflatePump()
        {
            _pressWorkingSound?.Stop();
            _pumpDeflateSound?.Play();

            _activeTweens.Cancel();

            // Returns the pump to Y 1 over 0.5 s. Ease-in-back pulls slightly the other way before
            // it moves.
            _activeTweens.Add(scaleY(_pump, 1, 0.5f).setEaseInBack());
        }

        public void ExecutePress()
        {
            // The pump stretches to Y 2 in 0.1 s. Only when it arrives are the group's tweens
            // cancelled and the hit sound played, so the charge shake runs until the blow lands.
            scaleY(_pump, 2f, 0.1f).setOnComplete(() =>
            {
                _activeTweens.Cancel();

                _pressHitSound?.Play();
                _pressWorkingSound?.Stop();

                // The scale is captured at the moment of impact. For example, (1,1,1) squashes to
                // (1.04,0.94,1.04) in 0.045 s, then the blood cloud plays and the scale springs
                // back elastically to (1,1,1) over 0.15 s.
                var baseScale = _impactShake.transform.localScale;
                scale(_impactShake.gameObject, Vector3.Scale(baseScale, new Vector3(1.04f, 0.94f, 1.04f)), 0.045f).setEase(LeanTweenType.easeOutQuad)
                    .setOnComplete(() =>
                    {
                        _bloodCloud.Play();
                        scale(_impactShake.gameObject, baseScale, 0.15f).setEase(LeanTweenType.easeOutElastic);
                    });
            });

            // 0.6 s after the press starts, the pump eases back to Y 1 over 0.6 s. Neither this
            // tween nor the stroke above is added to _activeTweens.
            delayedCall(0.6f,
                () => { scaleY(_pump, 1f, 0.6f).setEaseInOutBack(); });
        }

        public void SetHatches(ItemPressMachine.HatchStatus newStatus)
        {
            // Each hatch is written straight to level 0 or 1 through SetCurrentLevel, with no
            // tween.
            _leftHatch.SetCurrentLevel(newStatus.HasFlag(ItemPressMachine.HatchStatus.LeftOpen) ? 1 : 0);
            _rightHatch.SetCurrentLevel(newStatus.HasFlag(ItemPressMachine.HatchStatus.RightOpen) ? 1 : 0);
            _middleHatch.SetCurrentLevel(newStatus.HasFlag(ItemPressMachine.HatchStatus.MiddleOpen) ? 1 : 0);

            HatchesStatus = newStatus;
        }

        /// <summary>
        /// Maps a 0..1 level to a rotation about one local axis. It keeps the current level so that
        /// an open or close starts from wherever the hatch is.
        /// </summary>
        private class Hatch
        {
            private readonly GameObject _hatch;
            private readonly float _closeRotation;
            private readonly float _openRotation;
            private Vector3 _axis;
            private float _currentLevel;

            public float CurrentLevel => _currentLevel;

            private int _tweenId;

            public Hatch(GameObject hatch, float closeRotation, float openRotation, Vector3 axis)
            {
                _hatch = hatch;
                _closeRotation = closeRotation;
                _openRotation = openRotation;
                _axis = axis;
            }

            public void Open(float duration)
            {
                // Cancelling the previous tween keeps a half-finished close from competing with
                // this open. The value tween then calls SetCurrentLevel each frame, from the
                // current level to 1.
                cancel(_tweenId);
                _tweenId = value(_hatch, SetCurrentLevel, _currentLevel, 1f, duration).id;
            }

            public void Close(float duration)
            {
                cancel(_tweenId);
                _tweenId = value(_hatch, SetCurrentLevel, _currentLevel, 0, duration).id;
            }

            public void SetCurrentLevel(float t)
            {
                // Example: the left hatch (0 to 90, forward axis) at t = 0.5 gives angle 45 and
                // euler angles (0,0,45). All three euler components are overwritten.
                var angle = Mathf.Lerp(_closeRotation, _openRotation, t);

                _currentLevel = t;
                _hatch.transform.localEulerAngles = angle * _axis;
            }
        }
    }
}
