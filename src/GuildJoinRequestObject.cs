/*
 * Shows a pending request to join the guild, with accept and reject buttons. Init finds the
 * request by entry id, shows the decoded username, and greys out both buttons unless the current
 * user is a member ranked ViceLeader or higher. Each button handler repeats that rank check and
 * sends the request to GuildManager. On a successful response it hides the item, removes the
 * request from the manager and destroys this object.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
public class GuildJoinRequestObject : GuildChatObject
{
    ServerObjects.JoinRequest m_Request;
    [SerializeField] private Button m_ButtonAccept;
    [SerializeField] private Button m_ButtonReject;

    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry){
        base.Init(message, entry);

        m_Request = Singleton<GuildManager>.Instance.m_JoinRequests[entry.m_id];

        m_Body.text = LocUtil.Localize(message.bodyLoc);

        if (m_PlayerName != null){
            m_PlayerName.text = GameUtil.DecodeNonAsciiString(m_Request.username);
        }

        //de-saturate the buttons if the user is not a GM
        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null)
        {
            GuildRank rank = member.MemberRank;

            // This relies on GuildRank ordering: ViceLeader and every rank above it get
            // active-looking buttons.
            if (rank >= GuildRank.ViceLeader)
            {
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
            // Someone not found among the guild's members is treated as lacking rights.
            UIDesaturater.SetDesaturated(m_ButtonAccept.gameObject, true);
            UIDesaturater.SetDesaturated(m_ButtonReject.gameObject, true);
        }

    }

    /// <summary>
    /// The buttons are only desaturated, not disabled, so rights are checked again here; without
    /// them the tap does nothing.
    /// </summary>
    public void RejectButtonClicked(){
        if (m_Request != null){

            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

            if (member != null)
            {
                if (member.MemberRank >= ServerObjects.GuildRank.ViceLeader)
                {
                    Singleton<GuildManager>.Instance.RejectJoinRequest(m_Request.requestID, (ServerObjects.ServerObj_Response response) =>
                    {
                        // On a failed response the item stays in the list.
                        if (response.success)
                        {
                            // Deactivating first hides the item at once, since Unity's Destroy
                            // takes effect only at the end of the frame.
                            gameObject.SetActive(false);
                            Singleton<GuildManager>.Instance.RemoveJoinRequest(m_Request.requestID);
                            Destroy(gameObject);
                        }
                    });
                }
            }
        }
    }

    public void JoinButtonClicked(){
        if (m_Request != null){
            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

            if (member != null)
            {
                if (member.MemberRank >= ServerObjects.GuildRank.ViceLeader)
                {
                    Singleton<GuildManager>.Instance.AcceptJoinRequest(m_Request.requestID, (ServerObjects.ServerObj_Response response) =>
                    {
                        if (response.success)
                        {
                            gameObject.SetActive(false);
                            // Analytics are recorded only for accepted requests, not for
                            // rejections.
                            Singleton<AnalyticsManager>.Instance.GuildJoined(true);
                            Singleton<GuildManager>.Instance.RemoveJoinRequest(m_Request.requestID);
                            Destroy(gameObject);
                        }
                    });
                }
            }
        }
    }
}
