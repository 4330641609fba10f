using UnityEngine;
using UnityEngine.UI;

// The event news panel's scene references and state: the countdown to the event's start or end, the
// go button, and the event schedule the news points to.
public partial class NewsMenuEvent
{
	[SerializeField] private Text m_TimerTitle;
	[SerializeField] private Text m_TimerText;
	[SerializeField] private GameObject m_GoButton;

	private string m_ScheduleID;
	private bool m_EventActive;
}
