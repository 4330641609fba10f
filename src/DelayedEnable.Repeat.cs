/*
 * Each time this component is enabled, it hides the target and shows it again once the delay has
 * passed.
 */
using UnityEngine;

public partial class DelayedEnable : MonoBehaviour
{
    // -------------------------------------------------------------------------------------------------------------- //
    private void OnEnable()
    {
        m_PerformedEnable = false;
        m_Timer = 0.0f;

        if (m_Target != null)
        {
            m_Target.SetActive(false);
        }
    }

    // -------------------------------------------------------------------------------------------------------------- //
    private void Update()
    {
        if (!m_PerformedEnable)
        {
            m_Timer += Time.deltaTime;

            // The strict comparison means a zero delay still waits one frame; the flag keeps the
            // target from being activated again until the next OnEnable.
            if (m_Timer > m_Delay)
            {
                m_Target.SetActive(true);
                m_PerformedEnable = true;
            }
        }
    }
}
