/*
 * Fills one row of a guild member list from a GuildMember and toggles that row as the shared
 * selection. Initialize sets the avatar, name, level, rank, points and online status. An override
 * leaderboard event, a running tournament or neither decides whether the event panel or the
 * donation panel shows. OnPointerUp records the row in menu_GuildMembers.currentSelected and
 * reports the popup anchor and an open or close flag through clickCallback. A static flag shared
 * by every row can swallow the next pointer-up. SetRanking later writes the list position over the
 * level text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.Serialization;

public class GuildMemberItem : MonoBehaviour, IPointerUpHandler
{
	public GuildMember GetMember()
	{
		return guildMember;
	}

	/// <summary>
	/// The flag is static, so it covers every row, and the next OnPointerUp on any row clears it.
	/// </summary>
	public static void IgnoreNextMouseUp(bool ignore)
	{
		sIgnoreNextMouseUp = ignore;
	}

	public void Initialize(GuildMember member, GSLeaderboardEvent overrideEvent)
	{
		m_OverrideEvent = overrideEvent;
		guildMember = member;

		PlayerAvatar avatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);

		if (avatar != null)
		{
			// Only the local player's row is set up from local user data; other rows use the
			// avatar id, level and VIP points from the member record.
			if (guildMember.PlayerID == BlitzHelper.currentUser.ID)
			{
				avatar.SetupForLocalUser(true, null);
			}
			else
			{
				avatar.SetupForRemoteUser(member.avatarId, member.Level, member.vipPoints);
			}
		}

		if (nameText != null)
			nameText.text = GameUtil.DecodeNonAsciiString(member.Username);
		
		if(donatedText != null)
		{
            donationPanel.SetActive(true);

            // without any cachedDonationPoints; Our local user will STILL show the updated value which is
            // why we must add the cached Donation Points here.
            var guildMenu = VillageManager.Instance.GetMenu<menu_Guild>();
            if (guildMenu != null)
            {
                int donationPoints = 0;
                // Only the local player's row adds the cached points, so 120 donated plus 30
                // cached shows 150, while other rows show their stored total.
                if (member.PlayerID == BlitzHelper.currentUser.ID)
                {                    
                    donationPoints = member.guildPointsDonated + menu_Guild.cachedDonationPoints;
                }
                else
                {
                    donationPoints = member.guildPointsDonated;
                }
                donatedText.text = donationPoints.ToString();
            }else
			    donatedText.text = member.guildPointsDonated.ToString();
		}

        // This block runs after the donation block and decides the final panel visibility. An
        // override event wins over a running tournament, and its score is looked up by event id
        // and player id rather than read from member.eventScore.
        if (m_OverrideEvent != null)
        {
            donationPanel.SetActive(false);
            eventPanel.SetActive(true);

            eventScore.text = LeaderboardEvent.GetEventPointsForUser(m_OverrideEvent.id, member.PlayerID).ToString();

            if (m_EventPointsImage != null)
                m_EventPointsImage.SetSprite(m_OverrideEvent.pointsImage, false);

            if (m_EventPointsTooltip != null)
                m_EventPointsTooltip.SetTooltip(m_OverrideEvent.pointsTooltip);
        }
        else if(TournamentEvent.currentEvent != null)
        {
            donationPanel.SetActive(false);
            eventPanel.SetActive(true);

            eventScore.text = member.eventScore.ToString();
        }else
        {
            donationPanel.SetActive(true);
            eventPanel.SetActive(false);
        }
		
		
		if(levelText != null)
			levelText.text = member.Level.ToString();

		if(rankText != null)
			rankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
		
		if(onlineStatusImage != null)
		{
			int activePeriod = GSProperties.ByIdAsInt("user_activity_active_period");
			int inactivePeriod = GSProperties.ByIdAsInt("user_activity_inactive_period");
			// The elapsed time is compared with two server-configured thresholds: with 300 and
			// 3600, a gap of 1000 falls below the inactive period and gives the yellow sprite.
			float diffSinceActive = DBTimeHelper.GetCurrentDBTimestamp() - member.lastActiveTime;
			if(diffSinceActive < activePeriod)
			{
				onlineStatusImage.SetSprite("guild-member-online", false);
			}
			else if(diffSinceActive < inactivePeriod)
			{
				onlineStatusImage.SetSprite("guild-member-yellow", false);
			}
			else
			{
                onlineStatusImage.SetSprite("guild-member-offline", false);
            }
		}

		// The same elapsed time is truncated to whole seconds and formatted with day, hour, minute
		// and second letters into the localized last-online text.
		if (activeTimeText != null)
			activeTimeText.text = string.Format(ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_LastOnline,
                                                                                                     TimeStringConverter.SecToString((int)(DBTimeHelper.GetCurrentDBTimestamp() - member.lastActiveTime), TimeStringConverter.timeFormat.dayHourMinSec_Letters));
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (sIgnoreNextMouseUp)
		{
			sIgnoreNextMouseUp = false;
			return;
		}

		// Clicking a row that is not selected makes it the selection and asks for the popup to
		// open at modifyAnchor; clicking the selected row again clears the selection and sends
		// false.
		if (menu_GuildMembers.currentSelected == null || menu_GuildMembers.currentSelected != this)
		{
			menu_GuildMembers.currentSelected = this;

			if (clickCallback != null)
			{
				clickCallback(modifyAnchor.position,true);
			}
		}
		else
		{
			menu_GuildMembers.currentSelected = null;
       
            if (clickCallback != null)
			{
				clickCallback(modifyAnchor.position,false);
			}
		}
	}

	public void ButtonOnline()
	{
		Tooltip.Get().OpenTooltip("PlayerOnline");
	}

    /// <summary>
    /// The score is read again from LeaderboardEvent by m_OverrideEvent's id, so this needs
    /// Initialize to have been given an override event.
    /// </summary>
    public void UpdatePointsText(long points)
    {
        eventScore.text = LeaderboardEvent.GetEventPointsForUser(m_OverrideEvent.id, guildMember.PlayerID).ToString();
    }

    public int GetUserID()
    {
        // The method returns 0 before Initialize has set a member.
        return guildMember == null ? 0 : guildMember.PlayerID;
    }
	// Custom Accessors (data member variables)
	[FormerlySerializedAs("username_txt")][SerializeField] public Text nameText = null;
    [SerializeField] protected Text eventScore;
	[FormerlySerializedAs("userlevel_txt")][SerializeField] private Text levelText = null;
	[FormerlySerializedAs("VIPLabel")][SerializeField] private SpriteLoader vipLabel = null;

	[FormerlySerializedAs("points_txt")][SerializeField] private Text activeTimeText = null;
	[FormerlySerializedAs("donated_txt")][SerializeField] private Text donatedText = null;
	[FormerlySerializedAs("role_txt")][SerializeField] public Text rankText = null;
	[FormerlySerializedAs("BtnClick")][SerializeField] private UIButton btnClick = null;

	[SerializeField] private SpriteSwapper onlineStatusImage = null;
	[SerializeField] private PlayerAvatar m_Avatar = null;

	public delegate void ClickCallback(Vector3 popupPos, bool openPopup);

	[FormerlySerializedAs("m_ClickCallback")] public ClickCallback clickCallback = null;
	
	[SerializeField] protected GameObject donationPanel;
	[FormerlySerializedAs("GroupEventPanel")][SerializeField] protected GameObject eventPanel;

    [SerializeField] protected SpriteLoader m_EventPointsImage;

    [SerializeField] protected ToolTipTrigger m_EventPointsTooltip;

    [FormerlySerializedAs("playerAvatarContainer")]
    public Transform m_PlayerAvatarContainer = null;
	/// <summary>
	/// This is set only by Initialize.
	/// </summary>
	public GuildMember guildMember { get; private set; }

	static protected bool sIgnoreNextMouseUp = false;

	public RectTransform modifyAnchor;

    private GSLeaderboardEvent m_OverrideEvent = null;

    [SerializeField] protected SpriteLoader m_RankOrderFrame;

    /// <summary>
    /// Ranks 1 to 3 get their own frame, so rank 2 loads "guild-member-rank-list-icon-02", and any
    /// other rank, including 0 or negative values, uses icon 04. The rank number replaces the level
    /// shown by Initialize.
    /// </summary>
    public void SetRanking (int rank)
    {
        //Not ideal, just trying to keep assets constrained
        bool showRank = rank > 0 && rank < 4;
        if (showRank)
        {
            string rankImage = string.Format("guild-member-rank-list-icon-0{0}", rank);
            m_RankOrderFrame.SetSprite(rankImage);
        }
        else
            m_RankOrderFrame.SetSprite("guild-member-rank-list-icon-04");


        levelText.text = rank.ToString();
    }
}
