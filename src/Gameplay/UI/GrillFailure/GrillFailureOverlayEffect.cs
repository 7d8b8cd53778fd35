/*
 * Drives a fire-border overlay material from the grill kill sequence. Each time change sets the
 * edge gradient size from how far the countdown has run and tints the border with the current
 * god's colour. A tween fades the top and bottom active amounts in when burning begins and out
 * when it returns to zero. The shared material is written directly, and Awake resets it to the
 * minimum gradient with zero activity.
 */
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Utils;
using GodspearP.GTween;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.GrillFailure
{
    public class GrillFailureOverlayEffect : MonoBehaviour
    {
        /// <summary>
        /// Shader property names written on the overlay material.
        /// </summary>
        private const string EDGE_GRADIENT_PROPERTY = "_Edge_Gradient_Size";
        private const string TOP_ACTIVE_PROPERTY = "_Top_Active";
        private const string BOTTOM_ACTIVE_PROPERTY = "_Bottom_Active";
        private const string COLOR_PROPERTY = "_Color";

        [SerializeField] private Material _overlayMaterial;
        [SerializeField] private Vector2 _minMaxEdgeGradient;
        [SerializeField] private LeanTweenData _tweenInData;
        [SerializeField] private LeanTweenData _tweenOutData;
        [SerializeField] private GodColorSet _colorSetBorder;
        private int _tweenInOutId;

        /// <summary>
        /// Records which way the border last faded, so each crossing of zero starts one tween
        /// rather than one per time change.
        /// </summary>
        private bool _isTweenedIn;

        private void Awake()
        {
            GameManager.Grill.KillSequence.KillSequenceTimeChanged += GrillKillSequence_TimeChanged;
            _overlayMaterial.SetFloat(EDGE_GRADIENT_PROPERTY, _minMaxEdgeGradient.x);
            SetActive(0f);
        }

        private void OnDestroy()
        {
            if (!GameManager.HasInstance)
            {
                return;
            }

            GameManager.Grill.KillSequence.KillSequenceTimeChanged -= GrillKillSequence_TimeChanged;
        }

        private void SetActive(float activeAmount)
        {
            _overlayMaterial.SetFloat(TOP_ACTIVE_PROPERTY, activeAmount);
            _overlayMaterial.SetFloat(BOTTOM_ACTIVE_PROPERTY, activeAmount);
        }

        private void GrillKillSequence_TimeChanged(KillSequenceTimeChangedArgs args)
        {
            //Amount of burn
            var amountOfBurn = (args.MaxTime - args.CurrentTime) / args.MaxTime;

            // Example: MaxTime 10 and CurrentTime 4 give burn 0.6, so the gradient sits 60% of the
            // way from min to max; at full time the burn is 0.
            var targetEdgeGradient = Mathf.Lerp(_minMaxEdgeGradient.x, _minMaxEdgeGradient.y, amountOfBurn);
            _overlayMaterial.SetFloat(EDGE_GRADIENT_PROPERTY, targetEdgeGradient);

            // The colour is reapplied on every change from the set's entry for the current god.
            _overlayMaterial.SetColor(COLOR_PROPERTY, (Color)_colorSetBorder.GodColorSetScriptableObject.GodColors[(Gods)GameManager.God.CurrentGod]);
            UpdateFireBorderActive(amountOfBurn);
        }

        /// <summary>
        /// Each fade cancels the running one and starts from its fixed end value. A fade-out that
        /// interrupts a fade-in therefore jumps to 1 before going down to 0.
        /// </summary>
        private void UpdateFireBorderActive(float amountOfBurn)
        {
            if (amountOfBurn > 0f && !_isTweenedIn)
            {
                _isTweenedIn = true;
                LeanTween.cancel(_tweenInOutId);
                _tweenInOutId = LeanTween.value(gameObject, 0, 1, _tweenInData.Duration).setData(_tweenInData).setOnUpdate(SetActive).id;
                return;
            }

            if (amountOfBurn <= 0f && _isTweenedIn)
            {
                _isTweenedIn = false;
                LeanTween.cancel(_tweenInOutId);
                _tweenInOutId = LeanTween.value(gameObject, 1, 0, _tweenOutData.Duration).setData(_tweenOutData).setOnUpdate(SetActive).id;
            }
        }
    }
}
