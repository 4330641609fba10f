using UnityEngine;
using UnityEngine.UI;

// The rising text: its label, how fast it rises and speeds up, how long it lives, and its fade.
public partial class ScrollingText
{
	public Text m_text;
	public float m_speed;
	public float m_acceleration;

	private float lifeTime;
	private float m_timePassed;
	private float m_textAlpha = 1f;
}
