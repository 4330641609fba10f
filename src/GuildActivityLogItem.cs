/*
 * One row of a guild feed, filled from an activity log entry, a join request or a chat message.
 * Each Initialize turns on one of three child panels: header, message or request. It also records
 * userID and userName, which the click handlers pass to clickCallback or use to open a profile. A
 * donation row can absorb later donation logs from the same user: IsDonationMatch decides whether
 * they match, and CombineDonationLog adds their token and XP counts to the running totals shown in
 * the header.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GuildActivityLogItem : MonoBehaviour
{
    public GameObject header;
    public GameObject message;
    public GameObject requestJoin;

    // headers
    public Text headerPlayerNameText;
    public Text headerMessageText;
    public Text headerElaspedTimeText;

    // message
    public Text messagePlayerNameText;
    public Text messagePlayerRankText;
    public Text messageText;
    public Text messageElapsedTimeText;

    // request join
    public Text requestNameText;
    public Text requestQuestionText;
    public Button buttonAccept;
    public Button buttonReject;
    
    /// <summary>
    /// Receives the anchor position, a user id, a name and a selection flag. It gets (0, null,
    /// false) when clearing the selection and (userID, userName, true) when selecting.
    /// ProfileButtonClicked and OnItemClicked call it without a null check, so it must be set
    /// before they run.
    /// </summary>
    public Action<Vector3, int, string, bool> clickCallback;
    public Transform modifyAnchor;

    /// <summary>
    /// Set only by the donation branch of Initialize, and required by IsDonationMatch.
    /// </summary>
    private bool isDonation = false;
    /// <summary>
    /// A value of 0 means the row has no user, and OnItemClicked then only clears the selection.
    /// </summary>
    private int userID = 0;
    private string userName;
    /// <summary>
    /// Stays -1 unless the row was built from a join request.
    /// </summary>
    private long requestID = -1;

    /// <summary>
    /// These are running totals that CombineDonationLog adds to.
    /// </summary>
    private int tokenCount = 0;
    private int earnedXP = 0;

    public enum GuildLogItemType
    {
        Default,
        Activity,
        Donation,
        Chat,
        JoinRequest,
        GuildGift
    }

    public GuildLogItemType Itemtype = GuildLogItemType.Default;

    public int GetUserID()
    {
        return userID;
    }

    private void Awake()
    {        
    }

    public void Initialize(ServerObjects.GuildActivityLog log)
    {
        ActivityLogType logType = (ActivityLogType)log.activityType;
        Debug.Log("GuildActivityLogItem ActivityType = " + log.activityType + " enum type = " + logType);
        Debug.Log("log values = " + log.ToString());

        // val1 is read as the acting user's id, and a non-numeric value leaves 0.
        if (!int.TryParse(log.val1, out userID))
        {
            userID = 0;
        }

        switch (logType)
        {
            case ActivityLogType.GUILD_CREATED:
                {
                    Itemtype = GuildLogItemType.Activity;
                    SetHeader(log.val2, ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_CreatedGuild, log.elapsedTime, Color.white);
                }
                break;

            case ActivityLogType.USER_JOINED:
                {
                    Itemtype = GuildLogItemType.Activity;
                    SetHeader(log.val2, ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerJoinedGuild, log.elapsedTime, new Color(0.54f, 1f, 0.39f));
                }
                break;

            case ActivityLogType.USER_ADDED:
                {
                    Itemtype = GuildLogItemType.Activity;
                    SetHeader(log.val2, ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerJoinedGuild, log.elapsedTime, new Color(0.54f,1f,0.39f));
                }
                break;

            case ActivityLogType.USER_LEFT:
                {
                    Itemtype = GuildLogItemType.Activity;
                    SetHeader(log.val2, ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerLeftGuild, log.elapsedTime, new Color(1f,0.4f,0.4f));
                }
                break;

            case ActivityLogType.USER_RANK_CHANGE:
                {
                    Itemtype = GuildLogItemType.Activity;

                    int oldRank = 0;
                    int newRank = 0;

                    // val5 is the old rank and val6 the new one. If either fails to parse, no
                    // panel is turned on.
                    if (int.TryParse(log.val5, out oldRank) && int.TryParse(log.val6, out newRank))
                    {
                        string message = String.Empty;
                        // A rise counts as a promotion, so 1 to 3 is promoted. Anything else,
                        // including an unchanged rank, uses the demoted text.
                        if (oldRank < newRank)
                        {
                            // val4 names the affected player and val2 the player who made the
                            // change.
                            message = string.Format(ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PromotedPlayer, GetSafeName(log.val4), Guild.GetRankNameForRank(newRank));
                        }
                        else
                        {
                            message = string.Format(ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_DemotedPlayer, GetSafeName(log.val4), Guild.GetRankNameForRank(newRank));
                        }

                        string playerName = log.val2;

                        SetHeader(playerName, message, log.elapsedTime, Color.white);
                    }
                }
                break;

            case ActivityLogType.USER_DONATE:
                {
                    Itemtype = GuildLogItemType.Donation;
                    isDonation = true;
                    // val3 holds the XP and val5 the tokens. The header shows the raw strings,
                    // while the parsed numbers seed the totals for CombineDonationLog.
                    int.TryParse(log.val3, out earnedXP);
                    int.TryParse(log.val5, out tokenCount);
                    int.TryParse(log.val1, out userID);
                    SetHeader(log.val2, string.Format(ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_DonatedTokens, log.val5, log.val3), log.elapsedTime, Color.white);
                }
                break;

            case ActivityLogType.USER_MESSAGE:
                {
                    Itemtype = GuildLogItemType.Chat;
                    // Only the panel is turned on; no text is filled in for this type.
                    SetMessage();
                }
                break;

            case ActivityLogType.USER_KICKED:
                {
                    Itemtype = GuildLogItemType.Activity;
                    SetHeader(string.Empty, ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_PlayerKicked, log.elapsedTime, Color.red);                
                }
                break;

            case ActivityLogType.TITAN_LEVELUP:
                {
                    Itemtype = GuildLogItemType.Activity;
                    SetHeader(string.Empty, ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_TitanLevelledUp, log.elapsedTime, Color.cyan);
                }
                break;

            case ActivityLogType.TITAN_CHANGE:
                {
                    Itemtype = GuildLogItemType.Activity;
                    SetHeader(string.Empty, ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_TitanWasChanged, log.elapsedTime, Color.magenta);

                }
                break;

            case ActivityLogType.GUILD_GIFT:
                {
                    Itemtype = GuildLogItemType.GuildGift;
                    // val3 is the item's name id.
                    GSItem item = GSItem.ByNameId(log.val3);
                    SetHeader(log.val2, LocUtil.Localize("TXT_UI_Gift_Header", item.name), log.elapsedTime, Color.white);
                }
                break;

            default:
                // An unlisted type turns on no panel and leaves Itemtype as it was.
                break;
        }
    }

    public void Initialize(ServerObjects.JoinRequest request)
    {
        requestJoin.SetActive(true);
        userID = request.userID;
        Itemtype = GuildLogItemType.JoinRequest;
        requestNameText.text = GetSafeName(request.username);
        userName = requestNameText.text;
        requestID = request.requestID;
        requestQuestionText.text = ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_JoinRequest;

        // The buttons look active only for officers or higher; a member who is not found gets
        // greyed buttons. The click handlers check the rank again before sending anything.
        GuildMember player = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (player != null)
        {
            GuildRank rank = player.MemberRank;

            if (rank >= GuildRank.OFFICER)
            {
                UIDesaturater.SetDesaturated(buttonAccept.gameObject, false);
                UIDesaturater.SetDesaturated(buttonReject.gameObject, false);
            }
            else
            {
                UIDesaturater.SetDesaturated(buttonAccept.gameObject, true);
                UIDesaturater.SetDesaturated(buttonReject.gameObject, true);
            }
        }
        else
        {
            UIDesaturater.SetDesaturated(buttonAccept.gameObject, true);
            UIDesaturater.SetDesaturated(buttonReject.gameObject, true);
        }
    }

    public void Initialize(GuildChatMessage msg)
    {
        Itemtype = GuildLogItemType.Chat;

        // The age is the current DB timestamp minus the message timestamp, in seconds. For
        // example, 3725 is formatted as days, hours, minutes and seconds.
        string elapsedTimeText = TimeStringConverter.SecToString((int)(DBTimeHelper.GetCurrentDBTimestamp() - msg.ts), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        userID = msg.userID;

        // The current user's own messages show the localized "You" in upper case and leave
        // userName unset. Their rank text is left unchanged when the member is not found.
        if(msg.userID == BlitzHelper.currentUser.ID)
        {
            messagePlayerNameText.text = ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_You.ToUpper();

            // get the rank
            GuildMember player = BlitzHelper.currentUser.guild.GetGuildMemberByID(msg.userID);
            if (player != null && messagePlayerRankText != null)
            {
                messagePlayerRankText.text = menu_Guild.GetRankStringForRank(player.MemberRank);
            }
        }
        else
        {
            messagePlayerNameText.text = GetSafeName(msg.username);
            userName = messagePlayerNameText.text;

            // get the rank
            GuildMember player = BlitzHelper.currentUser.guild.GetGuildMemberByID(msg.userID);
            if (player != null && messagePlayerRankText != null)
            {
                messagePlayerRankText.text = menu_Guild.GetRankStringForRank(player.MemberRank);
            }
            else if (messagePlayerRankText != null)
            {
                // Other senders who are no longer members get an empty rank text.
                messagePlayerRankText.text = string.Empty;
            }
        }

        message.SetActive(true);
        messageText.text = msg.msg;
        messageElapsedTimeText.text = elapsedTimeText;
    }

    public void SetHeader(string playerName, string message, long elapsed, Color messageColor)
    {
        header.SetActive(true);
        headerPlayerNameText.text = GetSafeName(playerName);
        headerMessageText.text = message;
        headerMessageText.color = messageColor;
        headerElaspedTimeText.text = TimeStringConverter.SecToString((int)elapsed, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        // userName follows the header name, so rows built with an empty name get an empty
        // userName.
        userName = GetSafeName(playerName);
    }

    public void SetMessage()
    {
        message.SetActive(true);
    }

    public bool IsDonationMatch(ServerObjects.GuildActivityLog log)
    {
        // The incoming log's raw activityType must be 5, and this row must have been built as a
        // donation.
        if (isDonation == false || log.activityType != 5)
        {
            return false;
        }

        int playerID = 0;
        int.TryParse(log.val1, out playerID);
        // A val1 that fails to parse becomes 0 and so never matches a real user.
        if (userID != playerID)
        {
            return false;
        }

        return true;
    }

    public void CombineDonationLog(ServerObjects.GuildActivityLog log)
    {
        int newTokens = 0;
        int newEarnedXP = 0;

        int.TryParse(log.val3, out newEarnedXP);
        int.TryParse(log.val5, out newTokens);

        // For example, totals of 10 tokens and 50 XP plus a log with val5 "5" and val3 "20" give
        // 15 and 70. Values that fail to parse add 0.
        earnedXP += newEarnedXP;
        tokenCount += newTokens;

        // The header takes the name and elapsed time of the newest log merged in.
        SetHeader(log.val2,string.Format(ScriptLocalization.TXT_SCRIPTS_GuildActivityLog_DonatedTokens,tokenCount.ToString(), earnedXP.ToString()), log.elapsedTime, Color.white);
    }

    private string GetSafeName(string rawName)
    {
        if (string.IsNullOrEmpty(rawName))
        {
            return string.Empty;
        }

        // A null or empty name becomes an empty string; anything else is passed through
        // GameUtil.DecodeNonAsciiString.
        return GameUtil.DecodeNonAsciiString(rawName);
    }

    public void ProfileButtonClicked()
    {
        // Clears the selection, both in the callback and in the shared static, before opening the
        // profile of this row's user.
        clickCallback(modifyAnchor.position, 0, null, false);
        menu_Guild.currentSelectedUserID = 0;
        VillageManager.Instance.OpenPlayerProfile(userID);

    }

    public void RejectButtonClicked()
    {
        GuildMember player = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (player != null )
        {
            // Requests from non-officers are ignored, which matches the greyed buttons.
            if (player.MemberRank >= GuildRank.OFFICER)
            {
                Singleton<GuildManager>.Instance.RejectJoinRequest(requestID, 
                   (ServerObjects.ServerObj_Response response) =>
                   {
                       // The row is hidden only when the server reports success, and a failed
                       // response leaves it visible.
                       if (response.success)
                       {
                           this.gameObject.SetActive(false);
                       }
                   }
                  );
            }
        }

    }

    public void JoinButtonClicked()
    {
        GuildMember player = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (player != null)
        {
            if (player.MemberRank >= GuildRank.OFFICER)
            {
                Singleton<GuildManager>.Instance.AcceptJoinRequest(requestID,
                   (ServerObjects.ServerObj_Response response) =>
                   {
                       if (response.success)
                       {
                           this.gameObject.SetActive(false);
                           // Analytics are reported only after the server accepts the request.
                           Singleton<AnalyticsManager>.Instance.GuildJoined(true);
                       }
                   }
                  );
            }
        }
    }

    public void OnItemClicked()
    {
        // The click toggles the selection. It clears when the row is a join request, has no user,
        // or when its user is already selected. For example, the first click on user 42 selects 42
        // and a second click clears it.
        if ((Itemtype == GuildLogItemType.JoinRequest) || userID == 0 || (menu_Guild.currentSelectedUserID == userID && menu_Guild.currentSelectedUserID != 0))
        {
            menu_Guild.currentSelectedUserID = 0;
            clickCallback(modifyAnchor.position, 0, null, false);
        }
        else
        {
            menu_Guild.currentSelectedUserID = userID;
            clickCallback(modifyAnchor.position, userID, userName, true);
        }
    }
}
