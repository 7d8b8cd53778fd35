/*
 * Defines what a component must do to contribute player action entries: add them to a shared list
 * and refresh them. It also gives a default way to turn an entry's display style into a highlight
 * mode on the targeted detectable object.
 */
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController.Detectables;

namespace Bralezo.Scripts.Gameplay.UI.PlayerActions
{
    using UI.Detectables;

    public interface IPlayerActionContextInfoProvider
    {
        /// <summary>
        /// Adds this provider's entries to the list it is given; the getter clears that list and
        /// then calls this on each provider in turn.
        /// </summary>
        public void RegisterActionContextInfo(List<PlayerActionContextInfo> contextInfoList);
        public void UpdateActionContextInfo();

        /// <summary>
        /// Default mapping: Hidden gives no highlight, Possible gives Good and Impossible gives
        /// Bad. Any other style falls through to Neutral.
        /// </summary>
        public void PrepareForDisplay(PlayerActionContextInfo actionInfo, DetectableObjectContextInfo detectableInfo)
        {
            if (actionInfo.DisplayStyle == PlayerActionContextInfoStyle.Hidden)
            {
                detectableInfo.HighlightMode = DetectableHighlightMode.NoHighlight;
            }
            else if (actionInfo.DisplayStyle == PlayerActionContextInfoStyle.Possible)
            {
                detectableInfo.HighlightMode = DetectableHighlightMode.Good;
            }
            else if (actionInfo.DisplayStyle == PlayerActionContextInfoStyle.Impossible)
            {
                detectableInfo.HighlightMode = DetectableHighlightMode.Bad;
            }
            else
            {
                detectableInfo.HighlightMode = DetectableHighlightMode.Neutral;
            }
        }
    }
}
