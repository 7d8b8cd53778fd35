/*
 * Drives a suspicion indicator over a set of NPCs: one eye prefab instance per NPC, each carrying
 * a highlight that outlines that NPC. Start spawns the eyes hidden and deactivates this object.
 * Each OnActionExecuted call toggles the object, and the new state decides the animation. Turning
 * on fades the outline in, pops the eyes in and fills them; turning off fades the outline out and
 * shrinks the eyes away. The eye list and highlight list are filled together, one entry per NPC.
 */
using System.Collections.Generic;
using GodspearP.GTween;
using HighlightPlus;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.UI
{
    public class SuspicionUIManager : MonoBehaviour
    {
    
        [SerializeField]
        private float _timeToFillUpEye = 1f;
    
        [SerializeField]
        private float _timeToFadeInOutline = 1f;
    
        [SerializeField]
        private float _timeToFadeOutOutline = 1f;

        [SerializeField]
        private float _outlineThickness = 1f;
    
        [SerializeField]
        private float _timeToScaleEyeUp = 0.5f;
    
        [SerializeField]
        private float _timeToScaleEyeDown = 0.5f;
    
        /// <summary>
        /// True starts the eye fill only after the scale-up completes; false runs the fill
        /// alongside the scale-up.
        /// </summary>
        [SerializeField]
        private bool _FinishScaleBeforeFillingEye = true;
    
        [FormerlySerializedAs("_customerBodies")]
        [SerializeField]
        private List<GameObject> _npcsToHighlight;
        
        [SerializeField]
        private GameObject _eyePrefab;

        private readonly List<GameObject> _instantiatedEyes = new();
        private readonly List<HighlightEffect> _customerHighlightEffects = new();

        private void Start()
        {
            foreach (GameObject customer in _npcsToHighlight)
            {
                // Parented to the NPC, so the eye follows it.
                GameObject instantiatedEye = Instantiate(_eyePrefab, customer.transform);
                _instantiatedEyes.Add(instantiatedEye);
            
                HighlightEffect customerHighlightEffect = instantiatedEye.GetComponentInChildren<HighlightEffect>();
                // The highlight component sits on the eye instance but outlines the NPC it is
                // parented to.
                customerHighlightEffect.SetTarget(customer.transform);
                _customerHighlightEffects.Add(customerHighlightEffect);
            
                _instantiatedEyes[^1].SetActive(false);
            }
        
            // Starts inactive, so the first OnActionExecuted call turns the indicator on.
            gameObject.SetActive(false);
            
            SetOutline(0);
        }

        private void EnableOutlineAndEye()
        {
            // Fill and scale start from zero so each pop-in begins empty and invisible.
            SetEyeFillAmount(0);
            foreach (GameObject instantiatedEye in _instantiatedEyes)
            {
            
                instantiatedEye.SetActive(true);
                instantiatedEye.transform.localScale = Vector3.zero;
            
                
            }

            LeanTween.value(0,_outlineThickness,_timeToFadeInOutline).setOnUpdate(SetOutline);
            // Ease-out-back overshoots slightly past full size before settling at 1.
            LeanTween.value(0, 1, _timeToScaleEyeUp).setOnUpdate((float scale) =>
            {
                foreach (GameObject instantiatedEye in _instantiatedEyes)
                {
                    instantiatedEye.transform.localScale = Vector3.one * scale;
                }
            }).setEaseOutBack().setOnComplete(() =>
            {
                if (_FinishScaleBeforeFillingEye)
                {
                    FillEyes();
                }
            });
            if (!_FinishScaleBeforeFillingEye) FillEyes();
        }

        private void DisableOutlineAndEye()
        {
            // The completion callback pins the width at exactly zero once the fade ends.
            LeanTween.value(_outlineThickness,0,_timeToFadeOutOutline).setOnUpdate(SetOutline).setOnComplete(()=>SetOutline(0));
        
            LeanTween.value(0, 1, _timeToScaleEyeDown).setOnUpdate((float scale) =>
            {
                foreach (GameObject instantiatedEye in _instantiatedEyes)
                {
                    // Scale is one minus the tween value, so the eyes shrink from full size toward
                    // zero.
                    instantiatedEye.transform.localScale = Vector3.one * (1 - scale);
                }
            }).setEaseOutBack().setOnComplete(()=> 
            {
                foreach (GameObject instantiatedEye in _instantiatedEyes)
                {
                    // Eyes are deactivated only when the shrink tween completes.
                    instantiatedEye.SetActive(false);
                }
            });
        }
        
        public void OnActionExecuted()
        {
            // From here on, activeSelf is the new state, and it chooses both the highlight flag
            // and which animation runs.
            gameObject.SetActive(!gameObject.activeSelf);
            foreach (HighlightEffect customerHighlightEffect in _customerHighlightEffects)
            {
                customerHighlightEffect.highlighted = gameObject.activeSelf;
                // Width is zeroed before the tweens take over; on the way in the fade-in then
                // grows it from zero.
                customerHighlightEffect.outlineWidth = 0;
                customerHighlightEffect.UpdateMaterialProperties();
            }

            if (gameObject.activeSelf)
            {
                EnableOutlineAndEye();
            }
            else 
            {
                DisableOutlineAndEye();
            }
        }

        private void SetOutline(float outlineThickness)
        {
            foreach (HighlightEffect highlightEffect in _customerHighlightEffects)
            {
                highlightEffect.outlineWidth = outlineThickness;
                highlightEffect.UpdateMaterialProperties();
            }
        }

        private void FillEyes()
        {
            LeanTween.value(0, 1, _timeToFillUpEye).setOnUpdate(SetEyeFillAmount);
        }

        /// <summary>
        /// Only Filled-type images in each eye are driven, so the prefab's other images are
        /// untouched. Inactive children are not found.
        /// </summary>
        private void SetEyeFillAmount(float fillAmount)
        {
            foreach (GameObject eye in _instantiatedEyes)
            {
                foreach (Image image in eye.GetComponentsInChildren<Image>())
                {
                    if (image.type == Image.Type.Filled)
                    {
                        image.fillAmount = fillAmount;
                    }
                }
            }
        }
    }
}
