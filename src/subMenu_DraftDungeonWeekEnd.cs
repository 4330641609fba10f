/*
 * Runs the end-of-week reward screen in one of two modes. SetUp shows last week's draft dungeon
 * score, rank and tier chest, plus the top three players. SetUpAsTournamentEventRewards shows the
 * guild tournament page first and switches to the personal page after its reward is collected.
 * Collecting a reward starts two things at once: a chest despawn animation and a server claim. Two
 * flags record which has finished, and whichever finishes second opens the RewardSequenceScreen.
 * WeeklyRewardsDone either advances from the guild page to the personal page, or hides this menu
 * and runs the onComplete callback once.
 */
using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public partial class subMenu_DraftDungeonWeekEnd : SubMenu
{
	public subMenu_DraftDungeonWeekEnd()
	  : base()
	{
		// Three is the capacity of this list, matching the number of leader panels SetUp builds.
		m_LeaderPanels = new List<ListItem_DDLeaderboardPanel>(3);
	}

	public void SetUp(Action onComplete = null)
	{
		m_onComplete = onComplete;
		ZoopAnimation.StartZoop(gameObject, true);
		DraftDungeonManager instance = Singleton<DraftDungeonManager>.Instance;
		m_ScoreText.text = instance.GetLastWeeksScore().ToString();
		m_RankText.text = instance.GetLastWeeksRank().ToString();
		m_LeagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountBadge(instance.GetLastWeeksPvPTier()));
		m_LeagueBorder.SetSprite(DB.PvpDB.GetLeagueAccountIcon(instance.GetLastWeeksPvPTier()));
		LocUtil.LocalizeAndAssignText(m_YourRank, "TXT_UI_Pvp_YourRank");
		LocUtil.LocalizeAndAssignText(m_YourRecord, "TXT_UI_DraftDungeon_YourRecord");
		InitializeChestButton(instance.GetLastWeeksPvPTier());
		// Panels from an earlier SetUp call are destroyed before the list is rebuilt.
		foreach (ListItem_DDLeaderboardPanel leaderPanel in m_LeaderPanels)
		{
			if (leaderPanel != null)
				Destroy(leaderPanel.gameObject);
		}
		m_LeaderPanels.Clear();
		foreach (DraftDungeonManager.RankList ranks in instance.GetLastWeeksRanks())
		{
			foreach (DungeonPlayer player in ranks.m_Players)
			{
				GameObject panelObject = Object.Instantiate(m_LeaderPanelPrefab);
				ListItem_DDLeaderboardPanel leaderPanel = panelObject.GetComponent<ListItem_DDLeaderboardPanel>();
				leaderPanel.transform.SetParent(m_LeaderPanelParent, false);
				// Each clone is activated explicitly, so it shows even though the prefab itself is
				// hidden at the end of SetUp.
				leaderPanel.gameObject.SetActive(true);
				DraftDungeonPlayerRanking dungeonPlayerRanking = new DraftDungeonPlayerRanking();
				dungeonPlayerRanking.rank = ranks;
				dungeonPlayerRanking.user = player;
				leaderPanel.Setup(dungeonPlayerRanking);
				m_LeaderPanels.Add(leaderPanel);
				// Rank groups can hold several players, so the limit of three panels is checked
				// both inside the player loop and after it. For example, with groups of two and
				// two players, the fourth player is never added.
				if (m_LeaderPanels.Count == 3)
					break;
			}
			if (m_LeaderPanels.Count == 3)
				break;
		}
		// The prefab stays hidden after the clones are made.
		m_LeaderPanelPrefab.gameObject.SetActive(false);
	}

	public void SetUpAsTournamentEventRewards(ServerObj_Response getEventInfoResp, ServerObj_Response personalResp, ServerObj_Response guildResp, Action onComplete = null)
	{
		m_GetEventInfo = getEventInfoResp;
		m_PersonalLeaderboard = personalResp;
		m_GuildLeaderboard = guildResp;
		m_onComplete = onComplete;
		SetUpAsTournamentEventGuild();
	}

	private void SetUpAsTournamentEventShared(int trophies, int rank)
	{
		ZoopAnimation.StartZoop(gameObject, true);
		// This pass turns on the tournament-only title, tabs, trophy icon and border, and hides
		// the weekly-mode banner, battle text and league border.
		GameObject[] shownObjects = new GameObject[5]
		{
	m_TournamentTitleBanner,
	m_GuildTab,
	m_PersonalTab,
	m_RecordTrophyIcon,
	m_LeagueBorderTournament
		};
		GameObject[] hiddenObjects = new GameObject[3]
		{
	m_TitleBanner,
	m_BattleText,
	m_LeagueBorder.gameObject
		};
		foreach (GameObject shownObject in shownObjects)
			shownObject.SetActive(true);
		foreach (GameObject hiddenObject in hiddenObjects)
			hiddenObject.SetActive(false);
		m_ScoreText.text = GameUtil.FormatNumber(trophies);
		m_RankTextTournament.text = GameUtil.FormatNumber(rank);
		// The rewards button is re-enabled and the chest replayed with the TOC skin on every call.
		// This lets the personal page offer a second claim after the guild claim.
		m_RewardsButton.interactable = true;
		m_RewardsButton.gameObject.SetActive(true);
		m_ChestSpawnSequence.SetSpineSkin(0, RewardSequenceScreen.Skintype.TOC.ToString());
		m_ChestSpawnSequence.Play();
	}

	private void ClearLeaderboard()
	{
		// Every child of the leader panel parent is destroyed, including panels created by SetUp.
		// Destroy is deferred until the end of the frame, so removing children while iterating
		// over them here is allowed.
		foreach (Transform transform in m_LeaderPanelParent)
			Destroy(transform.gameObject);
	}

	private void SetUpAsTournamentEventGuild()
	{
		SetUpAsTournamentEventShared(m_GetEventInfo.tournamentEvent.guildTrophies, m_GetEventInfo.tournamentEvent.guildRank);
		// The active tab is moved to the last sibling position, so Unity UI draws it on top of the
		// other tab.
		m_GuildTab.transform.SetAsLastSibling();
		m_PersonalTab.transform.SetAsFirstSibling();
		m_IsTournamentEventGuild = true;
		m_IsTournamentEventPersonal = false;
		LocUtil.LocalizeAndAssignText(m_TournamentTitleText, "TXT_UI_TournamentEvent_GuildResults");
		LocUtil.LocalizeAndAssignText(m_YourRank, "TXT_UI_TournamentEvent_GuildRank");
		LocUtil.LocalizeAndAssignText(m_YourRecord, "TXT_UI_TournamentEvent_GuildTrophies");
		ClearLeaderboard();
		foreach (object guild in m_GuildLeaderboard.guilds)
		{
			EventRankedItemData eventRankedItemData = new EventRankedItemData();
			// Each entry must be a LeaderboardGuild. Any other element type makes the cast throw.
			eventRankedItemData.guild = (LeaderboardGuild)guild;
			GameObject gameObject = Object.Instantiate(m_TournamentListItemPrefab);
			gameObject.transform.SetParent(m_LeaderPanelParent, false);
			gameObject.GetComponent<listItem_EventLeaderboard>().Setup(eventRankedItemData);
		}
	}

	private void SetUpAsTournamentEventPersonal()
	{
		SetUpAsTournamentEventShared(m_GetEventInfo.tournamentEvent.personalTrophies, m_GetEventInfo.tournamentEvent.personalRank);
		m_PersonalNotification.SetActive(false);
		m_GuildTab.transform.SetAsFirstSibling();
		m_PersonalTab.transform.SetAsLastSibling();
		m_IsTournamentEventGuild = false;
		m_IsTournamentEventPersonal = true;
		LocUtil.LocalizeAndAssignText(m_TournamentTitleText, "TXT_UI_TournamentEvent_YourResults");
		LocUtil.LocalizeAndAssignText(m_YourRank, "TXT_UI_Pvp_YourRank");
		LocUtil.LocalizeAndAssignText(m_YourRecord, "TXT_UI_TournamentEvent_YourTrophies");
		ClearLeaderboard();
		foreach (object user in m_PersonalLeaderboard.users)
		{
			EventRankedItemData eventRankedItemData = new EventRankedItemData();
			eventRankedItemData.user = (LeaderboardUser)user;
			GameObject gameObject = Object.Instantiate(m_TournamentListItemPrefab);
			gameObject.transform.SetParent(m_LeaderPanelParent, false);
			gameObject.GetComponent<listItem_EventLeaderboard>().Setup(eventRankedItemData);
		}
	}

	private void ClaimTournamentEventGuildReward()
	{
		m_ChestDespawnSequence.Play();
		ServerManager.Instance.SendMSG_TournamentCollectGuildReward(OnRewardClaimed);
	}

	private void ClaimTournamentEventPersonalReward()
	{
		m_ChestDespawnSequence.Play();
		ServerManager.Instance.SendMSG_TournamentCollectPersonalReward(OnRewardClaimed);
	}

	private void WeeklyRewardsDone()
	{
		m_ChestDespawnSequence.EndSequence();
		Singleton<LoadingManager>.Instance.HideSmallLoad();
		// After the guild reward, the flow moves on to the personal page instead of closing. Only
		// the personal or weekly path hides the menu and runs onComplete, and the callback is
		// cleared afterwards so it fires once.
		if (m_IsTournamentEventGuild)
		{
			SetUpAsTournamentEventPersonal();
		}
		else
		{
			gameObject.SetActive(false);
			if (m_onComplete == null)
				return;
			m_onComplete();
			m_onComplete = null;
		}
	}

	public void ButtonCollectWeeklyRewards()
	{
		// Tournament flags take priority. Only in weekly mode does the manager's claim call decide
		// the outcome: a null return means nothing to claim, so the screen finishes at once and an
		// error is logged.
		if (m_IsTournamentEventGuild)
		{
			ClaimTournamentEventGuildReward();
		}
		else if (m_IsTournamentEventPersonal)
		{
			ClaimTournamentEventPersonalReward();
		}
		else if (Singleton<DraftDungeonManager>.Instance.ClaimWeeklyReward(OnRewardClaimed) != null)
		{
			m_ChestDespawnSequence.Play();
		}
		else
		{
			WeeklyRewardsDone();
			Debug.LogError(nameof(subMenu_DraftDungeonWeekEnd) + ".ButtonCollectWeeklyRewards() No weekly rewards found");
		}
	}

	public void OnChestDespawn()
	{
		// The server reply and the despawn animation can finish in either order. If the reply is
		// still pending, a small loading indicator is shown, and OnRewardClaimed will start the
		// sequence when the reply arrives.
		m_ChestDespawnComplete = true;
		if (m_RewardsCallReturned)
			StartRewardsSequence();
		else
			Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
	}

	private void StartRewardsSequence()
	{
		Singleton<LoadingManager>.Instance.HideSmallLoad();
		// Both flags are reset so the next claim, such as the personal one after the guild one,
		// starts from a clean state.
		m_RewardsCallReturned = false;
		m_ChestDespawnComplete = false;
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, RewardsSequenceSetup);
	}

	private void OnRewardClaimed(ServerObj_Response response)
	{
		// A reply with no added items is treated as no reward. The screen finishes at once without
		// showing a reward sequence.
		if (response.itemsAdded != null && response.itemsAdded.Length > 0)
		{
			m_Reward = response;
			m_RewardsCallReturned = true;
			// The reward is stored and flagged, but the sequence waits until the despawn animation
			// has also finished.
			if (!m_ChestDespawnComplete)
				return;
			StartRewardsSequence();
		}
		else
		{
			WeeklyRewardsDone();
			Debug.LogError(nameof(subMenu_DraftDungeonWeekEnd) + ".OnRewardClaimed() Server did not give weekly rewards");
		}
	}

	private void InitializeChestButton(int tier)
	{
		m_RewardsButton.interactable = true;
		m_RewardsButton.gameObject.SetActive(true);
		RewardSequenceScreen.Skintype skinForPvpTier = RewardSequenceScreen.GetSkinForPvpTier(tier);
		m_ChestSpawnSequence.SetSpineSkin(0, skinForPvpTier.ToString());
		m_ChestSpawnSequence.Play();
	}

	private void RewardsSequenceSetup(RewardSequenceScreen rewardSequenceScreen)
	{
		// WeeklyRewardsDone runs first. In guild mode it switches this menu to the personal page,
		// so the tournament check below still sees a tournament flag. In weekly mode it hides this
		// menu and runs onComplete.
		WeeklyRewardsDone();
		RewardSequenceScreen.Skintype tier = RewardSequenceScreen.GetSkinForPvpTier(Singleton<DraftDungeonManager>.Instance.GetLastWeeksPvPTier());
		// Tournament rewards always use the TOC chest skin instead of the skin for last week's PvP
		// tier.
		if (m_IsTournamentEventGuild || m_IsTournamentEventPersonal)
			tier = RewardSequenceScreen.Skintype.TOC;
		rewardSequenceScreen.Setup(m_Reward, tier, EndRewardSequence);
		// The stored reply is cleared once it has been handed to the reward screen.
		m_Reward = null;
	}

	private void EndRewardSequence()
	{
	}

	public void OnLeaderboardTapped()
	{
		// In weekly mode, neither flag is set and tapping does nothing.
		if (m_IsTournamentEventGuild)
			VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, SetupGuildLeaderboard);
		else if (m_IsTournamentEventPersonal)
			VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, SetupPersonalLeaderboard);
	}

	public override void ChangeTopConfig()
	{
		if (!(VillageManager.Instance != null))
			return;
		VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
	}

	private static void SetupGuildLeaderboard(menu_PvpLeaderboard menu)
	{
		// The leaderboard menu gets "guild" if the current user belongs to a guild and "personal"
		// otherwise.
		menu.Setup(null, BlitzHelper.currentUser.guild == null ? "personal" : "guild", 0);
	}

	private static void SetupPersonalLeaderboard(menu_PvpLeaderboard menu)
	{
		menu.Setup(null, BlitzHelper.currentUser.guild == null ? "personal" : "guild", 0);
	}
}
