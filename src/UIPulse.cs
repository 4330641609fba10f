/*
 * Pulses an Image's alpha in a triangle wave with a 1.25 s period, or a non-zero override:
 * m_AlphaMax at each period's start and end, m_AlphaMin halfway.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public partial class UIPulse : MonoBehaviour 
{
	static float PULSE_PERIOD = 1.25f;

	void Start () 
	{
		m_Image = GetComponent<Image>();
	}
	
	void LateUpdate () 
	{
		float pulsePeriod = (overridePulsePeriod != 0.0f) ? overridePulsePeriod : PULSE_PERIOD;
		m_Timer = Util.Mod(m_Timer + Time.deltaTime, pulsePeriod); 
		float halfPeriod = pulsePeriod * 0.5f;
		float alphaScale = Mathf.Abs(m_Timer - halfPeriod) / halfPeriod;

		UITintable.SetBaseColor(m_Image, m_Image.color.NewColor(Mathf.Lerp(m_AlphaMin, m_AlphaMax, alphaScale)));
	}
}
