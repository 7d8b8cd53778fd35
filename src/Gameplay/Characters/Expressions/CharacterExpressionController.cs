/*
 * Applies at most one CharacterExpression at a time to a character's SALSA lip-sync, head IK, eye
 * look-at behaviour and eye materials, and restores them when it is cleared. Moving from no
 * expression to one snapshots the SALSA and look-at settings. Switching between expressions works
 * over that snapshot, and ClearExpression writes it back. While enabled, it also follows the
 * actor's local life-state changes to set the hypnotized eye speed.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Expressions
{
    public class CharacterExpressionController : ActorComponent
    {
        /// <summary>
        /// Property IDs are looked up once and shared by all instances.
        /// </summary>
        private static readonly int HypnotizedActive = Shader.PropertyToID("_Hypnotized_Active");
        private static readonly int HypnotizedSpeed = Shader.PropertyToID("_Hypnotized_Speed");

        [SerializeField]
        private CrazyMinnow.SALSA.Salsa _salsa;

        [SerializeField]
        private ActorIk _actorIk;

        [SerializeField]
        private MonoBehaviour _eyesLookAt;

        [SerializeField]
        private MeshRenderer[] _eyes;

        public CharacterExpression ActiveExpression { get; private set; }

        public bool IsExpressionActive => ActiveExpression != null;

        /// <summary>
        /// Snapshot taken by ReadOriginalValues, valid while an expression is active.
        /// </summary>
        private bool _originalUseExternalAnalysis;
        private bool _originalScaleExternalAnalysis;
        private float _originalAnalysisValue;
        private bool _originalHeadLookAtActive;
        private bool _originalEyesLookAtActive;
        private CrazyMinnow.SALSA.Salsa.GetExternalAnalysis _originalGetExternalAnalysis;

        protected override void OnAwake()
        {
            EnableIfActorSpawned();
        }

        private void OnEnable()
        {
            // Subscribed only while enabled and paired with the removal in OnDisable. The current
            // state is applied at once, so the eyes don't wait for the next change.
            Actor.LifeStatus.LifeStateChangedLocal += OnLifeStateChanged;

            SetHypnotizedSpeed(Actor.LifeStatus.LifeState);
        }

        private void OnDisable()
        {
            Actor.LifeStatus.LifeStateChangedLocal -= OnLifeStateChanged;
        }

        private void OnLifeStateChanged(LifeStateChangedData lifeStateChanged)
        {
            SetHypnotizedSpeed(lifeStateChanged.LifeState);
        }

        private void SetHypnotizedSpeed(LifeState lifeState)
        {
            foreach (MeshRenderer meshRenderer in _eyes)
            {
                // Speed is 5 while Alive and 0 in any other state; MeshRenderer.material gives
                // each renderer its own instance.
                meshRenderer.material.SetFloat(HypnotizedSpeed, lifeState == LifeState.Alive ? 5 : 0);
            }
        }

        public void ActivateExpression(CharacterExpression expression)
        {
            // Re-activating the active expression does nothing, so its emote isn't retriggered.
            if (expression == ActiveExpression)
            {
                return;
            }

            // The snapshot is taken only from the neutral state; if it were taken during an
            // expression, it would capture that expression's overrides and ClearExpression would
            // restore them.
            if (!IsExpressionActive)
            {
                ReadOriginalValues();
            }

            if (IsExpressionActive)
            {
                // Eyes are switched off only when the incoming expression doesn't show them; if it
                // does, they stay on.
                if (ActiveExpression.ShowHypnotizedEyes && !expression.ShowHypnotizedEyes)
                {
                    foreach (MeshRenderer meshRenderer in _eyes)
                    {
                        meshRenderer.material.SetInt(HypnotizedActive, 0);
                    }
                }

                // The same call that ClearExpression uses ends the outgoing emote before the new
                // one starts.
                if (!string.IsNullOrEmpty(ActiveExpression.SalsaEmoteName))
                {
                    _salsa.emoter.ManualEmote(ActiveExpression.SalsaEmoteName,
                        CrazyMinnow.SALSA.ExpressionComponent.ExpressionHandler.RoundTrip, 0f, false);
                }
            }

            ActiveExpression = expression;

            if (ActiveExpression.ShowHypnotizedEyes)
            {
                foreach (MeshRenderer meshRenderer in _eyes)
                {
                    meshRenderer.material.SetInt(HypnotizedActive, 1);
                }
            }

            if (!string.IsNullOrEmpty(expression.SalsaEmoteName))
            {
                _salsa.emoter.ManualEmote(expression.SalsaEmoteName);
            }

            // For a non-negative value, SALSA stops scaling its analysis and reads the fixed value
            // through the delegate, which captures this expression.
            if (expression.SalsaAnalysisValue >= 0)
            {
                _salsa.useExternalAnalysis = true;
                _salsa.scaleExternalAnalysis = false;
                _salsa.getExternalAnalysis = () => expression.SalsaAnalysisValue;
                _salsa.analysisValue = expression.SalsaAnalysisValue;
            }

            // Look-at stays on only if the expression allows it and it was on in the snapshot:
            // head IK that was off stays off even when AllowHeadLookAt is true.
            _actorIk.enabled = expression.AllowHeadLookAt && _originalHeadLookAtActive;
            _eyesLookAt.enabled = expression.AllowEyesLookAt && _originalEyesLookAtActive;
        }

        public void ClearExpression(CharacterExpression expression = null)
        {
            // Null clears any active expression. A specific expression is cleared only if it is
            // still active, so an old caller can't remove a newer expression.
            if (!IsExpressionActive || (expression != null && ActiveExpression != expression))
            {
                return;
            }

            if (ActiveExpression.ShowHypnotizedEyes)
            {
                foreach (MeshRenderer meshRenderer in _eyes)
                {
                    meshRenderer.material.SetInt(HypnotizedActive, 0);
                }
            }

            if (!string.IsNullOrEmpty(ActiveExpression.SalsaEmoteName))
            {
                _salsa.emoter.ManualEmote(ActiveExpression.SalsaEmoteName,
                    CrazyMinnow.SALSA.ExpressionComponent.ExpressionHandler.RoundTrip, 0f, false);
            }

            // Nulling first lets the next ActivateExpression take a fresh snapshot.
            ActiveExpression = null;
            ApplyOriginalValues();
        }

        private void ReadOriginalValues()
        {
            _originalUseExternalAnalysis = _salsa.useExternalAnalysis;
            _originalScaleExternalAnalysis = _salsa.scaleExternalAnalysis;
            _originalAnalysisValue = _salsa.analysisValue;
            _originalHeadLookAtActive = _actorIk.enabled;
            _originalEyesLookAtActive = _eyesLookAt.enabled;
            _originalGetExternalAnalysis = _salsa.getExternalAnalysis;
        }

        private void ApplyOriginalValues()
        {
            _salsa.useExternalAnalysis = _originalUseExternalAnalysis;
            _salsa.scaleExternalAnalysis = _originalScaleExternalAnalysis;
            _salsa.getExternalAnalysis = _originalGetExternalAnalysis;
            _salsa.analysisValue = _originalAnalysisValue;
            _actorIk.enabled = _originalHeadLookAtActive;
            _eyesLookAt.enabled = _originalEyesLookAtActive;
        }
    }
}
