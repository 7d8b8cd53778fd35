/*
 * Runs a scene transition by scaling and spinning a pentagram image over a background image. Awake
 * gives both images their own material copies, writes a stencil value into the background copy and
 * matches the pentagram's color to the background's tinted color. TransitionIn shrinks the
 * pentagram from 25x to zero over 2.5 s. TransitionOut waits one second and grows it back to 25x,
 * and each calls onComplete when its scale tween ends.
 */
using System;
using GodspearP.GTween;
using GodspearP.SceneTransitions;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts
{
    public class PentagramTransition : BaseTransition
    {
        private static readonly int OverlayColor = Shader.PropertyToID("_Color");
        private static readonly int StencilId = Shader.PropertyToID("_Stencil");

        /// <summary>
        /// Written to the background copy's _Stencil property in Awake.
        /// </summary>
        private const float TransitionStencilId = 2;
        
        [SerializeField]
        private Image _pentagramImage;
        [SerializeField]
        private Image _backgroundImage;
        [SerializeField]
        private AnimationCurve _transitionCurveIn;
        [SerializeField]
        private AnimationCurve _transitionCurveOut;

        private Material _maskMaterial;
        private Material _backgroundMaterial;
        
        protected override void Awake()
        {
            base.Awake();

            // Copying the shared materials keeps the color and stencil changes made here off other
            // images, and OnDestroy destroys these copies.
            _maskMaterial = new Material(_pentagramImage.material);
            _pentagramImage.material = _maskMaterial;

            _backgroundMaterial = new Material(_backgroundImage.material);
            _backgroundMaterial.SetFloat(StencilId, TransitionStencilId);
            _backgroundImage.material = _backgroundMaterial;
            
            SyncMaskColorWithBackground();
            // The pentagram stays hidden until PrepareTransition activates it.
            _pentagramImage.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            Destroy(_maskMaterial);
            Destroy(_backgroundMaterial);
        }

        protected override TransitionParameters StandardTransitionInParameters { get; }
        protected override TransitionParameters StandardTransitionOutParameters { get; }

        public override void TransitionIn(TransitionParameters parameters, Action onComplete)
        {
            PrepareTransition(Vector3.one * 25);

            // The background blocks raycasts during the shrink and is released only after
            // onComplete has run.
            _backgroundImage.raycastTarget = true;
            
            LeanTween.scale(_pentagramImage.rectTransform, Vector3.zero, 2.5f)
                .setEase(_transitionCurveIn)
                .setOnComplete(() =>
                {
                    onComplete?.Invoke();
                    _backgroundImage.raycastTarget = false;
                });
            
            // The full turn takes 2.3 s, ending before the 2.5 s scale tween, so the pentagram is
            // upright again when it reaches zero.
            LeanTween.rotateAroundLocal(_pentagramImage.rectTransform, Vector3.forward, 360f, 2.3f).setEase(LeanTweenType.easeInOutSine);
        }

        public override void TransitionOut(TransitionParameters parameters, Action onComplete)
        {
            PrepareTransition(Vector3.zero);
            
            // The delay is tied to the pentagram object, so a later PrepareTransition cancel also
            // drops a grow that has not started yet.
            LeanTween.delayedCall(_pentagramImage.gameObject, 1f, () =>
            {
                LeanTween.scale(_pentagramImage.rectTransform, Vector3.one * 25f, 2.5f)
                    .setEase(_transitionCurveOut)
                    .setOnComplete(() => { onComplete?.Invoke(); });
            
                LeanTween.rotateAroundLocal(_pentagramImage.rectTransform, Vector3.forward, -360f, 2.3f).setEase(LeanTweenType.easeInOutSine);
            });
        }

        private void PrepareTransition(Vector3 startScale)
        {
            // Stops all tweens on the pentagram object, including pending delayed calls, so a
            // running transition's tweens stop before this one starts.
            LeanTween.cancel(_pentagramImage.gameObject);
            SyncMaskColorWithBackground();
            _pentagramImage.rectTransform.localRotation = Quaternion.identity;
            _pentagramImage.transform.localScale = startScale;
            _pentagramImage.gameObject.SetActive(true);
        }

        private void SyncMaskColorWithBackground()
        {
            // Returns early if the mask copy has not been created yet.
            if (_maskMaterial == null || _backgroundImage == null)
            {
                return;
            }

            // For example, a white image color multiplied by a half-gray material color gives
            // half-gray, which the mask then uses.
            Color overlayColor = _backgroundImage.color;
            Material backgroundMaterial = _backgroundImage.material;
            if (backgroundMaterial != null && backgroundMaterial.HasProperty(OverlayColor))
            {
                overlayColor *= backgroundMaterial.GetColor(OverlayColor);
            }

            _maskMaterial.SetColor(OverlayColor, overlayColor);
        }
    }
}
