// Stand-in for GodspearP.SceneTransitions (working): the transition canvas (a TransitionManager kept across
// scenes) holds named transitions among its children; TransitionIn/TransitionOut run the named one over time on
// the player loop, then the callback. A transition's name is its _transitionName, else its type name without
// "Transition" (PentagramTransition: "Pentagram"; the built-in FadeTransition: "Fade").
using System;
using GodspearP.GTween;
using UnityEngine;

namespace GodspearP.SceneTransitions
{
    [Serializable]
    public class TransitionParameters
    {
        public float Duration = 0.5f;
    }

    public abstract class BaseTransition : MonoBehaviour
    {
        [SerializeField] private string _transitionName;

        internal string TransitionName
        {
            get
            {
                if (!string.IsNullOrEmpty(_transitionName))
                {
                    return _transitionName;
                }

                string typeName = GetType().Name;
                return typeName.EndsWith("Transition", StringComparison.Ordinal) && typeName.Length > "Transition".Length
                    ? typeName.Substring(0, typeName.Length - "Transition".Length)
                    : typeName;
            }
        }

        /// <summary>
        /// The parameters used when a caller passes none.
        /// </summary>
        protected abstract TransitionParameters StandardTransitionInParameters { get; }

        protected abstract TransitionParameters StandardTransitionOutParameters { get; }

        internal TransitionParameters StandardInParameters => StandardTransitionInParameters;

        internal TransitionParameters StandardOutParameters => StandardTransitionOutParameters;

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Covers the screen, then calls onComplete.
        /// </summary>
        public abstract void TransitionIn(TransitionParameters parameters, Action onComplete);

        /// <summary>
        /// Uncovers the screen, then calls onComplete.
        /// </summary>
        public abstract void TransitionOut(TransitionParameters parameters, Action onComplete);
    }

    /// <summary>
    /// Fades a CanvasGroup (its own, if none is set) in to cover the screen and out to uncover it.
    /// </summary>
    public class FadeTransition : BaseTransition
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private TransitionParameters _inParameters = new TransitionParameters();
        [SerializeField] private TransitionParameters _outParameters = new TransitionParameters();

        protected override TransitionParameters StandardTransitionInParameters => _inParameters;

        protected override TransitionParameters StandardTransitionOutParameters => _outParameters;

        protected override void Awake()
        {
            base.Awake();
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
            }
        }

        public override void TransitionIn(TransitionParameters parameters, Action onComplete) => Fade(1f, parameters, onComplete);

        public override void TransitionOut(TransitionParameters parameters, Action onComplete) => Fade(0f, parameters, onComplete);

        private void Fade(float alpha, TransitionParameters parameters, Action onComplete)
        {
            LeanTween.cancel(gameObject);
            float duration = parameters?.Duration ?? 0.5f;
            if (_canvasGroup == null)
            {
                LeanTween.delayedCall(gameObject, duration, onComplete);
                return;
            }

            _canvasGroup.blocksRaycasts = true;
            LeanTween.alphaCanvas(_canvasGroup, alpha, duration).setOnComplete(() =>
            {
                _canvasGroup.blocksRaycasts = alpha > 0f;
                onComplete?.Invoke();
            });
        }
    }

    public class TransitionManager : MonoBehaviour
    {
        private static TransitionManager s_instance;

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Destroy(gameObject);
                return;
            }

            s_instance = this;
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        public static void TransitionIn(string transitionName, Action onComplete, bool deactivateOnComplete) =>
            Run(transitionName, true, null, onComplete, deactivateOnComplete);

        public static void TransitionOut(string transitionName, Action onComplete, bool deactivateOnComplete) =>
            Run(transitionName, false, null, onComplete, deactivateOnComplete);

        /// <summary>
        /// Runs the named transition out (parameters null: its standard ones), then the callback; with
        /// deactivateOnComplete the transition's object is turned off once it has finished.
        /// </summary>
        public static void TransitionOut(string transitionName, TransitionParameters parameters, Action onComplete, bool deactivateOnComplete) =>
            Run(transitionName, false, parameters, onComplete, deactivateOnComplete);

        private static void Run(string transitionName, bool isIn, TransitionParameters parameters, Action onComplete, bool deactivateOnComplete)
        {
            BaseTransition transition = Find(transitionName);
            if (transition == null)
            {
                // Without the transition the flow still goes on.
                Debug.LogError($"TransitionManager: no transition named '{transitionName}'.");
                onComplete?.Invoke();
                return;
            }

            transition.gameObject.SetActive(true);
            Action finished = () =>
            {
                if (deactivateOnComplete && transition != null)
                {
                    transition.gameObject.SetActive(false);
                }

                onComplete?.Invoke();
            };
            if (isIn)
            {
                transition.TransitionIn(parameters ?? transition.StandardInParameters, finished);
            }
            else
            {
                transition.TransitionOut(parameters ?? transition.StandardOutParameters, finished);
            }
        }

        private static BaseTransition Find(string transitionName)
        {
            if (s_instance == null)
            {
                return null;
            }

            foreach (BaseTransition transition in s_instance.GetComponentsInChildren<BaseTransition>(true))
            {
                if (string.Equals(transition.TransitionName, transitionName, StringComparison.OrdinalIgnoreCase))
                {
                    return transition;
                }
            }

            return null;
        }
    }
}
