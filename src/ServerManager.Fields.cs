using System;
using System.Collections.Generic;

// ServerManager's fields (the methods are in ServerManager.cs).
public partial class ServerManager
{
    public partial class AddItemObj
    {
        public int itemID;
        public int quantity;
    }

    // One daily goal's progress, as quest.setProgress sends it.
    public partial class GoalProgressObj
    {
        public int userQuestDailyID;
        public float progress;
    }

    // Headers sent with each message: the session that the login response gave.
    private Dictionary<string, string> wwwHeaders;

    // Flood check: at most m_MaxMessageCount messages in m_MessageTimer seconds (the game data's
    // "maxMessagesInABlock" and "minMessageBlockTime" replace these). Each slot holds a send time.
    private bool m_Inited;
    private int m_MessageTimer = 1;
    private int m_MaxMessageCount = 10;
    private UInt64[] m_ServerMessages;

    // The last focus state the app reported, and the server time when it went to the background.
    private bool isFocused;
    private long? m_LostFocusTimestamp;

    // Set once CheckCountry has an answer (or gave up).
    private bool m_CountryCodeSet;

    // -1 once the answer to the last message came.
    private float callTimer = -1;

    // Applies each successful response to the player's state and hands it to the callers.
    private ServerResponder m_serverResponder = new ServerResponder();
}
