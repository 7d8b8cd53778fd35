/*
 * Switches a player character into a presentation for recording for as long as the instance lives,
 * and undoes it on Dispose. The constructor redirects eye look-at targets to a camera target and
 * moves first-person-hidden objects from the LocalPlayerHead layer to the Character layer. It also
 * keeps those objects' skinned meshes updating offscreen and forces the animator to always
 * animate. Each prior value is stored before it is changed. Dispose writes those values back,
 * skipping objects destroyed in the meantime, so the caller owns the instance and must dispose it
 * to restore the player.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.FirstPersonView;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
    public sealed class RecordingPlayerPresentation : IDisposable
    {
        private readonly EyesLookAt _eyesLookAt;
        private readonly Transform _previousEyeLookAtOverride;
        private readonly Animator _animator;
        private readonly AnimatorCullingMode _animatorCullingMode;
        private readonly Dictionary<GameObject, int> _headLayers = new Dictionary<GameObject, int>();
        private readonly Dictionary<SkinnedMeshRenderer, bool> _headOffscreenUpdates = new Dictionary<SkinnedMeshRenderer, bool>();
        private readonly Dictionary<AutoEyesLookAt, Transform> _autoEyeLookAtOverrides = new Dictionary<AutoEyesLookAt, Transform>();

        public RecordingPlayerPresentation(PlayerActor player, Transform cameraTarget)
        {
            // This throws before anything is changed when recording tools are unavailable, so a
            // failed construction leaves the player untouched.
            RecordingTools.EnsureAvailable();

            // The true argument includes inactive children, so disabled eye components are
            // redirected too.
            foreach (var autoEyesLookAt in player.GetComponentsInChildren<AutoEyesLookAt>(true))
            {
                _autoEyeLookAtOverrides.Add(autoEyesLookAt, autoEyesLookAt.LookAtOverride);
                autoEyesLookAt.LookAtOverride = cameraTarget;
            }

            _eyesLookAt = player.GetComponentInChildren<EyesLookAt>(true);

            if (_eyesLookAt != null)
            {
                _previousEyeLookAtOverride = _eyesLookAt.LookAtOverride;
                _eyesLookAt.LookAtOverride = cameraTarget;
            }

            int firstPersonLayer = LayerMask.NameToLayer("LocalPlayerHead");
            // NameToLayer returns -1 for an unknown name. A missing Character layer falls back to
            // the player's own layer, and a missing head layer matches no object, so nothing is
            // moved.
            int characterLayer = LayerMask.NameToLayer("Character");

            if (characterLayer < 0)
            {
                characterLayer = player.gameObject.layer;
            }

            var hiddenObjects = player.GetComponentsInChildren<FirstPersonViewHiddenObject>(true);

            foreach (var hiddenObject in hiddenObjects)
            {
                var gameObject = hiddenObject.gameObject;

                if (gameObject.layer != firstPersonLayer)
                {
                    continue;
                }

                // Only objects on the head layer are recorded and moved, so restoring touches
                // nothing else.
                _headLayers.Add(gameObject, gameObject.layer);
                gameObject.layer = characterLayer;

                if (gameObject.TryGetComponent<SkinnedMeshRenderer>(out var headRenderer))
                {
                    _headOffscreenUpdates.Add(headRenderer, headRenderer.updateWhenOffscreen);
                    headRenderer.updateWhenOffscreen = true;
                }
            }

            // Without the true argument, only active animators are searched, and the first one
            // found is the one changed.
            _animator = player.GetComponentInChildren<Animator>();

            if (_animator != null)
            {
                _animatorCullingMode = _animator.cullingMode;
                _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
        }

        public void Dispose()
        {
            foreach (var autoEyesLookAt in _autoEyeLookAtOverrides)
            {
                if (autoEyesLookAt.Key != null)
                {
                    autoEyesLookAt.Key.LookAtOverride = autoEyesLookAt.Value;
                }
            }

            // Clearing after restoring means a second Dispose restores nothing from these
            // dictionaries.
            _autoEyeLookAtOverrides.Clear();

            if (_eyesLookAt != null)
            {
                _eyesLookAt.LookAtOverride = _previousEyeLookAtOverride;
            }

            foreach (var hiddenObject in _headLayers)
            {
                // Unity's null check skips objects destroyed while recording.
                if (hiddenObject.Key != null)
                {
                    hiddenObject.Key.layer = hiddenObject.Value;
                }
            }

            _headLayers.Clear();

            foreach (var headOffscreenUpdate in _headOffscreenUpdates)
            {
                if (headOffscreenUpdate.Key != null)
                {
                    headOffscreenUpdate.Key.updateWhenOffscreen = headOffscreenUpdate.Value;
                }
            }

            _headOffscreenUpdates.Clear();

            if (_animator != null)
            {
                _animator.cullingMode = _animatorCullingMode;
            }
        }
    }
}
