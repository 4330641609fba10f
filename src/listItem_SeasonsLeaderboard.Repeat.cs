/*
 * Fills one leaderboard row from a SeasonRankedItemData: name, avatar, guild, trophies, rank and
 * row colors, with the local player's row styled apart. ButtonShowPlayerProfile is handed to the
 * avatar as its click callback and opens the profile of the row's user.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_SeasonsLeaderboard : MonoBehaviour, ScrollBox2ListItem<SeasonRankedItemData> {

	public void Setup(SeasonRankedItemData data)
	{
		// With no user, the row keeps whatever it showed before, since nothing is reset.
		if(data.user == null)
		{
			Debug.LogWarning("No user found when setting up Season Leaderboard item.", null);
			
			return;
		}
		
		m_SeasonRankedData = data;
		m_User = data.user;
		string userName = m_User.username;
		
		if (string.IsNullOrEmpty(userName)) {
			userName = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
		}
		
		if (m_PlayerAvatar == null)
		{
			// The avatar is created only on the first Setup; later calls reconfigure the same
			// instance.
			m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);
		}
		
		m_UserIcon.SetActive(true);
		m_UserInfo.SetActive(true);
		
		// Username
		m_UsernameText.text = GameUtil.DecodeNonAsciiString (userName);
		
		// Avatar
		if (m_User.userID == BlitzHelper.currentUser.ID)
		{
			m_PlayerAvatar.SetupForLocalUser(true, ButtonShowPlayerProfile);
		}
		else
		{
			m_PlayerAvatar.SetupForRemoteUser(m_User.avatarId, m_User.level, m_User.vipPoints, 86, ButtonShowPlayerProfile);
		}
		
		// Guild
		m_UserGuildName.text = string.IsNullOrEmpty(m_User.guildname) ? LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild") : m_User.guildname;
		if (!string.IsNullOrEmpty(m_User.guildname)) {
			m_UserGuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(m_User.guildFlag), false);
		} else {
			m_UserGuildBanner.SetSprite("No_Guild_Icon", false);
		}
		
		// Trophies
		m_TrophyCountText.text = GameUtil.FormatNumber(m_User.trophies);
		m_TrophyDeltaImage.SetActive(false);
		
		// Rank
		m_RankingText.text = string.Format("{0}", m_User.rank);
		
		// Enable top 3 indicators if applicable
		int rank = m_User.rank;
		// Only ranks 1 to 3 light a medal; any other rank hides all three.
		m_RankIconGold.gameObject.SetActive(rank == 1);
		m_RankIconSilver.gameObject.SetActive(rank == 2);
		m_RankIconBronze.gameObject.SetActive(rank == 3);
		
		bool isPlayer = m_User.userID == BlitzHelper.currentUser.ID;
		
		// Set player backgound if it's the current user
		m_PlayerBackground.gameObject.SetActive(isPlayer);
		
		// Translucent highlight for even-numbered ranks
		if (rank % 2 == 0 && !isPlayer)
		{
			// Even ranks other than the player's get 0.65 alpha, so rank 4 is translucent while
			// rank 3 and the player's own row stay opaque white.
			m_RowBackground.color = new Color(255f, 255f, 255f, 0.65f);
		}
		else
		{
			m_RowBackground.color = Color.white;
		}
		
		// Activate reward container
		transform.GetComponent<LayoutElement>().gameObject.SetActive(true);
	}
	
	private void FillRewardList(int rank, int seasonID)
	{
		// Cleanup existing reward unit list
		for (int i = 0; i < m_RewardList.childCount; i++)
		{
			// Destroy takes effect at the end of the frame, so the children stay in place and
			// indexing by i still reaches every one of them.
			Destroy(m_RewardList.GetChild(i).gameObject);
		}
		
		// Get rewards corresponding to the user's rank
		GSBigTournamentWeekReward.SeasonRewards seasonRewards = GSBigTournamentWeekReward.GetRewardsForSeason(seasonID);
		
		if (seasonRewards != null)
		{
			int rewardID = seasonRewards.GetRewardIDForRank(rank);
			// A reward ID of 0 or below shows nothing for that rank, leaving the list empty.
			if (rewardID > 0)
			{
				GSItem reward = DB.ItemDB.GetItem(rewardID);
				listItem_HorizontalReward.CreateRewardItems(reward, 1, m_RewardList);
			}
		}
	}
	
	public void ButtonShowPlayerProfile()
	{
		// Without a prior successful Setup there is no user, and the click does nothing.
		if (m_User != null)
		{
			VillageManager.Instance.OpenPlayerProfile(m_User.userID);
		}
	}
}
