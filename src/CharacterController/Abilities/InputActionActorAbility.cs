/*
 * Base class for abilities bound to an input action that also publish a UI context entry.
 * InitializeAbility builds the entry once, starting hidden. The UI collects it through
 * RegisterActionContextInfo and refreshes it through UpdateActionContextInfo, whose style follows
 * the ability's state. PrepareForDisplay then maps that style to a highlight.
 */
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Input;
using QFSW.QC;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities
{
    public abstract class InputActionActorAbility<T> : ActorAbilityBase<T>, IInputActionActorAbility, IPlayerActionContextInfoProvider where T : ActorController
    {
        [SerializeField] private InputActionConfig _inputActionConfig;
        [SerializeField] private InputActionAbilityMode _inputActionMode;
        [SerializeField] private PlayerActionContextInfoSettings _actionContextInfoSettings;

        public InputActionConfig InputActionConfig => _inputActionConfig;
        public InputActionAbilityMode InputActionMode => _inputActionMode;

        // Context info
        protected PlayerActionContextInfo ContextInfo { get; } = new PlayerActionContextInfo();

        protected override void InitializeAbility()
        {
            // Fills in absent labels before Apply copies the settings into the entry.
            _actionContextInfoSettings.InitializeMissingLabels();

            ContextInfo.Provider = this;
            ContextInfo.InputActionConfig = _inputActionConfig;
            _actionContextInfoSettings.Apply(ContextInfo, PlayerActionContextInfoStyle.Hidden);
        }

        public virtual void RegisterActionContextInfo(List<PlayerActionContextInfo> contextInfoList)
        {
            // The entry is built either way; this only decides whether the UI list receives it.
            if (_actionContextInfoSettings.ShowContextInfo)
            {
                contextInfoList.Add(ContextInfo);
            }
        }

        public virtual void PrepareForDisplay(PlayerActionContextInfo actionInfo, DetectableObjectContextInfo detectableInfo)
        {
            if (actionInfo.DisplayStyle == PlayerActionContextInfoStyle.Hidden) {
                detectableInfo.HighlightMode = DetectableHighlightMode.NoHighlight;
            } else if (actionInfo.DisplayStyle == PlayerActionContextInfoStyle.Possible) {
                detectableInfo.HighlightMode = DetectableHighlightMode.Good;
            } else if (actionInfo.DisplayStyle == PlayerActionContextInfoStyle.Impossible) {
                detectableInfo.HighlightMode = DetectableHighlightMode.Bad;
            } else {
                // Any other style, including Active, gets a neutral highlight.
                detectableInfo.HighlightMode = DetectableHighlightMode.Neutral;
            }
        }

        public virtual void UpdateActionContextInfo()
        {
            _actionContextInfoSettings.Apply(ContextInfo, GetActionContextInfoDisplayStyle());
        }

        /// <summary>
        /// Checked in priority order: any non-default life state hides the entry first, then a
        /// running ability shows Active, then CanStartAbility picks Possible or Impossible.
        /// </summary>
        protected PlayerActionContextInfoStyle GetActionContextInfoDisplayStyle()
        {
            if (Actor.LifeStatus.LifeState != default)
            {
                return PlayerActionContextInfoStyle.Hidden;
            }

            if (IsAbilityActive)
            {
                return PlayerActionContextInfoStyle.Active;
            }

            if (CanStartAbility())
            {
                return PlayerActionContextInfoStyle.Possible;
            }

            return PlayerActionContextInfoStyle.Impossible;
        }
    }
}
