/*
 * Plays a hop on a RectTransform over m_Duration seconds of unscaled time. m_HopCurve moves the
 * anchored position toward the origin plus m_HopOffset, and m_ScaleCurve squashes or stretches the
 * scale. When m_Loop is set, another hop starts once m_LoopDelay has passed. Awake captures the
 * origin position and scale, so the element returns to them only if both curves end at 0.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public partial class UIHopAnimation : MonoBehaviour
{
	public bool m_Loop = true;
	public bool m_AnimateOnAwake = true;
	public float m_LoopDelay = 0;
	public float m_Duration = 1f;

	public Vector2 m_HopOffset = Vector3.zero;
	public Vector3 m_SquashScale = Vector3.one;
	public Vector3 m_StretchScale = Vector3.one;

	public AnimationCurve m_HopCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
	public AnimationCurve m_ScaleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));

	RectTransform m_RectTransform;
	Vector2 m_OriginPosition = Vector3.zero;
	Vector3 m_OriginScale = Vector3.one;
	float m_Timer;

	/// <summary>
	/// Awake overwrites this with m_AnimateOnAwake.
	/// </summary>
	bool m_IsAnimating = true;

	public void Hop()
	{
		m_IsAnimating = true;
		// One timer serves both the hop and the wait before the next loop.
		m_Timer = 0;
	}

	void OnValidate()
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

	void Awake()
	{
		m_RectTransform = GetComponent<RectTransform>();
		m_OriginPosition = m_RectTransform.anchoredPosition;
		m_OriginScale = m_RectTransform.localScale;

		m_IsAnimating = m_AnimateOnAwake;
	}

	void Update()
	{
		if(!m_IsAnimating)
		{
			if(m_Loop)
			{
				m_Timer += Time.unscaledDeltaTime;
				// The timer isn't reset when a hop ends, so the delay counts from the hop's start:
				// with duration 1 and delay 1.5, the next hop begins 0.5 s after the last ends.
				if(m_Timer > m_LoopDelay)
				{
					Hop();
				}
			}
			return;
		}

		m_Timer += Time.unscaledDeltaTime;

		// This frame still applies the pose at t slightly over 1.
		if(m_Timer > m_Duration)
		{
			m_IsAnimating = false;
		}

		float hopValue = m_HopCurve.Evaluate(m_Timer / m_Duration);
		m_RectTransform.anchoredPosition = Vector2.Lerp(m_OriginPosition, m_OriginPosition + m_HopOffset, hopValue);

		float scaleValue = m_ScaleCurve.Evaluate(m_Timer / m_Duration);

		// Negative values lerp toward m_SquashScale and positive ones toward m_StretchScale, both
		// by magnitude: a value of -0.5 gives halfway to squash.
		if(scaleValue < 0)
		{
			m_RectTransform.localScale = Vector3.Lerp(m_OriginScale, m_SquashScale, Mathf.Abs(scaleValue));
		}
		else
		{
			m_RectTransform.localScale = Vector3.Lerp(m_OriginScale, m_StretchScale, scaleValue);
		}
	}
}
