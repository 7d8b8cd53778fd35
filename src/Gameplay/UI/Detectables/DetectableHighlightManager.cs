/*
 * Tracks one highlighted target at a time. The static Highlight entry point first lets every
 * IDetectableHighlightHandler under the detectable's object react. It then passes the object to
 * the singleton instance, which switches off the previous target's effect, finds a HighlightEffect
 * for the new target and loads the profile for the requested mode. ToggleHighlight and LateUpdate
 * share the active effect, target and mode, and LateUpdate clears all three once the effect has
 * lost its target.
 */
using UnityEngine;
using Bralezo.Scripts.Utils;
using GodspearP.BasicUtilities;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Utils.Extensions;
using HighlightPlus;

namespace Bralezo.Scripts.Gameplay.UI.Detectables
{
    public class DetectableHighlightManager : SingletonMonoBehaviour<DetectableHighlightManager>
    {
        /// <summary>
        /// ToggleHighlight looks up the profile here for any mode other than NoHighlight, so each
        /// such mode needs an entry.
        /// </summary>
        [SerializeField] private EnumDictionary<DetectableHighlightMode, HighlightProfile> _highlightProfiles = new();
        /// <summary>
        /// Fallback effect that is retargeted onto objects without a HighlightEffect of their own;
        /// it is shared, so only one such object can use it at a time.
        /// </summary>
        [SerializeField, Tooltip("Default highlight effect to use.")] private HighlightEffect _highlightEffect;

        private HighlightEffect _activeEffect;
        private GameObject _activeTarget;
        private DetectableHighlightMode _activeHighlightMode;

        /// <summary>
        /// Repeating the current target and mode does nothing. Example: with A highlighted, calling
        /// with B and a visible mode switches A's effect off, clears the state, makes B the target,
        /// fetches B's effect and loads the profile. Calling with NoHighlight for the current
        /// target switches it off and clears the state.
        /// </summary>
        private void ToggleHighlight(GameObject target, DetectableHighlightMode highlightMode)
        {
            if (target == _activeTarget && highlightMode == _activeHighlightMode)
            {
                return;
            }

            if (_activeTarget != null && _activeTarget != target)
            {
                _activeEffect.highlighted = false;
                _activeEffect = null;
                _activeTarget = null;
            }

            // Nothing is highlighted and nothing is requested, so only the mode is recorded and no
            // effect is looked up.
            if (_activeTarget == null && highlightMode == DetectableHighlightMode.NoHighlight)
            {
                _activeHighlightMode = DetectableHighlightMode.NoHighlight;
                return;
            }

            if (_activeTarget == null)
            {
                _activeTarget = target;
            }

            if (_activeEffect == null)
            {
                _activeEffect = GetHighlightEffect(_activeTarget);
            }

            _activeHighlightMode = highlightMode;

            if (highlightMode == DetectableHighlightMode.NoHighlight)
            {
                _activeEffect.highlighted = false;
                _activeEffect = null;
                _activeTarget = null;
            }
            else
            {
                _activeEffect.ProfileLoad(_highlightProfiles[highlightMode]);
                // The profile is loaded and refreshed before highlighted is set, so the effect
                // turns on with the new mode's settings.
                _activeEffect.Refresh(false);
                _activeEffect.highlighted = true;
            }
        }

        /// <summary>
        /// A DetectableTargetHighlightHolder redirects the lookup to another object. That object's
        /// own HighlightEffect is returned if it has one; otherwise the shared default effect is
        /// pointed at it.
        /// </summary>
        private HighlightEffect GetHighlightEffect(GameObject target)
        {
            if (target.TryGetComponent(out DetectableTargetHighlightHolder detectableTargetHighlightHolder))
            {
                target = detectableTargetHighlightHolder.HighlightTarget;
            }

            if (target.TryGetComponent<HighlightEffect>(out var effect))
            {
                return effect;
            }

            _highlightEffect.SetTarget(target.transform);
            return _highlightEffect;
        }

        private void LateUpdate()
        {
            // If the active effect's target has become null, all state is reset so the next
            // ToggleHighlight starts from nothing rather than comparing against a stale target.
            if (_activeEffect != null)
            {
                if (_activeEffect.target == null)
                {
                    _activeEffect.highlighted = false;
                    _activeEffect = null;
                    _activeTarget = null;
                    _activeHighlightMode = DetectableHighlightMode.NoHighlight;
                }
            }
        }

        /// <summary>
        /// Does nothing unless IsValidNetworkObject holds. Child handlers are notified before the
        /// shared highlight changes.
        /// </summary>
        public static void Highlight(IDetectableObject detectable, DetectableHighlightMode highlightMode)
        {
            if (detectable.IsValidNetworkObject())
            {
                var handlers = detectable.GameObject.GetComponentsInChildren<IDetectableHighlightHandler>();
                foreach (var handler in handlers)
                {
                    handler.ToggleHighlight(detectable, highlightMode);
                }

                Instance.ToggleHighlight(detectable.GameObject, highlightMode);
            }
        }
    }
}
