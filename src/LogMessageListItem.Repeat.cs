/*
 * Shows one captured debug log entry as coloured text and, when clicked, asks the enclosing debug
 * log menu to show that entry in full.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public partial class LogMessageListItem : MonoBehaviour, ScrollBox2ListItem {
    private void Awake() {
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(menu_DevDebugLogs.LogMessage data) {
        m_LogMessage = data;
        m_MessageText.text = menu_DevDebugLogs.GetLogMessageText(m_LogMessage);

        // Every LogType value sets a colour, so calling Setup again never leaves an earlier
        // entry's colour behind.
        switch (m_LogMessage.LogType) {
            case LogType.Error:
            case LogType.Assert:
            case LogType.Exception:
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

    //Dev- click to expand log (trace) event
    private void OnButtonClicked() {
        // The item must sit under a menu_DevDebugLogs object for this lookup to find the menu.
        GetComponentInParent<menu_DevDebugLogs>().ShowFullMessage(m_LogMessage);
    }
}
