/*
 * Captures every message Unity logs from startup into a static list, newest first, and shows it in
 * a scrolling debug list that can be filtered by log type and opened in a detail panel.
 * InitializeOnLoad subscribes LogMessageReceived before any menu exists, so s_LogsReceived keeps
 * messages while the menu is closed. Each time the menu is enabled it rebuilds the scroll box from
 * that list, and it clears the scroll box when disabled. While the menu is active, new messages
 * also go straight to the top of the scroll box. Filtering stores the chosen LogType in
 * m_FilterType and has the scroll box re-run ScrollBoxFilter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_DevDebugLogs : GameMenu
{
    public partial class LogMessage : ScrollBox2DataSource
    {
        public LogMessage(string condition, string stackTrace, LogType logType)
        {
            this.Condition = condition;
            this.StackTrace = stackTrace;
            this.LogType = logType;
        }

        /// <summary>
        /// Tells the scroll box which list item type displays this data source.
        /// </summary>
        public System.Type ListItemType()
        {
            return typeof(LogMessageListItem);
        }
    }

    [System.Serializable]
    private partial class FilterButton
    {
        public FilterButton()
        {
            // New entries default to LogType.Log until another type is set on them.
            m_LogType = LogType.Log;
        }

        public Button Button
        {
            get
            {
                return this.m_Button;
            }
        }

        public LogType LogType
        {
            get
            {
                return this.m_LogType;
            }
        }
    }

    /// <summary>
    /// Runs at load, so messages are captured before the menu is ever opened.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void InitializeOnLoad()
    {
        s_LogsReceived = new List<LogMessage>();
        Application.logMessageReceived += LogMessageReceived;
    }

    private static void LogMessageReceived(string condition, string stackTrace, LogType type)
    {
        LogMessage logMessage = new LogMessage(condition, stackTrace, type);
        // Inserting at index 0 keeps the newest message first, the same order AddMessage uses in
        // the scroll box.
        s_LogsReceived.Insert(0, logMessage);
        // When the menu is closed, only the static list is updated, and OnEnable picks the message
        // up later.
        if (Instance != null && Instance.isActiveAndEnabled)
        {
            Instance.AddMessage(logMessage);
        }
    }

    public static string GetLogMessageText(LogMessage message)
    {
        // A condition "A" with stack "B" gives "A\nB". Text longer than MAX_MESSAGE_SIZE is cut to
        // that many characters, and then the marker is appended, so the result can exceed the
        // limit by the marker's length.
        string text = string.Format("{0}\n{1}", message.Condition, message.StackTrace);
        if (text.Length > MAX_MESSAGE_SIZE)
        {
            text = text.Substring(0, MAX_MESSAGE_SIZE) + "\n...\n<truncated>";
        }

        return text;
    }

    private void Awake()
    {
        Instance = this;
        m_FullMessageContainer.SetActive(false);
        m_ClearFilterButton.onClick.AddListener(OnClearFilterButtonClicked);
        var length = m_FilterButtons.Length;
        for (var i = 0; i < length; i++)
        {
            // The value is copied into a local declared inside the loop so each lambda captures
            // its own LogType; capturing i would give every button the final index.
            var logType = m_FilterButtons[i].LogType;
            m_FilterButtons[i].Button.onClick.AddListener(()=>OnApplyFilterButtonClicked(logType));
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The template is active only during AddItems and is hidden again afterwards, so it never
        // shows in the menu.
        m_ListItemPrefab.SetActive(true);
        m_ScrollBox.AddItems<LogMessage>(s_LogsReceived, m_ListItemPrefab, false);
        m_ListItemPrefab.SetActive(false);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Clearing here pairs with the full reload in OnEnable, so entries are not duplicated
        // across open and close cycles.
        m_ScrollBox.Clear();
    }

    private void AddMessage(LogMessage message)
    {
        m_ScrollBox.Insert<LogMessage>(0, message, m_ListItemPrefab);
    }

    private void OnClearFilterButtonClicked()
    {
        // A null filter makes ScrollBoxFilter pass every item.
        m_FilterType = null;
        m_ScrollBox.ClearFilter();
    }

    private void OnApplyFilterButtonClicked(LogType logtype)
    {
        m_FilterType = logtype;
        m_ScrollBox.ApplyFilter(ScrollBoxFilter);
    }
    private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
    {
        if (!m_FilterType.HasValue)
        {
            return true;
        }

        // Sources that are not LogMessage are hidden while a filter is set.
        var logMessage = dataSource as LogMessage;
        if (logMessage == null)
        {
            return false;
        }

        return logMessage.LogType == m_FilterType.Value;
    }

    public void ShowFullMessage(LogMessage message)
    {
        m_FullMessageText.text = GetLogMessageText(message);

        // Error, Assert and Exception show red, Warning yellow and Log white; any other value
        // keeps the previous colour.
        switch (message.LogType)
        {
            case LogType.Error:
            case LogType.Assert:
            case LogType.Exception:
                m_FullMessageText.color = Color.red;
                break;
            case LogType.Warning:
                m_FullMessageText.color = Color.yellow;
                break;
            case LogType.Log:
                m_FullMessageText.color = Color.white;
                break;
            default:
                break;
        }

        m_FullMessageContainer.SetActive(true);
    }
}
