/*
 * Runs the reward claim for a finished leaderboard event, covering up to two rankings: personal
 * and guild. Setup gives the unclaimed guild ranking priority, falls back to personal, and
 * requests the leaderboard of each unclaimed ranking. Each reply is stored, and it is drawn right
 * away only if it matches the current state; SetupState draws a stored reply when its state is
 * entered later. A claim plays the chest despawn and sends the collect request. The reward
 * sequence opens only once both the server reply and OnChestDespawned have arrived, in either
 * order. When that sequence closes, the other ranking is shown if it is still unclaimed; otherwise
 * the menu closes.
 */
using System;
using UnityEngine;
using ServerObjects;

public partial class Menu_LeaderboardEventRewards : GameMenu, IGameMenu
{
	public Menu_LeaderboardEventRewards()
	{
		// Caps the leaderboard rows drawn for either side at 4.
		m_MaxLeaderboardItems = 4;
	}

	public virtual void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
			VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
	}

	private void Awake()
	{
		m_CollectRewardsButton.onClick.AddListener(OnCollectRewardsButtonClicked);
		m_ViewLeaderboardsButton.onClick.AddListener(OnViewLeaderboardsButtonClicked);
	}

	public void Setup(ISchedulable linkedEvent, LeaderboardEvent leaderboardEvent, LeaderboardRanking userRanking, LeaderboardRanking guildRanking)
	{
		m_LinkedEvent = linkedEvent;
		m_LeaderboardEvent = leaderboardEvent;
		m_PersonalRanking = userRanking;
		m_GuildRanking = guildRanking;

		// Default to the guild state if a ranking is present.
		if (m_GuildRanking.IsRanked && !m_GuildRanking.Collected)
		{
			SetupState(GUILD_STATE);
			// Sent right away; because the state is already guild, OnGuildLeaderboardReceived
			// draws the rows as soon as they arrive.
			GetGuildLeaderboard();
		}

		// Only setup the personal state if there is no unclaimed guild ranking, or if it has
		// already been collected.
		if (m_PersonalRanking.IsRanked && !m_PersonalRanking.Collected)
		{
			// Personal takes the state only when no guild claim is pending. Its leaderboard is
			// still requested either way, so it is ready when the state switches after the guild
			// claim.
			if (!m_GuildRanking.IsRanked || (m_GuildRanking.IsRanked && m_GuildRanking.Collected))
			{
				SetupState(PERSONAL_STATE);
			}

			GetUserLeaderboard();
		}
	}

	public void OnChestDespawned()
	{
		// This and OnRewardReceived can come in either order; each records its half and opens the
		// sequence only if the other half is already there.
		m_ChestIsDespawned = true;

		// If rewards have already been collected, start the reward sequence now.
		if (m_CollectRewardResponse != null)
		{
			OpenRewardSequence();
		}
	}

	private void SetupState(string state)
	{
		m_State = state;

		// The chest spawn replays with the event's chest skin on every state entry, including the
		// switch after a claim.
		m_ChestSpawnSequence.SetSpineSkin(0, m_LeaderboardEvent.rewardChestSkin.ToString());
		m_ChestSpawnSequence.Play();

		SetupTabs();

		if (m_State == PERSONAL_STATE)
		{
			m_BannerText.text = LocUtil.Localize("TXT_UI_TournamentEvent_YourResults");
			SetupRanking(m_PersonalRanking, true);

			// Rows are drawn here only if that reply has already arrived; otherwise the receive
			// callback draws them.
			if (m_PersonalLeaderboardResponse != null)
			{
				SetupPersonalLeaderboards();
			}
		}
		else if (m_State == GUILD_STATE)
		{
			m_BannerText.text = LocUtil.Localize("TXT_UI_TournamentEvent_GuildResults");
			SetupRanking(m_GuildRanking, false);

			if (m_GuildLeaderboardResponse != null)
			{
				SetupGuildLeaderboards();
			}
		}
		else
		{
			Debug.LogWarningFormat("Received invalid state for setup: {0}", m_State);
		}
	}

	private void SetupTabs()
	{
		// A tab shows only for a ranked side. The current one moves under the active parent in
		// white, and the other under the inactive parent in grey.
		m_PersonalTab.SetActive(m_PersonalRanking.IsRanked);
		m_GuildsTab.SetActive(m_GuildRanking.IsRanked);

		if (m_State == PERSONAL_STATE)
		{
			m_PersonalTab.transform.SetParent(m_ActiveTabParent, true);
			m_GuildsTab.transform.SetParent(m_InactiveTabParent, true);

			m_PersonalTabImage.color = Color.white;
			m_GuildsTabImage.color = Color.grey;
		}
		else if (m_State == GUILD_STATE)
		{
			m_GuildsTab.transform.SetParent(m_ActiveTabParent, true);
			m_PersonalTab.transform.SetParent(m_InactiveTabParent, true);

			m_GuildsTabImage.color = Color.white;
			m_PersonalTabImage.color = Color.grey;
		}
	}

	private void SetupRanking(LeaderboardRanking ranking, bool isUser)
	{
		// isUser picks personal or guild wording; the rank and points always come from the ranking
		// passed in.
		string rankLocKey = isUser ? "TXT_UI_Pvp_YourRank" : "TXT_UI_TournamentEvent_GuildRank";
		string pointsLocKey = isUser ? "TXT_UI_Leaderboard_YourRecord" : "TXT_UI_Leaderboard_GuildRecord";

		m_RankTitleText.text = LocUtil.Localize(rankLocKey);
		m_RankValueText.text = ranking.Rank.ToString();

		m_PointsTitleText.text = LocUtil.Localize(pointsLocKey);
		m_PointsValueText.text = ranking.Points.ToString();
		m_PointsImage.SetSprite(m_LeaderboardEvent.pointsImage);
	}

	private void SetupPersonalLeaderboards()
	{
		if (m_PersonalLeaderboardResponse != null && m_PersonalLeaderboardResponse.users != null && m_PersonalLeaderboardResponse.users.Count > 0)
		{
			// Clears existing rows, such as guild rows left from the previous state, before
			// drawing.
			ClearLeaderboard();

			// Sorted in place on the stored reply by ascending rank. Example: with 10 users and
			// the cap of 4, ranks 1 to 4 are shown.
			m_PersonalLeaderboardResponse.users.Sort((x, y) => x.rank.CompareTo(y.rank));

			int count = Mathf.Min(m_MaxLeaderboardItems, m_PersonalLeaderboardResponse.users.Count);
			for (int i = 0; i < count; ++i)
			{
				GameObject leaderboardItemObject = Instantiate(m_LeaderboardItemPrefab);
				leaderboardItemObject.transform.SetParent(m_LeaderboardItemParent, false);
				listItem_EventLeaderboard leaderboardItem = leaderboardItemObject.GetComponent<listItem_EventLeaderboard>();

				EventRankedItemData itemData = new EventRankedItemData();
				itemData.user = m_PersonalLeaderboardResponse.users[i];
				itemData.eventID = m_LeaderboardEvent.id;
				// Rows in this menu never show rewards.
				itemData.showRewards = false;

				leaderboardItem.Setup(itemData);
			}
		}
	}

	private void SetupGuildLeaderboards()
	{
		if (m_GuildLeaderboardResponse != null && m_GuildLeaderboardResponse.guilds != null && m_GuildLeaderboardResponse.guilds.Count > 0)
		{
			// Same ascending-rank sort and cap as the personal list, using guild entries.
			m_GuildLeaderboardResponse.guilds.Sort((x, y) => x.rank.CompareTo(y.rank));

			int count = Mathf.Min(m_MaxLeaderboardItems, m_GuildLeaderboardResponse.guilds.Count);
			for (int i = 0; i < count; ++i)
			{
				GameObject leaderboardItemObject = Instantiate(m_LeaderboardItemPrefab);
				leaderboardItemObject.transform.SetParent(m_LeaderboardItemParent, false);
				listItem_EventLeaderboard leaderboardItem = leaderboardItemObject.GetComponent<listItem_EventLeaderboard>();

				EventRankedItemData itemData = new EventRankedItemData();
				itemData.guild = m_GuildLeaderboardResponse.guilds[i];
				itemData.eventID = m_LeaderboardEvent.id;
				itemData.showRewards = false;

				leaderboardItem.Setup(itemData);
			}
		}
	}

	private void ClearLeaderboard()
	{
		// Destroy takes effect at the end of the frame, so the children are still there while this
		// loop walks them.
		foreach (Transform child in m_LeaderboardItemParent)
		{
			GameObject.Destroy(child.gameObject);
		}
	}

	private void GetGuildLeaderboard()
	{
		// The reply arrives in OnGuildLeaderboardReceived.
		ServerManager.Instance.SendMSG_GetEventGuildLeaderboard(m_LeaderboardEvent.id, 0, OnGuildLeaderboardReceived);
	}

	private void GetUserLeaderboard()
	{
		ServerManager.Instance.SendMSG_GetEventPlayerLeaderboard(m_LeaderboardEvent.id, 0, OnUserLeaderboardReceived);
	}

	private void OnGuildLeaderboardReceived(ServerObj_Response response)
	{
		// A null or failed reply is dropped, so that side shows no rows.
		if (response != null && response.success)
		{
			m_GuildLeaderboardResponse = response;

			// Setup immediately if this is the target state.
			if (m_State == GUILD_STATE)
			{
				SetupGuildLeaderboards();
			}
		}
	}

	private void OnUserLeaderboardReceived(ServerObj_Response response)
	{
		if (response != null && response.success)
		{
			m_PersonalLeaderboardResponse = response;

			// Setup immediately if this is the target state.
			if (m_State == PERSONAL_STATE)
			{
				SetupPersonalLeaderboards();
			}
		}
	}

	private void OnCollectRewardsButtonClicked()
	{
		// Clicks are ignored during a claim, so the collect request can't be sent twice.
		if (!m_InCollectSequence)
		{
			if (m_State == PERSONAL_STATE)
			{
				CollectPersonalRewards();
			}
			else if (m_State == GUILD_STATE)
			{
				CollectGuildRewards();
			}
		}
	}

	private void OnViewLeaderboardsButtonClicked()
	{
		if (!m_InCollectSequence)
		{
			// Opens the full leaderboard menu for the linked event with the side now shown.
			VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, (menu) =>
			{
				menu.Setup(m_LinkedEvent, m_State);
			});
		}
	}

	/// <summary>
	/// Marks the ranking collected locally before the server replies; a failed reply gives the
	/// buttons back, so the claim can be sent again. The despawn flag is reset because
	/// OnChestDespawned will set it again.
	/// </summary>
	private void CollectPersonalRewards()
	{
		m_InCollectSequence = true;
		m_ChestDespawnSequence.Play();
		m_ChestIsDespawned = false;
		m_PersonalRanking.SetCollected();
		ServerManager.Instance.SendMSG_CollectPersonalLeaderboardReward(m_LeaderboardEvent.id, OnRewardReceived);
	}

	private void CollectGuildRewards()
	{
		m_InCollectSequence = true;
		m_ChestDespawnSequence.Play();
		m_ChestIsDespawned = false;
		m_GuildRanking.SetCollected();
		ServerManager.Instance.SendMSG_CollectGuildLeaderboardReward(m_LeaderboardEvent.id, OnRewardReceived);
	}

	/// <summary>
	/// On failure (ServerManager shows the error) the chest comes back and the buttons work again.
	/// </summary>
	private void OnRewardReceived(ServerObj_Response response)
	{
		if (response != null && response.success)
		{
			// Held until the chest has despawned; if OnChestDespawned comes later, it opens the
			// sequence.
			m_CollectRewardResponse = response;

			// Start the reward sequence if the chest has already despawned.
			if (m_ChestIsDespawned)
			{
				OpenRewardSequence();
			}
		}
		else
		{
			m_InCollectSequence = false;
			m_ChestSpawnSequence.Play();
		}
	}

	private void OpenRewardSequence()
	{
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (menu) =>
		{
			// OnRewardSequenceClosed runs when the reward screen closes.
			menu.Setup(m_CollectRewardResponse, m_LeaderboardEvent.rewardChestSkin, OnRewardSequenceClosed);
		});
	}

	private void OnRewardSequenceClosed()
	{
		// Clears the claim state so the other ranking can be claimed.
		m_ChestIsDespawned = false;
		m_InCollectSequence = false;
		m_CollectRewardResponse = null;

		// As long as there are both personal and guild rankings that were not yet collected.
		if (m_State == GUILD_STATE && m_PersonalRanking.IsRanked && !m_PersonalRanking.Collected)
		{
			SetupState(PERSONAL_STATE);
		}
		else if (m_State == PERSONAL_STATE && m_GuildRanking.IsRanked && !m_GuildRanking.Collected)
		{
			SetupState(GUILD_STATE);
		}
		else
		{
			CloseMenu();
		}
	}
}
