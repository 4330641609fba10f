using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// A skill button's icon and unusable cover, and how it takes a press: it shrinks to the pressed
// scale while held, a release counts as a click (when the skill can be used), and holding past the
// press duration counts as a long press instead (which works on an unusable skill too, to explain
// why it cannot be used).
public partial class SkillButtonBehavior : IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public SpriteSwapper mSprite;
    public SkillUnuseablePanel m_SkillUnuseablePanel;

    private readonly UnityEvent m_OnClick = new UnityEvent();
    private readonly UnityEvent m_OnLongPress = new UnityEvent();
    private float m_PressDuration;
    private float m_PressedScale = 1f;
    private bool m_Interactable = true;
    private bool m_Pressed;
    private bool m_LongPressed;
    private float m_PressTimer;
    private Vector3 m_ReleasedScale = Vector3.one;

    public bool interactable
    {
        get { return mButton != null ? mButton.interactable : m_Interactable; }
        set
        {
            m_Interactable = value;
            if (mButton != null)
            {
                mButton.interactable = value;
            }
        }
    }

    public void SetPressDuration(float duration)
    {
        m_PressDuration = duration;
    }

    public void SetPressedScale(float scale)
    {
        m_PressedScale = scale;
    }

    public void AddListener_onClick(UnityAction action)
    {
        m_OnClick.AddListener(action);
    }

    public void AddListener_onLongPress(UnityAction action)
    {
        m_OnLongPress.AddListener(action);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_Pressed = true;
        m_LongPressed = false;
        m_PressTimer = 0f;
        m_ReleasedScale = transform.localScale;
        transform.localScale = m_ReleasedScale * m_PressedScale;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!m_Pressed)
        {
            return;
        }
        Release();
        if (!m_LongPressed && interactable)
        {
            m_OnClick.Invoke();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (m_Pressed)
        {
            Release();
        }
    }

    private void Update()
    {
        if (!m_Pressed || m_LongPressed)
        {
            return;
        }
        m_PressTimer += Time.unscaledDeltaTime;
        if (m_PressTimer >= m_PressDuration)
        {
            m_LongPressed = true;
            m_OnLongPress.Invoke();
        }
    }

    private void Release()
    {
        m_Pressed = false;
        transform.localScale = m_ReleasedScale;
    }
}
