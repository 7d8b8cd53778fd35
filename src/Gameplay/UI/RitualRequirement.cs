/*
 * Displays one ritual ingredient requirement: its icon, optional name, and an amount label showing
 * either the required amount or current against required. Show activates the object and records
 * the current amount. From the second Show onward, a change in amount plays a negative animation,
 * or a positive animation with a sound. Disabling resets the animations and the shown flag, so the
 * next first Show after re-enabling plays nothing.
 */
using GodspearP.TweeningAnimations;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Utils;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.UI
{
    public class RitualRequirement : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        [SerializeField]
        private TMP_Text _amount;

        [SerializeField]
        private TMP_Text _name;
        
        [Tooltip("{0} = actual count, {1} = required count")]
        [SerializeField]
        private string _labelFormat = "{0}/{1}";
        
        [SerializeField] private RectTransform _parentLayoutGroup;

        /// <summary>
        /// If true, the amount will purely display the Required amount, else it will display the current count against the required amount:
        /// E.g.: If 10 hearts are required, the label may say
        ///  1/10     if _useFixedConfig is false
        ///  10       if _useFixedConfig is true
        /// </summary>
        [SerializeField]
        private bool _useFixedConfig;

        public int ItemIndex { get; set; } = -1;

        [SerializeField]
        private AnimationSequence _positiveChangeAnimation;
    
        [SerializeField]
        private AnimationSequence _negativeChangeAnimation;

        /// <summary>
        /// Amount seen at the previous Show; the next Show compares against it to pick an
        /// animation.
        /// </summary>
        private int _lastCount;

        /// <summary>
        /// False until the first Show after the object is enabled. That first Show sets a baseline
        /// instead of animating.
        /// </summary>
        private bool _hasBeenShown;
        
        private bool _animationsInitialized;

        [SerializeField] private StudioEventEmitter _ingredientAddedSFX;
        
        private void Awake()
        {
            InitializeAnimations();
        }

        /// <summary>
        /// Runs once, whether reached from Awake or from Show. Show can run on an inactive object
        /// before Awake has happened.
        /// </summary>
        private void InitializeAnimations()
        {
            if (_animationsInitialized)
            {
                return;
            }

            _negativeChangeAnimation?.InitialSetup(gameObject, this);
            _positiveChangeAnimation?.InitialSetup(gameObject, this);
            _animationsInitialized = true;
        }

        private void OnDisable()
        {
            // Resetting happens only after setup has run, since the sequences are not set up
            // before then.
            if (_animationsInitialized)
            {
                _negativeChangeAnimation?.Reset();
                _positiveChangeAnimation?.Reset();
            }
            _hasBeenShown = false;
        }
    
        public void Show(RitualItem requirement, RitualItem currentCount)
        {
            InitializeAnimations();

            _image.sprite = requirement.ItemData.Icon;

            if (_name != null)
            {
                _name.text = requirement.ItemData.Name;
            }
            
            if (_useFixedConfig && _amount != null)
            {
                _amount.text = requirement.Amount.ToString();
            }
            else if (_amount != null)
            {
                _amount.text = string.Format(_labelFormat, currentCount.Amount, requirement.Amount);
            }
            
            bool shouldNotPlayAnimations = !_hasBeenShown;

            // On the first activation this triggers Awake, whose InitializeAnimations call returns
            // early because setup already ran above.
            gameObject.SetActive(true);
        
            if (!shouldNotPlayAnimations)
            {
                PlayAnimations(currentCount);
            }

            // Recorded on the first Show as well, so later calls have a value to compare against.
            _lastCount = currentCount.Amount;
            _hasBeenShown = true;
        }

        private void PlayAnimations(RitualItem currentCount)
        {
            // Example: last 3, now 5 plays the sound and the positive animation; last 3, now 2
            // plays the negative one; equal amounts play nothing.
            if (_lastCount == currentCount.Amount)
            {
                return;
            }

            // Both sequences are reset first, so a change arriving mid-animation restarts from a
            // clean state.
            _negativeChangeAnimation?.Reset();
            _positiveChangeAnimation?.Reset();

            if (_lastCount > currentCount.Amount)
            {
                _negativeChangeAnimation?.Animate();
            }
            else
            {
                _ingredientAddedSFX?.Play();
                _positiveChangeAnimation?.Animate();
            }

            if (_parentLayoutGroup != null)
            {
                // The layout is rebuilt only when an animation was started, since the early return
                // above skips it otherwise.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_parentLayoutGroup);
            }
        }
    }
}
