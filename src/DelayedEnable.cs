/*
 * Hides m_Target whenever this component is enabled, then reactivates it once accumulated frame
 * time exceeds m_Delay. Re-enabling the component restarts the wait.
 */
using UnityEngine;

public class DelayedEnable : MonoBehaviour
{
    public GameObject m_Target;

    public float m_Delay;

    private bool m_PerformedEnable;

    private float m_Timer;

    public DelayedEnable()
    {
    }

    private void OnEnable()
    {
        this.m_PerformedEnable = false;
        this.m_Timer = 0f;
        if (this.m_Target != null)
        {
            this.m_Target.SetActive(false);
        }
    }

    private void Update()
    {
        if (!this.m_PerformedEnable)
        {
            this.m_Timer += Time.deltaTime;
            // Strict comparison: with m_Delay 0, the target appears on the first Update whose
            // deltaTime is positive.
            if (this.m_Timer > this.m_Delay)
            {
                if (this.m_Target != null)
                {
                    this.m_Target.SetActive(true);
                }
                // Latched so timing stops until OnEnable resets it.
                this.m_PerformedEnable = true;
            }
        }
    }
}
