// Stand-in for GodspearP.TweeningAnimations (working): BaseTweenAnimation is one tweened animation of an object;
// AnimationSequence plays a list of them one after another (optionally reversed, or repeated) and calls back at
// the end; AnimationExecutor is a component that plays its sequence; AppearElementAnimation and
// DisappearElementAnimation are the steps that make an appearable element appear (what a panel shows as it opens)
// or disappear. In an asset a sequence is {"_animations": [{"$type": "Namespace.SomeTweenAnimation", ...fields}],
// "_fps": 0}.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GodspearP.TweeningAnimations
{
    [Serializable]
    public abstract class BaseTweenAnimation
    {
        /// <summary>
        /// How long the animation can take, its delays included.
        /// </summary>
        public abstract float TotalAnimationTime { get; }

        /// <summary>
        /// Binds the animation to the object it animates (the caller, unless the animation names another).
        /// </summary>
        public abstract void InitialSetup(GameObject caller, MonoBehaviour callerScript);

        /// <summary>
        /// Plays the animation, or jumps to its end when silent, then calls onComplete. fps limits how often the
        /// tweens apply their value (0: every frame).
        /// </summary>
        public abstract void PlayAnimation(bool isSilent = false, Action onComplete = null, int fps = 0);

        /// <summary>
        /// Stops it and puts the object back as it was before it played.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Stops it where it is.
        /// </summary>
        public abstract void Cancel();
    }

    [Serializable]
    public class AnimationSequence
    {
        [SerializeReference] private List<BaseTweenAnimation> _animations = new List<BaseTweenAnimation>();
        [SerializeField] private int _fps;

        private MonoBehaviour _callerScript;
        private int _run;
        private bool _repeating;
        private int _repeatsLeft;

        public void InitialSetup(GameObject caller, MonoBehaviour callerScript)
        {
            _callerScript = callerScript;
            foreach (BaseTweenAnimation animation in Animations())
            {
                animation.InitialSetup(caller, callerScript);
            }
        }

        /// <summary>
        /// Plays the animations in order (in reverse order when reverse is set), each after the previous one has
        /// completed, then calls onComplete. A new call cuts off the one still running.
        /// </summary>
        public void Animate(Action onComplete = null, bool isSilent = false, bool reverse = false)
        {
            _repeating = false;
            Play(onComplete, isSilent, reverse);
        }

        /// <summary>
        /// Plays the sequence again each time it ends: repeatCount times, or until StopAnimating, Cancel or Reset
        /// when repeatCount is 0 or less.
        /// </summary>
        public void AnimateRepeated(int repeatCount = 0)
        {
            _repeating = true;
            _repeatsLeft = repeatCount;
            PlayRepeat();
        }

        /// <summary>
        /// Ends the repetition: the pass that is running finishes, unless cancelCurrent stops it now.
        /// </summary>
        public void StopAnimating(bool cancelCurrent = false)
        {
            _repeating = false;
            if (cancelCurrent)
            {
                Cancel();
            }
        }

        public void Cancel()
        {
            _repeating = false;
            _run++;
            foreach (BaseTweenAnimation animation in Animations())
            {
                animation.Cancel();
            }
        }

        public void Reset()
        {
            _repeating = false;
            _run++;
            List<BaseTweenAnimation> animations = Animations();
            // Undone last to first, so the object ends as it was before the first one played.
            for (int i = animations.Count - 1; i >= 0; i--)
            {
                animations[i].Reset();
            }
        }

        private void PlayRepeat()
        {
            if (Animations().Count == 0)
            {
                // Nothing to repeat: an empty sequence would end at once, over and over.
                _repeating = false;
                return;
            }

            Play(() =>
            {
                if (!_repeating)
                {
                    return;
                }

                if (_repeatsLeft > 0 && --_repeatsLeft == 0)
                {
                    _repeating = false;
                    return;
                }

                PlayRepeat();
            }, false, false);
        }

        private void Play(Action onComplete, bool isSilent, bool reverse)
        {
            int run = ++_run;
            foreach (BaseTweenAnimation animation in Animations())
            {
                animation.Cancel();
            }

            List<BaseTweenAnimation> order = Animations();
            if (reverse)
            {
                order.Reverse();
            }

            PlayFrom(order, 0, run, onComplete, isSilent);
        }

        private void PlayFrom(List<BaseTweenAnimation> order, int index, int run, Action onComplete, bool isSilent)
        {
            // A cancelled or restarted sequence, or one whose owner is gone, goes no further.
            if (run != _run || (!ReferenceEquals(_callerScript, null) && _callerScript == null))
            {
                return;
            }

            if (index >= order.Count)
            {
                onComplete?.Invoke();
                return;
            }

            order[index].PlayAnimation(isSilent, () => PlayFrom(order, index + 1, run, onComplete, isSilent), _fps);
        }

        private List<BaseTweenAnimation> Animations()
        {
            var animations = new List<BaseTweenAnimation>();
            if (_animations != null)
            {
                animations.AddRange(_animations.FindAll(a => a != null));
            }

            return animations;
        }
    }

    /// <summary>
    /// A step that makes an appearable element appear, completing once it has: {"$type":
    /// "GodspearP.TweeningAnimations.AppearElementAnimation", "_element": "/Path/To/Element"}.
    /// </summary>
    [Serializable]
    public class AppearElementAnimation : BaseTweenAnimation
    {
        [SerializeField] private UIElements.AppearableElement _element;

        public override float TotalAnimationTime => 0f;

        public override void InitialSetup(GameObject caller, MonoBehaviour callerScript)
        {
        }

        public override void PlayAnimation(bool isSilent = false, Action onComplete = null, int fps = 0) =>
            _element.Appear(isSilent, onComplete);

        public override void Reset()
        {
        }

        public override void Cancel()
        {
        }
    }

    /// <summary>
    /// The step that makes an appearable element disappear, completing once it has: {"$type":
    /// "GodspearP.TweeningAnimations.DisappearElementAnimation", "_element": "/Path/To/Element"}.
    /// </summary>
    [Serializable]
    public class DisappearElementAnimation : BaseTweenAnimation
    {
        [SerializeField] private UIElements.AppearableElement _element;

        public override float TotalAnimationTime => 0f;

        public override void InitialSetup(GameObject caller, MonoBehaviour callerScript)
        {
        }

        public override void PlayAnimation(bool isSilent = false, Action onComplete = null, int fps = 0) =>
            _element.Disappear(isSilent, onComplete);

        public override void Reset()
        {
        }

        public override void Cancel()
        {
        }
    }

    /// <summary>
    /// A component that plays its animation sequence on the object it sits on.
    /// </summary>
    public class AnimationExecutor : MonoBehaviour
    {
        [SerializeField] private AnimationSequence _sequence = new AnimationSequence();

        private void Awake()
        {
            _sequence.InitialSetup(gameObject, this);
        }

        public void Animate() => _sequence.Animate();

        public void ResetSequence() => _sequence.Reset();
    }
}
