/*
 * Animates this object's Image fill from 0 up to the target Image's current fill over m_Duration
 * seconds after PlayEvent is called. Update advances a timer and sets the fill from the elapsed
 * fraction of the duration. The target's fill is read every frame, so the animation follows any
 * change to it while running.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIAnimateToMatchFill : MonoBehaviour
{
    [SerializeField]
    private Image m_Target;
    private Image m_Image;
    private bool m_Playing = false;
    private float m_Timer = 0;
    [SerializeField]
    private float m_Duration = 1;
    
    public void PlayEvent()
    {
        m_Playing = true;
        m_Timer = 0;

        SetFill(0);
    }

    private void SetFill(float delta)
    {
        if (m_Target == null)
        {
            return;
        }

        if (m_Image == null)
        {
            m_Image = GetComponent<Image>();
        }

        if (m_Image == null)
        {
            return;
        }

        // Lerp clamps the fraction to [0, 1]. A final frame that overshoots the duration, such as
        // 1.02 / 1, still sets exactly the target's fill.
        m_Image.fillAmount = Mathf.Lerp(0, m_Target.fillAmount, delta);
    }

    private void Update()
    {
        if (!m_Playing)
        {
            return;
        }

        m_Timer += Time.deltaTime;
        SetFill(m_Timer / m_Duration);

        // Playing stops only after a frame has already been drawn at full fill, because the fill
        // is set before this check.
        if (m_Timer > m_Duration)
        {
            m_Playing = false;
        }
    }
}
