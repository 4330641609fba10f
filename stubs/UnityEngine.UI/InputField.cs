// Stand-in for UnityEngine.UI.InputField: setting text to a new value (each character through onValidateInput, where one is set) raises onValueChanged and shows it
// in textComponent. A click or ActivateInputField starts an edit; DeactivateInputField ends it and raises
// onEndEdit. No keyboard is read: the host program sets text.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        // Checks each character of a text set, as Unity's InputField does: one it answers '\0' to is dropped.
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        public OnValidateInput onValidateInput;

        private string m_Text = string.Empty;
        [SerializeField] private Text m_TextComponent;
        private bool m_AllowInput;
        private bool m_ReadOnly;
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        public bool readOnly
        {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_Text == newText)
                {
                    return;
                }
                if (onValidateInput != null)
                {
                    string set = newText;
                    newText = string.Empty;
                    foreach (char c in set)
                    {
                        char kept = onValidateInput(newText, newText.Length, c);
                        if (kept != '\0')
                        {
                            newText += kept;
                        }
                    }
                }
                m_Text = newText;
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = m_Text;
                }
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        protected void SelectAll()
        {
            // No caret or selection is kept, as no keyboard edits the text.
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            ActivateInputField();
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_AllowInput = true;
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }
    }
}
