/*
 * Resets a timer on enable and adds frame time to it each Update. It sets two one-way flags: music
 * once the lead-in has passed, and test once the lead-in plus fade duration minus overlap has
 * passed.
 */
using UnityEngine;

public partial class AudioTestManager : MonoBehaviour
{
    private void OnEnable()
    {
        m_Timer = 0;
    }

    private void Update()
    {
        m_Timer += Time.deltaTime;
        float fadeOverOffset = m_Timer - m_LeadIn;
        if (!m_MusicFaded && fadeOverOffset > 0)
        {
            m_MusicFaded = true;
        }
        if (!m_TestFaded && fadeOverOffset > m_FadeDuration - m_Overlap)
        {
            m_TestFaded = true;
        }
    }
}
