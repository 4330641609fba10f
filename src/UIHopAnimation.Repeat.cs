/*
 * Plays a hop on a UI element over m_Duration seconds of unscaled time. A hop curve lerps the
 * anchored position toward an offset. A scale curve lerps the scale toward m_SquashScale for
 * negative values and toward m_StretchScale for positive ones. The origin position and scale are
 * read once in Awake. With looping on, the idle timer restarts the hop once it passes m_LoopDelay.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public partial class UIHopAnimation : MonoBehaviour
{
	public void Hop()
	{
		m_IsAnimating = true;
		m_Timer = 0;
	}

	private void OnValidate()
	{
		m_HopCurve.keys[0].time = 0;
		m_HopCurve.keys[0].value = 0;
		m_HopCurve.keys[m_HopCurve.keys.Length - 1].time = 0;
		m_HopCurve.keys[m_HopCurve.keys.Length - 1].value = 0;

		m_ScaleCurve.keys[0].time = 0;
		m_ScaleCurve.keys[0].value = 0;
		m_ScaleCurve.keys[m_ScaleCurve.keys.Length - 1].time = 0;
		m_ScaleCurve.keys[m_ScaleCurve.keys.Length - 1].value = 0;
	}

	private void Awake()
	{
		m_RectTransform = GetComponent<RectTransform>();
		m_OriginPosition = m_RectTransform.anchoredPosition;
		m_OriginScale = m_RectTransform.localScale;
		m_IsAnimating = m_AnimateOnAwake;
	}

	private void Update()
	{
		if (!m_IsAnimating)
		{
			if (m_Loop)
			{
				m_Timer += Time.unscaledDeltaTime;
				if (m_Timer > m_LoopDelay)
				{
					Hop();	
				}
			}
			return;
		}
		m_Timer += Time.unscaledDeltaTime;
		// The frame that ends the hop is still drawn, with the timer just past m_Duration, so both
		// curves are evaluated slightly beyond 1.
		if (m_Timer > m_Duration)
			m_IsAnimating = false;

		float scaleFactor = m_HopCurve.Evaluate(m_Timer / m_Duration);
		m_RectTransform.anchoredPosition = Vector2.Lerp(m_OriginPosition, m_OriginPosition + m_HopOffset, scaleFactor);

		float animScaleFactor = m_ScaleCurve.Evaluate(m_Timer / m_Duration);
		if (animScaleFactor < 0)
			m_RectTransform.localScale = Vector3.Lerp(m_OriginScale, m_SquashScale, Mathf.Abs(animScaleFactor));
		else
			m_RectTransform.localScale = Vector3.Lerp(m_OriginScale, m_StretchScale, animScaleFactor);
	}
}
