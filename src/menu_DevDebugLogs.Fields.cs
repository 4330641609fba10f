using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The log list with its item prefab, the full message view, the filter buttons by log type, the
// menu that is open, and every message received since start.
public partial class menu_DevDebugLogs
{
    public partial class LogMessage
    {
        public string Condition;
        public string StackTrace;
        public LogType LogType;
    }

    private partial class FilterButton
    {
        [SerializeField]
        private Button m_Button;
        [SerializeField]
        private LogType m_LogType;
    }

    // A UI Text draws at most 65000 vertices, four to a character.
    private const int MAX_MESSAGE_SIZE = 65000 / 4;

    private static menu_DevDebugLogs Instance;
    private static List<LogMessage> s_LogsReceived;

    [SerializeField]
    private ScrollBox2 m_ScrollBox;
    [SerializeField]
    private GameObject m_ListItemPrefab;
    [SerializeField]
    private Text m_FullMessageText;
    [SerializeField]
    private GameObject m_FullMessageContainer;
    [SerializeField]
    private Button m_ClearFilterButton;
    [SerializeField]
    private FilterButton[] m_FilterButtons;

    private LogType? m_FilterType;
}
