/*
 * Shows a scroll list row for one log message, with the text coloured by severity. Clicking the
 * row asks the enclosing log menu to show the full message.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class LogMessageListItem : MonoBehaviour, ScrollBox2ListItem<menu_DevDebugLogs.LogMessage>, ScrollBox2ListItem
{
	[SerializeField]
	private Button m_Button;

	[SerializeField]
	private Text m_MessageText;

	private menu_DevDebugLogs.LogMessage m_LogMessage;

	private void Awake()
	{
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(menu_DevDebugLogs.LogMessage data)
	{
		m_LogMessage = data;
		m_MessageText.text = menu_DevDebugLogs.GetLogMessageText(m_LogMessage);
		// All five LogType values are covered: errors, exceptions and asserts share red.
		switch (m_LogMessage.LogType)
		{
		case LogType.Error:
		case LogType.Exception:
		case LogType.Assert:
			m_MessageText.color = Color.red;
			break;
		case LogType.Warning:
			m_MessageText.color = Color.yellow;
			break;
		case LogType.Log:
			m_MessageText.color = Color.white;
			break;
		}
	}

	private void OnButtonClicked()
	{
		// The parent hierarchy is searched on each click, so the row must sit under a
		// menu_DevDebugLogs.
		GetComponentInParent<menu_DevDebugLogs>().ShowFullMessage(m_LogMessage);
	}
}
