using UnityEngine;
using UnityEngine.UI;

// The image whose alpha pulses between the two bounds, the period when it is not the default one,
// and the time into the pulse.
public partial class UIPulse
{
	[SerializeField]
	private float m_AlphaMin;
	[SerializeField]
	private float m_AlphaMax;
	public float overridePulsePeriod;

	private Image m_Image;
	private float m_Timer;
}
