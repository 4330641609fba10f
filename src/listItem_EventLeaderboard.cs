/*
 * Fills one event leaderboard row from an EventRankedItemData, showing it as a user row when a
 * user is present and as a guild row otherwise. Setup stores the data, the user and the guild ID
 * in fields that FillRewardList, ButtonShowPlayerProfile and ButtonShowGuildPopup read later, so
 * Setup has to run before any of them. It switches between the user and guild widgets and fills in
 * the name, points, rank, rank-change arrows, medal icons, self highlight, row shading and, when
 * asked, rewards.
 */
using System;
using ServerObjects;
using DB;
using I2.Loc;
using UnityEngine;

public partial class listItem_EventLeaderboard : MonoBehaviour,ScrollBox2ListItem<EventRankedItemData>
{
	public void Setup(EventRankedItemData data)
	{
		// Without this guard, the member accesses on detailUser or detailGuild below would hit
		// null.
		if (data.user == null && data.guild == null)
		{
			Debug.LogWarning("No user or guild found when setting up Event Leaderboard item.", null);
			return;
		}

		m_EventRankedData = data;

		// Every branch below keys off this flag, so a row carrying both a user and a guild is
		// drawn as a user row.
		bool isUser = (data.user != null);

		//Set up User
		ServerObjects.LeaderboardUser detailUser;
		if ((detailUser = data.user) != null)
		{
			m_User = data.user;
		}

		// Set Up Guild
		if (data.guild != null)
		{
			m_GuildID = data.guild.guildID;
		}

		ServerObjects.LeaderboardGuild detailGuild = data.guild;

		string dispNam = !isUser ? detailGuild.name : detailUser.username;

		if (string.IsNullOrEmpty(dispNam))
		{
			dispNam = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
		}

		// Setup Player Avatar
		if (m_PlayerAvatar == null)
		{
			// The avatar is created once, only for user rows, and reused on later Setup calls for
			// the same row.
			if (isUser)
			{
				m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);
			}
		}

		m_UserIcon.SetActive(isUser);
		m_UserInfo.SetActive(isUser);

		m_GuildIcon.SetActive(!isUser);
		m_GuildInfo.SetActive(!isUser);

		int guildFlagID = !isUser ? detailGuild.flag : detailUser.guildFlagID;

		if (isUser)
		{
			m_UsernameText.text = GameUtil.DecodeNonAsciiString(dispNam);

			// The local player gets the local avatar setup, while other players are drawn from the
			// avatar, level and VIP values sent with the entry.
			if (detailUser.userID == BlitzHelper.currentUser.ID)
			{
				m_PlayerAvatar.SetupForLocalUser(true, new Action(ButtonShowPlayerProfile));
			}
			else
			{
				m_PlayerAvatar.SetupForRemoteUser(detailUser.avatarID, detailUser.level, detailUser.vipPoints, 86, new Action(ButtonShowPlayerProfile));
			}
			m_UserGuildName.text = string.IsNullOrEmpty(detailUser.guildName) ? LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild") : detailUser.guildName;
			// The banner needs both a guild name and a non-negative flag ID; a flag of -1 falls
			// through to the no-guild sprite.
			if (!string.IsNullOrEmpty(detailUser.guildName) && guildFlagID >= 0)
			{
				m_UserGuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(guildFlagID), false);
			}
			else
			{
				m_UserGuildBanner.SetSprite("No_Guild_Icon", false);
			}
		}
		else
		{
			m_GuildName.text = dispNam;

			if (guildFlagID >= 0)
			{
				m_GuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(guildFlagID), false);
			}
		}

		m_TrophyCountText.text = GameUtil.FormatNumber((!isUser) ? detailGuild.points : detailUser.points);

		//Event Point
		GSLeaderboardEvent eventPoint = GSStaticData<GSLeaderboardEvent>.ByID(data.eventID);

		// The points icon and tooltip are optional, and both are skipped when the event ID has no
		// static data.
		if ((m_TrophyImage != null) && (eventPoint != null))
		{
			m_TrophyImage.SetSprite(eventPoint.pointsImage, false);
		}

		if ((m_TrophyTooltip != null) && (eventPoint != null))
		{
			m_TrophyTooltip.SetTooltip(eventPoint.pointsTooltip);
		}

		m_TrophyDeltaImage.SetActive(false);

		m_RankingText.text = string.Format("{0}", (!isUser) ? detailGuild.rank : detailUser.rank);

		if (!isUser)
		{
			LocUtil.LocalizeAndAssignText(m_GuildLevel, "TXT_SCRIPTS_Level_LevelAndNumber", new object[]
			{ 
						(detailGuild.level).ToString()
			});
		}

		// Change Rank Arrows
		m_RankChangeArrowUp.gameObject.SetActive(false);
		// All markers are cleared first so that a reused row does not keep the previous entry's
		// arrows.
		m_RankChangeArrowDown.gameObject.SetActive(false);
		m_RankNoChange.gameObject.SetActive(false);
		// The stored delta is negated, so a delta of -3 becomes 3 and shows "3" in green with the
		// up arrow, while a delta of 0 shows only the no-change marker.
		int rankDelta = ((!isUser) ? detailGuild.rankDelta : detailUser.rankDelta) * -1;

		if (rankDelta != 0)
		{
			m_RankingChangeText.text = Math.Abs(rankDelta).ToString();
			m_RankingChangeText.gameObject.SetActive(true);
		}
		else
		{
			m_RankingChangeText.gameObject.SetActive(false);
			m_RankNoChange.gameObject.SetActive(true);
		}

		if (rankDelta > 0)
		{
			m_RankingChangeText.color = Color.green;
			m_RankChangeArrowUp.gameObject.SetActive(true);
		}
		else if (rankDelta < 0)
		{
			m_RankingChangeText.color = Color.red;
			m_RankChangeArrowDown.gameObject.SetActive(true);
		}

		int rank = !isUser ? detailGuild.rank : detailUser.rank;

		//Set up Rank Image
		m_RankIconGold.gameObject.SetActive(rank == 1);
		// Medal icons appear only for ranks 1 to 3; any other rank hides all three.
		m_RankIconSilver.gameObject.SetActive(rank == 2);
		m_RankIconBronze.gameObject.SetActive(rank == 3);

		bool isSelf = false;
		if (!isUser)
		{
			// A guild row counts as self when it is the current user's guild.
			isSelf = (detailGuild.guildID == BlitzHelper.currentUser.guildId);
		}
		else
		{
			isSelf = (detailUser.userID == BlitzHelper.currentUser.ID);
		}

		m_PlayerBackground.gameObject.SetActive(isSelf);

		int index = (!isUser) ? detailGuild.index : detailUser.index;
		// Rows with an even index that are not self get the 0.65-alpha tint, so index 4 is tinted
		// and index 5 is white.
		if (index % 2 == 0 && !isSelf)
		{
			m_RowBackground.color = new Color(255f, 255f, 255f, 0.65f);
		}
		else
		{
			m_RowBackground.color = Color.white;
		}

		if (data.showRewards)
		{
			FillRewardList(rank,1);
		}
	}

	private void FillRewardList(int rank,int tier)
	{
		// Old reward entries are removed before new ones are added; Unity defers Destroy to the
		// end of the frame, so childCount does not shrink during the loop.
		for (int i = 0; i < m_RewardList.childCount; i++)
		{
			UnityEngine.Object.Destroy(m_RewardList.GetChild(i).gameObject);
		}

		// The type follows the same rule as Setup, where a null user means a guild row.
		string leaderboardType = m_EventRankedData.user == null ? "guild" : "personal";

		GSLeaderboardEventReward eventReward = GSLeaderboardEventReward.ByEventIdTypeAndRank(m_EventRankedData.eventID, leaderboardType, rank);

		// If the rank has no reward entry, the list is left empty.
		if (eventReward != null)
		{
			GSItem item = DB.ItemDB.GetItem(eventReward.itemID);

			listItem_HorizontalReward.CreateRewardItems(item, 1, m_RewardList);
		}
	}

	public void ButtonShowPlayerProfile()
	{
		// m_User is set only when Setup receives a user.
		if (m_User != null)
		{
			VillageManager.Instance.OpenPlayerProfile(m_User.userID);
		}
	}

	public void ButtonShowGuildPopup()
	{
		// Guild info is requested behind a small loading overlay; the members menu opens only when
		// the response carries guildInfo.
		Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, delegate
		{
			ServerManager.Instance.SendMSG_GuildGetOtherGuildInfo(m_GuildID, true, delegate (ServerObj_Response resp)
			{
				if (resp != null && resp.guildInfo != null)
				{
					Guild guild2 = new Guild();
					guild2.PopulateFromGuildInfo(resp.guildInfo);

					GSLeaderboardEvent overrideEvent = GSStaticData<GSLeaderboardEvent>.ByID(m_EventRankedData.eventID);
					VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, delegate (menu_GuildMembers menu)
					{
						menu.Setup(guild2, null, overrideEvent);
					});
				}
			});
		});
	}
}
