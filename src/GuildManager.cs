using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ServerObjects;
using Newtonsoft.Json;
using System;
using System.Linq;

public class GuildManager : Singleton<GuildManager>
{
    #region Vars
    private int m_LastSeen = -1;
    private const long KMinimumRefreshDelay = 45;
    private const long KFallbackRefreshDelay = 300;
    private float m_UpdateDelay;
    private bool m_RefreshedChat = false;
    private bool m_LeadershipTransferAvailable = false;
    private bool m_GotMessages = false;
    private bool m_EndReached = false;

    public Dictionary<long, GuildActivityLog> m_GuildActivityLog = new Dictionary<long, GuildActivityLog>();
    public Dictionary<long, JoinRequest> m_JoinRequests = new Dictionary<long, JoinRequest>();
    public Dictionary<long, GuildChatMessage> m_Messages = new Dictionary<long, GuildChatMessage>();
    public Dictionary<long, DeveloperMessages> m_DeveloperMessages = new Dictionary<long, DeveloperMessages>();

    public class ChatEntry
    {
        public ChatType m_ChatType;
        public long m_ts;
        public long m_id;
        public int m_UserId = 0;
        public string messageId = null;
    }
    private List<ChatEntry> m_ChatStack = new List<ChatEntry>();
    private float m_RefreshTimer;
    private List<GuildUnopenedChest> m_GuildChests = new List<GuildUnopenedChest>();
    private ServerObj_Response m_CachedLocalGuildInfo = null;
    private float m_LocalGuildInfoRefreshTimer = 0.0f;
    private const float KLocalGuildInfoRefreshRateSeconds = 5.0f;
    #endregion

    #region GetInfo

    public bool IsLeadershipTransferAvailable()
    {
        return m_LeadershipTransferAvailable;
    }

    public void SetLeadershipTransfer(bool available)
    {
        m_LeadershipTransferAvailable = available;
    }

    public void Start()
    {
        m_UpdateDelay = KFallbackRefreshDelay;//start on the maximum until we see what our local guild info says

        //well it turns out you can understand your local team chat 45 seconds after it is said
        float timeAt = GSProperties.ByIdAsFloat("guild_activity_log_update_time");
        // The configured refresh interval is used only if it is above 45 seconds. Otherwise the
        // 300 second fallback stays in place.
        if (timeAt > KMinimumRefreshDelay)
        {
            m_UpdateDelay = timeAt;
        }
    }

    public bool GotMessages { get { return m_GotMessages; } }

    public void GetBasicGuildInfo(bool includeMembers = false, bool includeGifts = false)
    {
        Singleton<GuildManager>.Instance.GetLocalGuildInfo(true, includeMembers, true, includeGifts, true, (ServerObj_Response resp) =>
        {
            return;
        });
    }

    /// <summary>
    /// add the new messages to the chat list
    /// </summary>
    /// <param name="messages"></param>
    public void SetChatMessages(string[] messages)
    {
        for (int i = 0; i < messages.Length; i++)
        {
            GuildChatMessage chatMessage = null;
            if (messages[i] != null)
            {
                try
                {
                    chatMessage = JsonConvert.DeserializeObject<GuildChatMessage>(messages[i]);
                }
                catch (Exception e)
                {
                    Debug.LogError("<color=green>[GUILD]<-- </color> could not parse chat message: " + messages[i] + "\nerror: " + e);
                }
                //add message
                if (chatMessage != null)
                {
                    // Chat is keyed by msgNum and the first copy wins. Null or unparseable strings
                    // are skipped, and a parse error is only logged.
                    if (!m_Messages.ContainsKey(chatMessage.msgNum))
                    {
                        m_Messages.Add(chatMessage.msgNum, chatMessage);
                    }
                }
            }
        }
    }

    public void SetDevMessages(DeveloperMessages[] messages)
    {
        // Developer messages are replaced as a whole set on every call. A duplicate id within one
        // array makes Dictionary.Add throw.
        m_DeveloperMessages.Clear();
        for (int i = 0; i < messages.Length; i++)
        {
            m_DeveloperMessages.Add(messages[i].id, messages[i]);
        }
    }

    /// <summary>
    /// add the new join requests to the chat list
    /// </summary>
    /// <param name="requests"></param>
    public void SetJoinRequests(JoinRequest[] requests)
    {
        for (int i = 0; i < requests.Length; i++)
        {
            if (!m_JoinRequests.ContainsKey(requests[i].requestID))
            {
                m_JoinRequests.Add(requests[i].requestID, requests[i]);
            }
        }
    }

    public void RemoveJoinRequest(long requestId)
    {
        // The loop runs at most once in effect. The stack is rebuilt only when the id was actually
        // present, and an empty dictionary leaves the stack as it was.
        for (int i = 0; i < m_JoinRequests.Count; i++)
        {
            if (m_JoinRequests.ContainsKey(requestId))
            {
                m_JoinRequests.Remove(requestId);
                RebuildChatStack();
                break;
            }
        }
    }

    /// <summary>
    /// add the new activity logs to the chat list
    /// </summary>
    /// <param name="log"></param>
    public void SetActivityLogs(GuildActivityLog[] logs)
    {
        for (int i = 0; i < logs.Length; i++)
        {
            if (logs[i].vals == null)
            {
                logs[i].vals = new string[0];
            }

            GuildActivityLog log = InterpretActivityLogsVals(logs[i]);

            if (log != null)
            {
                if (!m_GuildActivityLog.ContainsKey(logs[i].id))
                {
                    //add log
                    m_GuildActivityLog.Add(logs[i].id, log);
                }
                else
                {
                    //actually, the discord boost is supposed to be live updated, which is different then all the other activity logs
                    //these are cached thru the lifetime of a given guild instance, however the guild manager does create a fresh instance on login
                    m_GuildActivityLog[logs[i].id] = log;
                }

            }
        }
    }

    public void AddPhaseLog(GuildActivityLog log)
    {
        // Removing first lets Add succeed when a phase log with the same id is replaced.
        if (m_GuildActivityLog.ContainsKey(log.id))
        {
            RemovePhaseLog(log);
        }
        m_GuildActivityLog.Add(log.id, log);
    }

    public void RemovePhaseLog(GuildActivityLog log)
    {
        if (m_GuildActivityLog.ContainsKey(log.id))
        {
            m_GuildActivityLog.Remove(log.id);
        }
    }

    /// <summary>
    /// take the logs we receive and turn them into human readable strings
    /// </summary>
    /// <param name="log"></param>
    /// <returns></returns>
    private GuildActivityLog InterpretActivityLogsVals(GuildActivityLog log)
    {
        // resultsLog is the same object as log, so the caller's array element is changed as well.
        GuildActivityLog resultsLog = log;
        if (!String.IsNullOrEmpty(log.userName))
        {
            resultsLog.userName = GuildChatObject.GetSafeName(log.userName);
        }
        // based on the activity type it gives us, we use a different format string
        switch ((ChatType)log.activityType)
        {
            case ChatType.userRankChanged:
                int oldRank;
                int newRank;
                // The vals for a rank change must hold at least four strings, with the old rank at
                // index 2 and the new rank at index 3. Any other shape drops the log by returning
                // null, and SetActivityLogs then skips it.
                if (log != null && log.vals.Length >= 4 && int.TryParse(log.vals[2], out oldRank) && int.TryParse(log.vals[3], out newRank))
                {
                    //case 5: this is the message "X has demoted Y to rank"
                    if (oldRank > newRank)
                    {
                        resultsLog.activityType = 25;
                    }
                    //case 6: this is the message "X has promoted Y to rank"
                    else
                    {
                        resultsLog.activityType = 24;
                    }
                    resultsLog.vals = new string[] { log.vals[1], menu_Guild.GetRankStringForRank((GuildRank)newRank) };
                }
                else
                {
                    return null;
                }
                break;
            case ChatType.guildGift:
                // Here the vals array is edited in place. A guildGift log whose vals is empty
                // throws IndexOutOfRange, because SetActivityLogs only replaces null with an empty
                // array.
                resultsLog.vals[0] = GSItem.ByNameId(log.vals[0]).localizedDisplayName;
                break;
            case ChatType.userDonated:
                // The donated order is reversed for the format string: index 2 comes first, then
                // index 1.
                resultsLog.vals = new string[] { log.vals[2], log.vals[1] };
                break;
            case ChatType.userKicked:
                //weirdly it matters what we call the invisible text as otherwise the unity ui auto re-enables it?!
                string bannedUserName = GuildChatObject.GetSafeName(log.vals.Length < 2 ? String.Empty : log.vals[1]);
                resultsLog.vals = new string[] { log.userName, bannedUserName };
                // A single space is used instead of an empty name so the name text stays hidden,
                // as the comment above describes.
                resultsLog.userName = " ";
                break;
            case ChatType.heroSummoned:
                GSCharacter character = GSCharacter.ByClassID(Convert.ToInt32(log.vals[0]));
                resultsLog.vals = new string[] { character.localizedRarityName, character.localizedDisplayName + " " + character.localizedName, "#" + ColorUtility.ToHtmlStringRGBA(character.rarityColor) };
                break;
            case ChatType.raidBoostPotion:
                GSItem boostItem = GSStaticData<GSItem>.ByID(log.vals[0]);
                resultsLog.vals = new string[]{log.vals[1], boostItem.localizedDisplayName};
                break;
            // default(ChatType) is the enum's zero value, and it shares the blank-name handling
            // with the titan entries.
            case default(ChatType):
            case ChatType.titanLevelUp:
            case ChatType.titanChanged:
                //weirdly it matters what we call the invisible text as otherwise the unity ui auto re-enables it?!
                resultsLog.userName = " ";
                break;
            default:
                if(resultsLog.vals == null)
                {
                    resultsLog.vals = new string[0];
                }
                break;
        }
        return resultsLog;
    }
    #endregion

    #region Chat
    /// <summary>
    /// go through all chat logs, join requests, and messages and them create a
    /// master list that we need to manage throughout play
    /// </summary>
    public void RebuildChatStack()
    {
        int oldStackSize = m_ChatStack.Count;
        m_ChatStack.Clear();
        m_GotMessages = true;
        //activity logs
        foreach (KeyValuePair<long, GuildActivityLog> pair in m_GuildActivityLog)
        {
            ChatEntry chatEntry = new ChatEntry();
            chatEntry.m_ChatType = (ChatType)pair.Value.activityType;
            chatEntry.m_id = pair.Key;
            chatEntry.m_ts = pair.Value.ts;
            chatEntry.m_UserId = pair.Value.userID;
            chatEntry.messageId = pair.Value.messageId;
            m_ChatStack.Add(chatEntry);
        }

        //developer messages
        foreach (KeyValuePair<long, DeveloperMessages> pair in m_DeveloperMessages)
        {
            ChatEntry chatEntry = new ChatEntry();
            chatEntry.m_ChatType = ChatType.devMessage;
            chatEntry.m_id = pair.Key;
            chatEntry.m_ts = pair.Value.ts;
            m_ChatStack.Add(chatEntry);
        }

        //chat
        foreach (KeyValuePair<long, GuildChatMessage> pair in m_Messages)
        {
            ChatEntry chatEntry = new ChatEntry();
            if (pair.Value.userID == BlitzHelper.currentUser.ID)
            {
                chatEntry.m_ChatType = ChatType.messageOwn;
            }
            else
            {
                chatEntry.m_ChatType = ChatType.messageOther;
            }
            chatEntry.m_id = pair.Key;
            chatEntry.m_ts = pair.Value.ts;
            chatEntry.m_UserId = pair.Value.userID;
            m_ChatStack.Add(chatEntry);
        }

        //join requests
        foreach (KeyValuePair<long, JoinRequest> pair in m_JoinRequests)
        {
            ChatEntry chatEntry = new ChatEntry();
            chatEntry.m_ChatType = ChatType.joinRequested;
            chatEntry.m_id = pair.Key;
            // Join requests carry an elapsed time, not a timestamp, so one is made by adding
            // elapsedTime seconds to the current UTC time and converting to seconds since the Unix epoch. For example,
            // elapsedTime -60 puts the request one minute before now on the same seconds scale,
            // which lets it sort among the server timestamps.
            chatEntry.m_ts = (long)(DateTime.UtcNow.AddSeconds(pair.Value.elapsedTime) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            chatEntry.m_UserId = pair.Value.userID;
            m_ChatStack.Add(chatEntry);
        }
        //worrisome that the stack may make the calls to say an info-bit is event triggered thru rather then
        //when it actually is going to show
        m_ChatStack.Sort((ChatEntry x, ChatEntry y) => { return x.m_ts.CompareTo(y.m_ts); });

        // This reads the key "LastSeenChat" through BlitzPlayerPrefs, while the ticker reads and
        // writes "LastChatSeenTime" through PlayerPrefs, so the two timestamps are tracked
        // separately. A non-numeric stored value makes Convert.ToInt64 throw.
        string lastSeenTime = BlitzPlayerPrefs.GetString("LastSeenChat","0");
        long userLastSeenTime = 0; //default to start over with new info

        if (!String.IsNullOrEmpty(lastSeenTime))
        {
            userLastSeenTime = Convert.ToInt64(lastSeenTime);
        }

        // When the stack grew and the ticker had reached the end, m_LastSeen is bumped here, but
        // the reset to -1 just below overwrites it, so only m_RefreshedChat survives from this
        // block.
        if (oldStackSize < m_ChatStack.Count)
        {
            m_RefreshedChat = true;
            if (m_EndReached)
            {
                m_EndReached = false;
                m_LastSeen++;
            }
        }

        int newMessages = 0;
        // Resetting to -1 makes the next ticker call scan from the oldest entry again. The scan
        // then stops at the first entry not older than the saved LastChatSeenTime.
        m_LastSeen = -1;
        for (int i = 0; i < m_ChatStack.Count; i++)
        {
            GSChatMessages messageSetting = GSChatMessages.ByChatTypeId(m_ChatStack[i].m_ChatType);
            //our ticker button uses the last seen time stamp 
            if (userLastSeenTime < m_ChatStack[i].m_ts
                && m_ChatStack[i].m_UserId > 0
                && m_ChatStack[i].m_UserId != BlitzHelper.currentUser.ID
                && messageSetting != null
                && messageSetting.alert)
            {
                newMessages++;
            }
        }

        if (newMessages > 0)
        {
            //clear first so we don't just see "1" but rather new number
            AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildChatMessage);
            AlertManager.Notify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, newMessages, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildChatMessage);

        }
    }

    public bool GetNextTickerMessage(Text name, Text rank, Text message, bool rolledBack = false)
    {
        if (m_ChatStack == null)
        {
            return false;
        }
        // A negative m_LastSeen combined with rolledBack means there is nothing earlier to return
        // to, so all three labels are hidden. An index greater than Count is also rejected here;
        // an index equal to Count is handled further down.
        if (m_ChatStack.Count == 0 || (m_LastSeen >= 0 && m_LastSeen > m_ChatStack.Count) || (m_LastSeen < 0 && rolledBack == true))
        {
            name.gameObject.SetActive(false);
            rank.gameObject.SetActive(false);
            message.gameObject.SetActive(false);
            return false;
        }
        GSChatMessages role = null;
        long userLastSeenTime = Convert.ToInt64(PlayerPrefs.GetString("LastChatSeenTime", "0"));
        bool show = false;
        bool nextMessageInStack = false;//annoyingly the entry in the list does not mean we should detect the numbers, filters on the item we check need to also be included
        bool foundGlobalChatMessage = false;
        int validMessageNewest = -1;
        //this needs to loop to let us skip things not in the ticker.  ie. you can get a guild event, but/
        //then get multiple guild activity logs that don't show, there can be a lot of them
        for (int i = m_LastSeen + 1; i < m_ChatStack.Count; i++)
        {
            role = GSChatMessages.ByChatTypeId(m_ChatStack[i].m_ChatType);
            if (role != null && role.inTicker && m_ChatStack[i].m_UserId != BlitzHelper.currentUser.ID)
            {
                //track the last message though, in case we go all the way and don't have anything new
                //need to track it across reboots, thus the player prefs saved
                validMessageNewest = i;

                if (!foundGlobalChatMessage)
                {
                    m_LastSeen = i;
                    show = true;
                }
                //as soon as the message is old then we can know all the new messages are up and can stop looping
                if (m_ChatStack[i].m_ts >= userLastSeenTime)
                {
                    if (foundGlobalChatMessage)
                    {
                        nextMessageInStack = true;
                        break;
                    }
                    else
                    {
                        foundGlobalChatMessage = true;
                    }
                }
            }
        }

        if (m_LastSeen >= m_ChatStack.Count)
        {
            Debug.LogWarning("GuildManager: Not sure how this happened but the last seen index is greater than the stacks count");
            //if the guard failed this really happens.  we will bail, and then go back and figure out
            //if we need to show this message otherwise it won't show until the local guild check occurs.
            if (m_ChatStack.Count > 0)
            {
                m_LastSeen = m_ChatStack.Count - 1;
            }
            else
            {
                name.gameObject.SetActive(false);
                rank.gameObject.SetActive(false);
                message.gameObject.SetActive(false);
                return false;
            }
        }
        //if we still have a negative index, that means we rolled off the end and don't have anything new to show, so instead show the latest old value
        if (m_LastSeen < 0)
        {
            if (validMessageNewest >= 0)
            {
                m_LastSeen = validMessageNewest;
                show = true;
            }
            //if we really don't have any messages, interpret that as seen latest and can clear the time stamp
            else
            {
                m_LastSeen = m_ChatStack.Count - 1;
                PlayerPrefs.SetString("LastChatSeenTime", "0");
            }
        }
        // When nothing new was found and the index was already at or past the scanned range, the
        // labels are left as they were and false is returned.
        if (show == false)
        {
            return false;
        }

        ChatEntry entry = m_ChatStack[m_LastSeen];
        name.gameObject.SetActive(true);
        message.gameObject.SetActive(true);
        //these seem semi-redundant however it is variations of look and feel based on the different types of messages 
        // the ones that are not saying what we have in the label are basically some topic or activity log type
        role = GSChatMessages.ByChatTypeId(entry.m_ChatType);
        GuildMember member = null;
        switch (entry.m_ChatType)
        {
            case ChatType.messageOther:
            case ChatType.messageOwn:
                // The dictionary indexers here throw KeyNotFoundException if the stack refers to
                // an id that was later removed. Because of this, callers that remove entries must
                // rebuild the stack.
                GuildChatMessage chatMessage = m_Messages[entry.m_id];
                string userName = chatMessage.username;
                member = BlitzHelper.currentUser.guild.GetGuildMemberByID(chatMessage.userID);
                //it is a user message but there is a string we want to show instead of your name replacement
                if (!string.IsNullOrEmpty(role.tickerLoc))
                {
                    userName = LocUtil.Localize(role.tickerLoc);
                }
                message.text = chatMessage.msg;
                name.text = GuildChatObject.GetSafeName(userName);
                break;
            case ChatType.joinRequested:
                JoinRequest request = m_JoinRequests[entry.m_id];
                name.text = request.username;
                message.text = LocUtil.Localize(role.tickerLoc);
                break;
            case ChatType.devMessage:
                DeveloperMessages devMsg = m_DeveloperMessages[entry.m_id];
                name.text = LocUtil.Localize(role.tickerLoc);
                message.text = LocUtil.Localize(devMsg.message);//this is always a generic "dev message"
                break;
            default:
                GuildActivityLog log = m_GuildActivityLog[entry.m_id];
                member = BlitzHelper.currentUser.guild.GetGuildMemberByID(log.userID);
                name.text = log.userName;
                message.text = LocUtil.Localize(role.tickerLoc, log.vals);
                break;
        }
        // The rank label is shown only for known guild members of Elder rank or above, and only
        // when the message type enables rank display.
        rank.gameObject.SetActive(member != null && role.rank && member.MemberRank >= GuildRank.Elder);
        if (rank.gameObject.activeSelf)
        {//I worry about the first line being a join and an overlay only happens for all chat after you get the minimum number above
            rank.text = menu_Guild.GetRankStringForRank(member.MemberRank);
        }
        // The shown entry's timestamp is saved so that after a restart the scan resumes from this
        // point. The return value is true only when another new message follows.
        PlayerPrefs.SetString("LastChatSeenTime", entry.m_ts.ToString());//the logs are already rolled into m_ChatEntry
        return nextMessageInStack;
    }

    public bool ChatRefreshed()
    {
        bool refreshed = m_RefreshedChat;
        m_RefreshedChat = false;
        return refreshed;
    }

    public List<ChatEntry> ChatStackSince(long id)
    {
        // An id of -1 returns the live list itself rather than a copy.
        if (id == -1)
        {
            return m_ChatStack;
        }

        //honestly could just use index, but seems safe:
        int index = 0;
        for (; index < m_ChatStack.Count; index++)
        {
            if (m_ChatStack[index].m_id == id)
            {
                //step one past that id
                index++;
                break;
            }
        }
        // The method returns null both when the id is the last entry and when the id is not found,
        // because a miss leaves index equal to Count.
        if (index < m_ChatStack.Count)
        {
            return m_ChatStack.GetRange(index, m_ChatStack.Count - index);
        }
        else
        {
            return null;
        }
    }

    public GuildActivityLog GetLog(long id)
    {
        //these should always be containted, sneaky generic hash blows-up if not
        return m_GuildActivityLog[id];
    }

    public JoinRequest GetRequests(long id)
    {
        //these should always be containted, sneaky generic hash blows-up if not
        return m_JoinRequests[id];
    }

    public GuildChatMessage GetMessage(long id)
    {
        //these should always be containted, sneaky generic hash blows-up if not
        return m_Messages[id];
    }

    public DeveloperMessages GetDeveloperMessages(long id)
    {
        //these should always be containted, sneaky generic hash blows-up if not
        return m_DeveloperMessages[id];
    }

    #endregion

    #region Chests
    /// <summary>
    /// set the chest info, serialized loot info
    /// </summary>
    /// <param name="count"></param>
    public void SetChests(GuildUnopenedChest[] chests)
    {
        m_GuildChests.Clear();
        // The list is replaced by a copy of the array, and a null array throws. Chests are
        // consumed from the front in received order.
        m_GuildChests = chests.ToList<GuildUnopenedChest>();
    }

    /// <summary>
    /// add a new chest to the list of chests received during play
    /// </summary>
    /// <param name="chest"></param>
    public void AddChest(GuildUnopenedChest chest)
    {
        m_GuildChests.Add(chest);
    }

    /// <summary>
    /// grab the next chest ready to open, null if none to open
    /// </summary>
    /// <returns></returns>
    public GuildUnopenedChest NextChest
    {
        get
        {
            if (m_GuildChests.Count > 0)
            {
                return m_GuildChests[0];
            }
            return null;
        }
    }

    /// <summary>
    /// how many chests are we waiting to open?
    /// </summary>
    /// <returns></returns>
    public int ChestCount
    {
        get { return m_GuildChests.Count; }
    }

    /// <summary>
    /// successfully sent a request to open this and can remove
    /// </summary>
    public void ConsumeChest()
    {
        if (m_GuildChests.Count > 0)
        {
            m_GuildChests.RemoveAt(0);
        }
    }
    #endregion

    /// <summary>
    /// This Update() code is for refreshing the activity log and messages in our persistent guildmanager
    /// </summary>
    private void Update()
    {
        m_LocalGuildInfoRefreshTimer += Time.deltaTime;
        //if we are in ticker mode time to allow refresh of activity log and chat messages
        if (GameStateManager.GetGameState() == GameState.Village)
        {
            // The refresh countdown advances only in the Village state. In any other state the
            // ticker position is reset so that scanning starts over when the player returns.
            if (m_RefreshTimer < m_UpdateDelay)
            {
                m_RefreshTimer += Time.deltaTime;
            }
            else
            {
                m_RefreshTimer = 0;

                GetBasicGuildInfo();
            }
        }
        else
        {
            m_LastSeen = -1;
        }
    }

    public void Create(Guild guild, Action<ServerObj_Response> resp)
    {
        if (guild != null)
        {
            ServerManager.Instance.SendMSG_GuildCreateOrJoin(guild, resp);
        }
    }

    public void Edit(Guild guild, Action<ServerObj_Response> resp)
    {
        if (guild != null)
        {
            ServerManager.Instance.SendMSG_GuildEdit(guild, resp);
        }
    }

    public void Join(Guild guild, Action<ServerObj_Response> resp)
    {
        //can only join OPEN guilds with this, 
        //request another way for closed
        if (guild != null && guild.guildInfo != null && guild.guildInfo.guildType == (int)GuildType.Open)
        {
            ServerManager.Instance.SendMSG_GuildCreateOrJoin(guild, resp);
        }
    }

    public void Leave(Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildLeave(resp);
        // Leaving clears every cached feed, the ticker position and the guild alerts. The
        // LastSeenChat key and the cached guild info are left as they were.
        PlayerPrefs.SetString("LastChatSeenTime", "0");
        m_ChatStack.Clear();
        m_Messages.Clear();
        m_DeveloperMessages.Clear();
        m_GuildActivityLog.Clear();
        m_JoinRequests.Clear();
        m_LastSeen = -1;
        AlertManager.Unnotify(19, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
        AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildChatMessage);
        AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChatMessage);
        AlertManager.Unnotify(20, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChest);
    }

    public void GetLocalGuildInfo(bool getActivityLog, bool getMembers, bool getChat, bool getGifts, bool getDeveloper, Action<ServerObj_Response> resp)
    {
        // Within 5 seconds of the last request, the cached response is returned instead of
        // contacting the server. The timer restarts when the request is sent, not when it
        // completes.
        if ( m_LocalGuildInfoRefreshTimer > KLocalGuildInfoRefreshRateSeconds || m_CachedLocalGuildInfo == null)
        {
            GetLocalGuildInfoInternal(getActivityLog, getMembers, getChat, getGifts, getDeveloper, resp);
            return;
        }

        resp(m_CachedLocalGuildInfo);
    }

    private void GetLocalGuildInfoInternal(bool getActivityLog, bool getMembers, bool getChat, bool getGifts, bool getDeveloper, Action<ServerObj_Response> resp)
    {
        m_LocalGuildInfoRefreshTimer = 0.0f;
        ServerManager.Instance.SendMSG_GuildGetInfo(getActivityLog, getMembers, getChat, getGifts, getDeveloper, (ServerObj_Response response) =>
        {
            if (response != null && response.success)
            {
                // After the first response, fields are merged into the cache. guildInfo is always
                // replaced, while the other fields are replaced only when they are present, so a
                // partial fetch keeps the older lists. On failure the callback is never invoked.
                if (m_CachedLocalGuildInfo == null)
                {
                    m_CachedLocalGuildInfo = response;
                }
                else
                {
                    m_CachedLocalGuildInfo.guildInfo = response.guildInfo;

                    if (response.guildActivityLog != null)
                    {
                        m_CachedLocalGuildInfo.guildActivityLog = response.guildActivityLog;
                    }

                    if (response.guildMembers != null)
                    {
                        m_CachedLocalGuildInfo.guildMembers = response.guildMembers;
                    }

                    if (response.msgs != null)
                    {
                        m_CachedLocalGuildInfo.msgs = response.msgs;
                    }

                    if (response.gGifts != null)
                    {
                        m_CachedLocalGuildInfo.gGifts = response.gGifts;
                    }

                    if (response.developerMessages != null)
                    {
                        m_CachedLocalGuildInfo.developerMessages = response.developerMessages;
                    }
                }

                resp(response);
            }
        });
    }


    public void GetGuildInfo(int guildID, bool getMembers, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildGetOtherGuildInfo(guildID, getMembers, resp);
    }

    public void GetActivityLogs(Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildGetActivityLogs(resp);
    }

    public void AdjustRank(int userID, int newRank, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildAdjustRank(userID, newRank, resp);
    }

    public void TransferLeadership(Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_TransferLeadership(resp);
    }

    public void RejectJoinRequest(long requestID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildRejectJoinRequest(requestID, resp);
    }

    public void AcceptJoinRequest(long requestID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildAcceptJoinRequest(requestID, resp);
    }

    public void GuildJoinRequest(int guildID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildJoinRequest(guildID, resp);
    }

    public void GuildJoinOpen(int guildID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildJoinOpenGuild(guildID, resp);
    }

    public void KickMember(int memberID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildKickUser(memberID, resp);
    }

    public void Browse(Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildBrowse(resp);
    }

    public void DonateToken(int id, int qty, Action<ServerObj_Response> resp)
    {
    }

    public void UnlockTitan(int id, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildUnlockTitan(id, resp);
    }

    public void SendChatMessage(string message, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildSendChat(message, resp);
    }

    public void GetLatestChatMessages(int lastID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildGetLatestChat(lastID, BlitzHelper.currentUser.guild.guildInfo.guildID, resp);
    }

    public void SearchForGuild(string name, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildSearch(name, resp);
    }

    public void OpenChest(int titanExp, int titanID, Action<ServerObj_Response> resp)
    {
        ServerManager.Instance.SendMSG_GuildOpenChest(titanExp, titanID, resp);
    }
}
