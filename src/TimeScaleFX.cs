/*
 * Creates a temporary object that registers a time event with TimeScaleManager. After m_Delay, it
 * blends the scale each frame from 1 toward a target along a curve, and it ends the event once
 * delay plus duration has passed or when the object is destroyed.
 */
using Core;
using UnityEngine;

public partial class TimeScaleFX : MonoBehaviour
{
    public static void SpawnTimeScaleFX(float timeScale, float duration, bool affectAudio = false)
    {
        var fx = new GameObject(string.Format("TimeScaleFX({0:0.0#} for {1:0.0#})", timeScale, duration))
            .AddComponent<TimeScaleFX>();
        fx.m_TimeScale = timeScale;
        fx.m_Duration = duration;
        fx.m_affectAudio = affectAudio;
        // The object is destroyed after duration, and OnDestroy ends the time event even if the
        // timer has not reached delay plus duration.
        Destroy(fx.gameObject, duration);
    }
    void Start()
    {
        m_TimeEventHandle = TimeScaleManager.StartTimeEvent(1f, m_affectAudio);
    }
    void OnDestroy()
    {
        CleanUp();
    }

    void Update()
    {
        // Time.deltaTime is scaled, so a slowed time scale also slows this timer.
        m_Timer += Time.deltaTime;

        if (m_Timer > m_Delay)
        {
            // For example, a target of 0.2 and a curve value of 0.5 give 0.6. The floor of 0.05
            // stops time from reaching zero even when the target is 0.
            float timeScale = Mathf.Lerp(1.0f, m_TimeScale, CalculateLerpDelta());
            timeScale = Mathf.Max(timeScale, 0.05f);
            TimeScaleManager.UpdateTimeEvent(m_TimeEventHandle, timeScale, m_affectAudio);
        }

        if (m_Timer > (m_Delay + m_Duration))
        {
            CleanUp();
        }
    }

    private float CalculateLerpDelta()
    {
        return Mathf.Clamp01(m_TimeScaleCurve.Evaluate(
            (m_Timer - m_Delay) / m_Duration));
    }

    private void CleanUp()
    {
        if (TimeScaleManager.Get() != null)
        {
            TimeScaleManager.EndTimeEvent(m_TimeEventHandle);
        }

        // Disabling stops further Update calls, so the event is not updated after it has ended.
        this.enabled = false;
    }
}
