/*
 * Shows or hides the AppearableElement on this object from the grill's fuel events. The latest
 * burning and empty flags are cached so that either event recomputes visibility from both. Nothing
 * changes until the first event arrives.
 */
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    [RequireComponent(typeof(AppearableElement))]
    public class GrillFuelBarHudVisibilitySetter : MonoBehaviour
    {
        private AppearableElement _element;
        
        /// <summary>
        /// Both flags start false and only change through the handlers below.
        /// </summary>
        private bool _isBurning;
        private bool _isEmpty;

        private void Awake()
        {
            _element = GetComponent<AppearableElement>();
            
            if (GameManager.Grill != null)
            {
                GameManager.Grill.Fuel.IsBurningChanged += Fuel_IsBurningChanged;
                GameManager.Grill.Fuel.IsEmptyChanged += Fuel_IsEmptyChanged;
            }
        }

        private void OnDestroy()
        {
            if (GameManager.Grill != null)
            {
                GameManager.Grill.Fuel.IsBurningChanged -= Fuel_IsBurningChanged;
                GameManager.Grill.Fuel.IsEmptyChanged -= Fuel_IsEmptyChanged;
            }
        }
        
        private void Fuel_IsBurningChanged(GrillBurningChangedArgs args)
        {
            _isBurning = args.IsBurning;
            UpdateVisibility();
        }

        private void Fuel_IsEmptyChanged(GrillEmptyChangedArgs args)
        {
            _isEmpty = args.CurrentEmptyState;
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // The bar is visible only while the grill is burning and not empty; either condition
            // alone hides it.
            if (_isEmpty || !_isBurning)
            {
                _element.Disappear();
            }
            else
            {
                _element.Appear();
            }
        }
    }
}
