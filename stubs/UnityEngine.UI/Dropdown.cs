// Stand-in for UnityEngine.UI.Dropdown: keeps its options; setting value to a new index raises
// onValueChanged, and captionText shows the chosen option. No list is shown.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            private string m_Text;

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

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;
        private Text m_CaptionText;
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public Text captionText
        {
            get { return m_CaptionText; }
            set
            {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (m_Options.Count == 0)
                {
                    return;
                }
                int newValue = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (m_Value == newValue)
                {
                    return;
                }
                m_Value = newValue;
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        private void RefreshShownValue()
        {
            if (m_CaptionText == null)
            {
                return;
            }
            m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? string.Empty : string.Empty;
        }
    }
}
