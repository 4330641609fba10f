using UnityEngine;

// The fade test's timing: the lead-in before the music fades, the fade's length and how far the test
// sound's fade overlaps it.
public partial class AudioTestManager
{
	[SerializeField]
	private float m_LeadIn;
	[SerializeField]
	private float m_FadeDuration;
	[SerializeField]
	private float m_Overlap;

	private float m_Timer;
	private bool m_MusicFaded;
	private bool m_TestFaded;
}
