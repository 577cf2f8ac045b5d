// Stand-in for UnityEngine.UI.InputField: editable text; the content type filters what is set, a change fires onValueChanged.
using System;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public ContentType contentType
        {
            get { return m_ContentType; }
            // The value is only stored here, while Unity's setter also derives character
            // validation, line type and keyboard type from it.
            set { m_ContentType = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        // As in Unity: number fields keep only the characters a number may have; onValueChanged
        // fires when the text changes.
        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value)
                    return;
                string v = (value ?? "").Replace("\0", "");
                // Only the two number types are filtered in this stub, while Unity also filters
                // text set on Alphanumeric, Pin, Name and EmailAddress fields.
                if (m_ContentType == ContentType.IntegerNumber || m_ContentType == ContentType.DecimalNumber)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (char c in v)
                        if (NumberCharFits(sb, c))
                            sb.Append(c);
                    v = sb.ToString();
                }
                if (m_Text == v)
                    return;
                m_Text = v;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        bool NumberCharFits(StringBuilder sb, char c)
        {
            if (c >= '0' && c <= '9')
                return true;
            if (c == '-' && sb.Length == 0)
                return true;
            if (c == '.' && m_ContentType == ContentType.DecimalNumber && sb.ToString().IndexOf('.') < 0)
                return true;
            return false;
        }
    }
}
