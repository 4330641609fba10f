/*
 * Row for a pending request to join the guild. It shows the requester's name and gives the accept
 * and reject buttons their normal look only when the current user is an officer or higher. Each
 * button handler checks the rank again and sends the request to GuildManager. On success it hides
 * the row, removes the request from the manager and destroys the object; on failure the row stays.
 */
using UnityEngine;

public partial class GuildJoinRequestObject : GuildChatObject
{
    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        base.Init(message, entry);
        m_Request = GuildManager.Instance.m_JoinRequests[entry.m_id];
        m_Body.text = LocUtil.Localize(message.bodyLoc);
        if (m_PlayerName != null)
        {
            m_PlayerName.text = GameUtil.DecodeNonAsciiString(m_Request.username);
        }
        // Looks up the current user's own membership to decide how the buttons look.
        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (member != null)
        {
            GuildRank rank = member.MemberRank;
            // Relies on GuildRank ordering, where Officer and higher ranks compare greater.
            if (rank >= MemberVariables.GuildRanks.Officer)
            {
                // Desaturation is only visual; the handlers below check the rank again before
                // sending anything.
                UIDesaturater.SetDesaturated(m_ButtonAccept.gameObject, false);
                UIDesaturater.SetDesaturated(m_ButtonReject.gameObject, false);
            }
            else
            {
                UIDesaturater.SetDesaturated(m_ButtonAccept.gameObject, true);
                UIDesaturater.SetDesaturated(m_ButtonReject.gameObject, true);
            }
        }
        else
        {
            // If the current user is not found in the guild, both buttons are greyed out.
            UIDesaturater.SetDesaturated(m_ButtonAccept.gameObject, true);
            UIDesaturater.SetDesaturated(m_ButtonReject.gameObject, true);
        }
    }

    public void RejectButtonClicked()
    {
        if (m_Request != null)
        {
            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
            if (member != null && member.MemberRank >= MemberVariables.GuildRanks.Officer)
            {
                // The callback reads m_Request when the response arrives, so the request must not
                // be replaced before then.
                GuildManager.Instance.RejectJoinRequest(m_Request.requestID, (ServerObjects.ServerObj_Response response) => {
                    if (response.success)
                    {
                        // Hiding first makes the row disappear at once, since Unity's Destroy only
                        // takes effect at the end of the frame.
                        gameObject.SetActive(false);
                        GuildManager.Instance.RemoveJoinRequest(m_Request.requestID);
                        Destroy(gameObject);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Accepts the request; unlike reject, a success also records a guild-join analytics event.
    /// </summary>
    public void JoinButtonClicked()
    {
        if (m_Request != null)
        {
            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
            if (member != null && member.MemberRank >= MemberVariables.GuildRanks.Officer)
            {
                GuildManager.Instance.AcceptJoinRequest(m_Request.requestID, (ServerObjects.ServerObj_Response response) => {
                    if (response.success)
                    {
                        gameObject.SetActive(false);
                        AnalyticsManager.Instance.GuildJoined(true);
                        GuildManager.Instance.RemoveJoinRequest(m_Request.requestID);
                        Destroy(gameObject);
                    }
                });
            }
        }
    }
}
