/*
 * Loops a fade back and forth: Start runs the forward fade, builds its reverse, and gives both a
 * completion listener that calls LoopPulse. LoopPulse flips m_Reverse and starts the other fade,
 * so the two alternate without end.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public partial class Pulse : MonoBehaviour
{
    private void Start()
    {
        m_FadeDetails.onComplete.AddListener(() =>
        {
            LoopPulse();
        });

        m_FadeTarget.StartFade(m_FadeDetails);

        m_ReverseFadeDetails = m_FadeTarget.InstantiateReverseFade(m_FadeDetails);

        m_ReverseFadeDetails.onComplete.AddListener(() =>
        {
            LoopPulse();
        });
    }

    private void LoopPulse()
    {
        m_Reverse = !m_Reverse;

        if(m_Reverse)
        {
            m_FadeTarget.StartFade(m_ReverseFadeDetails);
        }
        else
        {
            m_FadeTarget.StartFade(m_FadeDetails);
        }
        
    }
}
