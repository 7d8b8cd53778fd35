/*
 * Mirrors a SuspicionBrain's CurrentSuspicionLevel onto the NPC's fill UI and HighlightPlus
 * outline. The UI is shown only above zero. The outline turns on above a threshold, and its width
 * grows from the minimum toward the maximum as the level nears 1.
 */
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain;
using HighlightPlus;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Visuals
{
    public class SuspicionVisualsController : MonoBehaviour
    {
        [SerializeField] private SuspicionBrain _suspicion;
        [SerializeField] private GameObject _suspicionUI;
        [SerializeField] private UnityEngine.UI.Image _fillImage;

        [SerializeField] private HighlightEffect _highlightEffect;
        [SerializeField] private Vector2 _minMaxOutlineWidth = Vector2.one;

        [Tooltip("If suspicion level is above this threshold, highlight will activate.")]
        [SerializeField] private float _highlightThreshold = 0.6f;

        private void Awake()
        {
            _suspicion.CurrentSuspicionLevel.Subscribe(OnSuspicionLevelChanged, true);
        }
        
        public void ShowSuspicionLevel(float suspicionLevel)
        {
            // Runs the same display path without changing the brain's level.
            OnSuspicionLevelChanged(suspicionLevel);
        }

        private void OnSuspicionLevelChanged(float suspicionLevel)
        {
            if (suspicionLevel > 0)
            {
                _suspicionUI.gameObject.SetActive(true);
                _fillImage.fillAmount = suspicionLevel;
            }
            else
            {
                _suspicionUI.gameObject.SetActive(false);
            }
            
            if (suspicionLevel > _highlightThreshold)
            {
                _highlightEffect.highlighted = true;
                // Example: threshold 0.6 and level 0.8 give 0.2 / 0.4 = 0.5, halfway between the x
                // and y widths.
                _highlightEffect.outline = Mathf.Lerp(_minMaxOutlineWidth.x, _minMaxOutlineWidth.y, (suspicionLevel - _highlightThreshold) / (1f - _highlightThreshold));
            }
            else
            {
                _highlightEffect.highlighted = false;
            }
        }
    }    
}
