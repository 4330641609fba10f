/*
 * Animates alpha and scale of UI elements from curves driven by a shared timer. The timer restarts
 * at zero each time this component is enabled. Each handler shifts the time by its own delay and
 * applies a curve only while OnCurve accepts that time.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class UIAnimatorTest : MonoBehaviour
{
    [System.Serializable]
    public partial class UIAnimationHandler
    {
        public UIAnimationHandler()
        {
            m_AlphaCurve = new AnimationCurve();
            m_ScaleXCurve = new AnimationCurve();
            m_ScaleYCurve = new AnimationCurve();
        }

        public void Update(float timer)
        {
            // timer is passed by value, so subtracting the delay affects only this handler.
            timer -= m_Delay;
            if (OnCurve(m_AlphaCurve, timer))
            {
                if (m_Outline != null)
                {
                    // Only alpha comes from the curve. The existing RGB of the outline, text and
                    // image is kept.
                    m_Outline.effectColor = new Color(m_Outline.effectColor.r, m_Outline.effectColor.g, m_Outline.effectColor.b, m_AlphaCurve.Evaluate(timer));
                }

                if (m_Text != null)
                {
                    m_Text.color = new Color(m_Text.color.r, m_Text.color.g, m_Text.color.b, m_AlphaCurve.Evaluate(timer));
                }

                if (m_Image != null)
                {
                    m_Image.color = new Color(m_Image.color.r, m_Image.color.g, m_Image.color.b, m_AlphaCurve.Evaluate(timer));
                }
            }

            if (m_RectTransform != null)
            {
                // X and Y are driven by separate curves, and Z is left as it was.
                Vector3 curScale = m_RectTransform.localScale;
                if (OnCurve(m_ScaleXCurve, timer))
                {
                    curScale.x = m_ScaleXCurve.Evaluate(timer);
                }

                if (OnCurve(m_ScaleYCurve, timer))
                {
                    curScale.y = m_ScaleYCurve.Evaluate(timer);
                }

                m_RectTransform.localScale = curScale;
            }
        }

        public bool OnCurve(AnimationCurve curve, float time)
        {
            // A curve with no keys never applies.
            if (curve == null || curve.keys.Length < 1)
            {
                return false;
            }

            if (time < curve.keys[0].time)
            {
                return false;
            }

            // Past the last key, the curve still applies on the first frame that crosses it, so
            // its end value is set once. For example, with the last key at 1.0 and deltaTime 0.02,
            // a time of 1.01 passes (0.99 is not past 1.0), but 1.05 fails.
            if (time - Time.deltaTime > curve.keys[curve.keys.Length - 1].time && time > curve.keys[curve.keys.Length - 1].time)
            {
                return false;
            }

            return true;
        }
    }

    private void OnEnable()
    {
        // Resetting here replays every handler from the start on each enable.
        m_Timer = 0.0f;
    }


    // Update is called once per frame
    void Update()
    {
        m_Timer += Time.deltaTime;

        foreach (UIAnimationHandler handler in m_AnimationHandlers)
        {
            handler.Update(m_Timer);
        }
    }
}
