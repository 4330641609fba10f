/*
 * Grows this Image's fill from zero up to the target Image's fill amount over m_Duration seconds
 * after PlayEvent, re-reading the target each frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public partial class UIAnimateToMatchFill : MonoBehaviour
{
	public void PlayEvent()
	{
		m_Playing = true;
		m_Timer = 0.0f;
		SetFill(0.0f);
	}

	void SetFill(float delta)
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

		// Mathf.Lerp clamps delta to 1, so the final frame, where the timer passes m_Duration,
		// lands exactly on the target's fill.
		m_Image.fillAmount = Mathf.Lerp(0.0f, m_Target.fillAmount, delta);
	}

	// Update is called once per frame
	void Update()
	{
		if (!m_Playing)
		{
			return;
		}

		m_Timer += Time.deltaTime;
		SetFill(m_Timer / m_Duration);

		if (m_Timer > m_Duration)
		{
			m_Playing = false;
		}
	}
}
