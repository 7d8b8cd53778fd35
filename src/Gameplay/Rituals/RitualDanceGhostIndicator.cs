/*
 * Shows a ghost dancer with a circular ray beneath it, tinted per god and faded, scaled and spun
 * in and out with LeanTween. Colors, alpha and glow are written through MaterialPropertyBlocks on
 * each renderer, so the shared materials stay unchanged. Start follows the current god and hides
 * the ghost. The appear and disappear tweens each cancel all tracked tweens before starting their
 * own, so the latest call wins. SetFill raises hit glow and blend with progress, and PlayerEntered
 * and PlayerExited play one of two animation sequences, guarded by a flag.
 */
using System.Collections.Generic;
using DistantLands.Cozy;
using Fusion;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Utils;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public class RitualDanceGhostIndicator : NetworkBehaviour
    {
        [SerializeField] private GameObject _ghost;
        [SerializeField] private Renderer _circleRayMeshRenderer;
        [SerializeField] private Animator _ghostAnimator;
        [SerializeField] private TextMeshPro _nameText;
        [SerializeField] private AnimationSequence _playerEnteredAnimation;
        [SerializeField] private AnimationSequence _playerExitedAnimation;
        [Header("Ghost Color Set")]
        [SerializeField] private GodColorSet _ghostGodColorSet;
        /// <summary>
        /// Kept in step with the current god through the subscription in Start; the correct visual
        /// and the hit color both read it.
        /// </summary>
        [SerializeField] private Gods _currentlySelectedGod;

        [SerializeField] private List<Renderer> _ghostMeshRenderers = new();
        [SerializeField] private LeanTweenData _scaleUpData = new();
        [SerializeField] private LeanTweenData _scaleDownData = new();
        [SerializeField] private LeanTweenData _scaleUpRotationData = new();
        [SerializeField] private LeanTweenData _scaleDownRotationData = new();

        /// <summary>
        /// Property IDs are cached once, so the repeated fill updates avoid string lookups.
        /// </summary>
        private static readonly int _hitColorPropertyId = Shader.PropertyToID("_HitColor");
        private static readonly int _hitGlowPropertyId = Shader.PropertyToID("_HitGlow");
        private static readonly int _hitBlendPropertyId = Shader.PropertyToID("_HitBlend");

        // Cache for tween IDs so they can be cancelled if needed.
        private readonly List<int> _currentTweenIds = new();

        /// <summary>
        /// Reused by SetFill for every renderer. GetPropertyBlock refills it from each renderer
        /// first, so values cannot leak from one renderer to the next.
        /// </summary>
        private MaterialPropertyBlock _fillPropertyBlock;
        private float _currentFill;
        /// <summary>
        /// Lets PlayerEntered and PlayerExited act only when the state actually changes, so
        /// repeated calls do not restart an animation.
        /// </summary>
        private bool _isPlayerEntered;

        public Animator GhostAnimator => _ghostAnimator;
        public TextMeshPro NameText => _nameText;

        private void Awake()
        {
            _fillPropertyBlock = new MaterialPropertyBlock();
            // The sequences are bound to this object here, before PlayerEntered or PlayerExited
            // can call Animate on them.
            _playerEnteredAnimation.InitialSetup(gameObject, this);
            _playerExitedAnimation.InitialSetup(gameObject, this);
        }

        private void Start()
        {
            // Both the singleton and its god manager are checked, so the indicator also works
            // where no game manager exists. OnDestroy mirrors this check when unsubscribing.
            if(SingletonMonoBehaviour<GameManager>.Instance != null && GameManager.God != null) GameManager.God.CurrentGod.Subscribe(SetCurrentRitualGod, true);
            SetupGhost();
        }

        private void OnDestroy()
        {
            if(SingletonMonoBehaviour<GameManager>.Instance != null && GameManager.God != null) GameManager.God.CurrentGod.Unsubscribe(SetCurrentRitualGod);
            // Stops tweens still running, because their callbacks touch this object's renderers
            // and gameObject.
            CancelAllTweens(_currentTweenIds);
        }

        public void SetupGhost()
        {
            // Every renderer starts fully transparent, so the appear tween fades in from zero.
            foreach (var rend in _ghostMeshRenderers)
            {
                var propBlock = new MaterialPropertyBlock();
                rend.GetPropertyBlock(propBlock);
                propBlock.SetFloat("_GeneralAlpha", 0);
                rend.SetPropertyBlock(propBlock);
            }

            var circleRayPropertyBlock = new MaterialPropertyBlock();
            _circleRayMeshRenderer.GetPropertyBlock(circleRayPropertyBlock);
            circleRayPropertyBlock.SetFloat("_GeneralAlpha", 0);
            _circleRayMeshRenderer.SetPropertyBlock(circleRayPropertyBlock);

            SetNameVisible(false);

            // Starts with the None tint, which is the incorrect look.
            SetGhostVisualIncorrect();

            // Scales and fades the ghost out, then deactivates it; this does nothing if the object
            // is already inactive.
            GhostDisappearTween();
        }

        public void SetNameVisible(bool isVisible)
        {
            if (_nameText == null) return;
            _nameText.gameObject.SetActive(isVisible);
        }

        public void SetCurrentRitualGod(Gods god)
        {
            _currentlySelectedGod = god;
        }

        public void SetGhostVisualCorrect()
        {
            SetGhostColorBasedOnGod(_currentlySelectedGod);
        }

        public void SetGhostVisualIncorrect()
        {
            SetGhostColorBasedOnGod(Gods.None);
        }

        /// <summary>
        /// Always applies the correct visual and never switches back to the incorrect one.
        /// </summary>
        public void ToggleGhostColors()
        {
            SetGhostVisualCorrect();
        }

        private void SetGhostColorBasedOnGod(Gods god)
        {
            // The hit color comes from the selected god even when None is passed. Only the base
            // colors applied by SetColorToPropertyBlock follow the argument.
            var hitColor = (Color)_ghostGodColorSet.GodColorSetScriptableObject.GodColors[_currentlySelectedGod];

            var circleRayPropertyBlock = new MaterialPropertyBlock();
            _circleRayMeshRenderer.GetPropertyBlock(circleRayPropertyBlock);
            // Each block is read from its renderer first, so alpha and fill values set earlier
            // stay in place.
            _ghostGodColorSet.SetColorToPropertyBlock(god, circleRayPropertyBlock);
            circleRayPropertyBlock.SetColor(_hitColorPropertyId, hitColor);
            _circleRayMeshRenderer.SetPropertyBlock(circleRayPropertyBlock);

            foreach (var rend in _ghostMeshRenderers)
            {
                var propertyBlock = new MaterialPropertyBlock();
                rend.GetPropertyBlock(propertyBlock);
                _ghostGodColorSet.SetColorToPropertyBlock(god, propertyBlock);
                propertyBlock.SetColor(_hitColorPropertyId, hitColor);
                rend.SetPropertyBlock(propertyBlock);
            }
        }

        /// Creates a tween that "appears" the ghost.
        public void GhostAppearTween()
        {
            // Activates first, because a finished disappear tween leaves the object inactive.
            gameObject.SetActive(true);
            // Cancelling also drops a running disappear tween together with its deactivation
            // callback.
            CancelAllTweens(_currentTweenIds);

            // Only the Y scale grows, so the ray rises from flat to full height.
            _currentTweenIds.Add(LeanTween.scaleY(_circleRayMeshRenderer.gameObject, 1f, _scaleUpData.Duration).setData(_scaleUpData).id);

            var circleRayPropertyBlock = new MaterialPropertyBlock();
            var ghostPropertyBlock = new MaterialPropertyBlock();
            // Alpha runs from 0 to 0.2, the value the disappear tween starts from. The two blocks
            // are created once per call and reused on every update.
            _currentTweenIds.Add(LeanTween.value(_circleRayMeshRenderer.gameObject, 0f, 0.2f, _scaleUpData.Duration).setData(_scaleUpData)
                                                      .setOnUpdate(val =>
                                                       {
                                                           _circleRayMeshRenderer.GetPropertyBlock(circleRayPropertyBlock);
                                                           circleRayPropertyBlock.SetFloat("_GeneralAlpha", val);
                                                           _circleRayMeshRenderer.SetPropertyBlock(circleRayPropertyBlock);

                                                           foreach (var rend in _ghostMeshRenderers)
                                                           {
                                                               rend.GetPropertyBlock(ghostPropertyBlock);
                                                               ghostPropertyBlock.SetFloat("_GeneralAlpha", val);
                                                               rend.SetPropertyBlock(ghostPropertyBlock);
                                                           }
                                                       }).id);

            // The ghost makes two full turns while it scales up to one.
            _currentTweenIds.Add(LeanTween.rotateLocal(_ghost, new Vector3(0, 720, 0), _scaleUpRotationData.Duration).setData(_scaleUpRotationData).id);
            _currentTweenIds.Add(LeanTween.scale(_ghost, Vector3.one, _scaleUpData.Duration).setData(_scaleUpData).id);
        }


        /// Creates a tween that "disappears" the ghost.
        public void GhostDisappearTween()
        {
            // An inactive ghost is already hidden, so no tweens are started on it.
            if (!gameObject.activeSelf) return;

            CancelAllTweens(_currentTweenIds);

            _currentTweenIds.Add(LeanTween.scaleY(_circleRayMeshRenderer.gameObject, 0f, _scaleDownData.Duration).setData(_scaleDownData).id);

            var circleRayPropertyBlock = new MaterialPropertyBlock();
            var ghostPropertyBlock = new MaterialPropertyBlock();
            _currentTweenIds.Add(LeanTween.value(_circleRayMeshRenderer.gameObject, 0.2f, 0f, _scaleDownData.Duration).setData(_scaleDownData)
                                                      .setOnUpdate(val =>
                                                       {
                                                           _circleRayMeshRenderer.GetPropertyBlock(circleRayPropertyBlock);
                                                           circleRayPropertyBlock.SetFloat("_GeneralAlpha", val);
                                                           _circleRayMeshRenderer.SetPropertyBlock(circleRayPropertyBlock);

                                                           foreach (var rend in _ghostMeshRenderers)
                                                           {
                                                               rend.GetPropertyBlock(ghostPropertyBlock);
                                                               ghostPropertyBlock.SetFloat("_GeneralAlpha", val);
                                                               rend.SetPropertyBlock(ghostPropertyBlock);
                                                           }
                                                       }).id);

            _currentTweenIds.Add(LeanTween.rotateLocal(_ghost, new Vector3(0, -720, 0), _scaleDownRotationData.Duration).setData(_scaleDownRotationData).id);
            // Deactivation happens only when the scale-down finishes; an appear call made before
            // then cancels it.
            _currentTweenIds.Add(LeanTween.scale(_ghost, Vector3.zero, _scaleDownData.Duration).setData(_scaleDownData).setOnComplete(() => { gameObject.SetActive(false); }).id);
        }

        /// Sets the ghost shader's fill using the material property block.
        public void SetFill(float fill)
        {
            // Ignored while the ghost is hidden.
            if (!gameObject.activeInHierarchy) return;

            _currentFill = fill;
            // Map fill (0..1) to your desired ranges.
            float glowValue = Mathf.Lerp(0, 3, fill);
            float blendValue = Mathf.Lerp(0, 3, fill);

            foreach (var rend in _ghostMeshRenderers)
            {
                rend.GetPropertyBlock(_fillPropertyBlock);
                _fillPropertyBlock.SetFloat(_hitGlowPropertyId, glowValue);
                _fillPropertyBlock.SetFloat(_hitBlendPropertyId, blendValue);
                rend.SetPropertyBlock(_fillPropertyBlock);
            }

            // For the circle ray, update only its glow.
            _circleRayMeshRenderer.GetPropertyBlock(_fillPropertyBlock);
            _fillPropertyBlock.SetFloat(_hitGlowPropertyId, glowValue);
            _circleRayMeshRenderer.SetPropertyBlock(_fillPropertyBlock);
        }

        public void PlayerEntered()
        {
            if (_isPlayerEntered) return;

            _isPlayerEntered = true;
            // Both sequences are cancelled first, so a still-running exit animation does not
            // overlap the enter animation and the enter animation restarts cleanly.
            _playerExitedAnimation.Cancel();
            _playerEnteredAnimation.Cancel();
            _playerEnteredAnimation.Animate();
        }

        public void PlayerExited()
        {
            if (!_isPlayerEntered) return;

            _isPlayerEntered = false;
            _playerEnteredAnimation.Cancel();
            _playerExitedAnimation.Cancel();
            _playerExitedAnimation.Animate();
        }

        /// Helper method to cancel all active tweens in a list.
        private void CancelAllTweens(List<int> tweenIds)
        {
            // The list is cleared after cancelling, so the next tween batch tracks only its own
            // IDs.
            foreach (int id in tweenIds)
            {
                LeanTween.cancel(id);
            }
            tweenIds.Clear();
        }
    }
}
