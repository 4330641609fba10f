// Stand-in for UnityEngine.UI.Slider: its value is clamped to 0..1, and setting a new value raises
// onValueChanged. Nothing is drawn: fillRect is kept, not moved.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_MinValue = 0f;
        private float m_MaxValue = 1f;
        private float m_Value;
        private RectTransform m_FillRect;
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect
        {
            get { return m_FillRect; }
            set { m_FillRect = value; }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float newValue = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == newValue)
                {
                    return;
                }
                m_Value = newValue;
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }
}
