// Stand-in for UnityEngine.UI.Dropdown: a list of options and the chosen index; a change fires onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        // As in Unity, a value is ignored while there are no options, and is clamped to them.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                    return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        // The caption shows the chosen option's text.
        public void RefreshShownValue()
        {
            if (m_CaptionText == null)
                return;
            if (m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count)
                m_CaptionText.text = m_Options[m_Value].text ?? "";
            else
                m_CaptionText.text = "";
        }

        // The option list is never opened (nothing is drawn), so there is nothing to close.
        public void Hide()
        {
        }
    }
}
