/*
 * Enables its HighlightEffect while this component is enabled and lets callers switch the
 * highlighted state on or off.
 */
using UnityEngine;
using HighlightEffect = HighlightPlus.HighlightEffect;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Visuals
{
    public class SuspiciousObjectHighlight : MonoBehaviour
    {
        [SerializeField] private HighlightEffect _highlightEffect;

        private void OnEnable()
        {
            _highlightEffect.enabled = true;
        }

        private void OnDisable()
        {
            _highlightEffect.enabled = false;
        }

        public void ToggleHighlight(bool active)
        {
            _highlightEffect.highlighted = active;
        }
    }
}
