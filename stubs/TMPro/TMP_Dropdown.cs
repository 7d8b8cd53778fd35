// Stand-in for TextMeshPro's TMP_Dropdown (working: the options list, the selected index kept within the
// options, onValueChanged raised on a change unless set without notifying, and the caption showing the
// selected option's text).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Clicking or submitting opens no list in this stub, unlike TextMeshPro's dropdown, which
    /// shows its options in a popup to choose from.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

            public List<OptionData> options
            {
                get => m_Options;
                set => m_Options = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options.options;
            set
            {
                m_Options.options = value;
                RefreshShownValue();
            }
        }

        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public DropdownEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.options.Add(new OptionData(option));
            }

            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Nothing happens for the same index or with no options; otherwise the index is clamped to the options.
        /// </summary>
        private void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0)
            {
                return;
            }

            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>
        /// Only the caption text is set in this stub; TextMeshPro's dropdown also sets the caption
        /// image from the selected option's sprite, which these options do not hold.
        /// </summary>
        private void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                m_CaptionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text ?? "" : "";
            }
        }
    }
}
