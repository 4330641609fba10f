/*
 * Shows a PvP season panel built from the brawl cache with a live end-of-season countdown. Setup
 * fills the labels, stores the season end timestamp, creates one sorted list item per reward and
 * sizes the scroll area. Update then redraws the remaining time from that stored timestamp about
 * once a second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class submenu_PvpSeasonRewards : GameMenu
{
	protected override void Update()
	{
		base.Update();
		// Clamping caps the accumulator at 1, so the redraw below fires once the total reaches a
		// second.
		m_Timer = Mathf.Clamp01(m_Timer + Time.deltaTime);
		if (m_Timer >= 1f)
		{
			var time = m_SeasonEndTimestamp - DBTimeHelper.GetCurrentDBTimestamp();

			m_TimerText.text = TimeStringConverter.SecToString((int)time, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			m_Timer = 0f;
		}
	}

	public void Setup(menu_Pvp parentMenu)
	{
		m_ParentMenu = parentMenu;
		m_LeaderboardButton.onClick.AddListener(OnLeaderboardButtonClicked);

		var brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
		if (brawl.season != null)
			m_TitleText.text = LocUtil.Localize("TXT_UI_ArenaSeason_Title", brawl.season.ID);

		if (brawl.season != null && brawl.season.RankInfo != null)
			m_RankText.text = "" + brawl.season.RankInfo.Rank;
		else
			m_RankText.text = "-";

		BrawlUser user = brawl.users.Find(match => match.userID == BlitzHelper.currentUser.ID);

		if (user != null)
			m_TrophyText.text = "" + user.trophies;
		else
			m_TrophyText.text = "-";

		if (brawl.season != null)
			m_SeasonEndTimestamp = brawl.season.GetEndTimestamp();

		var resetTrophies = GSProperties.ByIdAsInt("big brawl trophy reset value");
		m_FooterText.text = LocUtil.Localize("TXT_UI_ArenaSeason_Info", resetTrophies);

		// Starting at 1 makes the first Update draw the countdown at once.
		m_Timer = 1f;

		var seasonRewards = brawl.season != null ? GSBigTournamentWeekReward.GetRewardsForSeason(brawl.season.ID) : null;

		if (seasonRewards != null)
		{
			var rewards = new List<GSBigTournamentWeekReward>(seasonRewards.rewards);
			rewards.Sort(CompareRewards);

			for (int i = 0; i < rewards.Count; i++)
			{
				GameObject rewardGo = Instantiate(m_RewardPrefab, m_RewardsParent, false);
				listItem_PvpSeasonReward reward = rewardGo.GetComponent<listItem_PvpSeasonReward>();
				reward.Setup(rewards[i]);
			}
		}

		// Lays out the new items now so the container width below includes them.
		LayoutRebuilder.ForceRebuildLayoutImmediate(m_RewardsParent);
		var containerRect = m_RewardsParent.rect;

		// Narrower content disables horizontal scrolling, and wider content starts scrolled to its
		// left end.
		if (containerRect.width < m_RewardsScrollRect.viewport.rect.width)
		{
			m_RewardsScrollRect.horizontal = false;
		}
		else
		{
			m_RewardsScrollRect.horizontalNormalizedPosition = 0;
		}
	}

	private void OnLeaderboardButtonClicked()
	{
		m_ParentMenu.ShowLeaderboard("world");
	}

	private int CompareRewards(GSBigTournamentWeekReward x, GSBigTournamentWeekReward y)
	{
		// A rankMin of 0 sorts after every ranked entry and the rest ascend, so 0, 11, 1 becomes
		// 1, 11, 0.
		if (x.rankMin == 0 && y.rankMin > 0) return 1;
		if (y.rankMin == 0 && x.rankMin > 0) return -1;
		return x.rankMin.CompareTo(y.rankMin);
	}
}
