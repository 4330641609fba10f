using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Core.UI
{
    /// <summary>
    /// The game's button: a press released within MAX_CLICK_DURATION is a click (it toggles
    /// selected when m_ToggleOnClick is set, then calls onClick); a press held that long calls
    /// onHold instead. Nothing fires while not interactable.
    /// </summary>
    public class ButtonBehaviour : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public const float MAX_CLICK_DURATION = 0.5f;

        public UnityEvent onClick = new UnityEvent();
        public UnityEvent onHold = new UnityEvent();
        public bool interactable = true;
        public bool selected;
        public bool m_ToggleOnClick;

        private bool m_Pressed;
        private bool m_HoldFired;
        private float m_PressTime;

        public void AddListener_onClick(UnityAction action)
        {
            onClick.AddListener(action);
        }

        // Acts as a click made by code.
        public void FakePress()
        {
            Click();
        }

        // A tap made by code (the tutorial's), the same as a click.
        public void OnTapped()
        {
            Click();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }
            m_Pressed = true;
            m_HoldFired = false;
            m_PressTime = Time.unscaledTime;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!m_Pressed)
            {
                return;
            }
            m_Pressed = false;
            if (!m_HoldFired && Time.unscaledTime - m_PressTime < MAX_CLICK_DURATION)
            {
                Click();
            }
        }

        // Sliding off the button cancels the press.
        public void OnPointerExit(PointerEventData eventData)
        {
            m_Pressed = false;
        }

        private void Update()
        {
            if (m_Pressed && !m_HoldFired && interactable && Time.unscaledTime - m_PressTime >= MAX_CLICK_DURATION)
            {
                m_HoldFired = true;
                onHold.Invoke();
            }
        }

        private void Click()
        {
            if (!interactable)
            {
                return;
            }
            if (m_ToggleOnClick)
            {
                selected = !selected;
            }
            onClick.Invoke();
        }
    }
}
