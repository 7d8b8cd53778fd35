// Stand-in for GodspearP.UIElements' UIBar (working): a bar showing value/max on an optional fill image, raising
// SliderValueChanged with the new value on every SetValue.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GodspearP.UIElements
{
    public class UIBarEventArgs : EventArgs
    {
        public UIBarEventArgs(float value, float maxValue)
        {
            Value = value;
            MaxValue = maxValue;
        }

        public float Value { get; }

        public float MaxValue { get; }
    }

    public class UIBar : MonoBehaviour
    {
        [SerializeField] private Image _fillImage;

        public event EventHandler<UIBarEventArgs> SliderValueChanged;

        /// <summary>
        /// Shows value out of maxValue. isSilent marks a change that happened without the player seeing it; the
        /// bar is set at once either way.
        /// </summary>
        public void SetValue(float value, float maxValue, bool isSilent = false)
        {
            if (_fillImage != null)
            {
                _fillImage.fillAmount = maxValue <= 0f ? 0f : Mathf.Clamp01(value / maxValue);
            }

            SliderValueChanged?.Invoke(this, new UIBarEventArgs(value, maxValue));
        }
    }
}
