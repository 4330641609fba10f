/*
 * Shows end-of-season results for a brawl ranking and a world ranking, each as a tab with a rank,
 * points, a chest animation and a short leaderboard. Setup stores both rankings from one server
 * response and calls SetupState, which sets the tabs, ranking text and leaderboard rows for the
 * current state. If no world leaderboard is held yet, SetupState fetches it from the server.
 * Collecting a reward plays the chest despawn and then opens a reward sequence screen. When that
 * screen closes, the other ranked tab with an unclaimed reward is shown, or else the menu closes.
 */
using ServerObjects;
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class subMenu_SeasonsLeaderboard : SubMenu, IGameMenu
{
	public subMenu_SeasonsLeaderboard()
	{
		// Only the first four users of the sorted leaderboard become rows.
		m_MaxLeaderboardItems = 4;
	}

	private void Awake()
	{
		// While a collect sequence is running, both handlers ignore clicks, because
		// m_InCollectSequence is checked first.
		m_CollectRewardsButton.onClick.AddListener(OnCollectRewardsButtonClicked);
		m_ViewLeaderboardsButton.onClick.AddListener(OnViewLeaderboardsButtonClicked);
	}

	public void Setup(ServerObj_Response resp)
	{
		// Setup only acts while m_State is empty, so any response after the first state is set is
		// ignored. A response with no season leaves the menu inactive.
		if (resp.season == null || !string.IsNullOrEmpty(m_State))
		{
			return;
		}

		m_BrawlLeaderboardResponse = resp;
		m_BrawlRanking = resp.rank_info;
		m_WorldRanking = resp.season.RankInfo;

		if (m_WorldRanking != null)
		{
			m_Trophies = m_WorldRanking.Points;
			m_PointsValueText.text = m_Trophies.ToString();
			// When both rankings exist, the world state is set up first and then replaced by the
			// brawl state, so the brawl tab opens first. The world leaderboard request started
			// here may reply after the switch; its result is then stored but not drawn.
			SetupState(WORLD_STATE);
		}

		if (m_BrawlRanking != null)
		{
			SetupState(BRAWL_STATE);
		}

		gameObject.SetActive(true);
	}

	private void SetupState(string state)
	{
		m_State = state;

		// The PVP skin is the default; the brawl state takes its skin from the ended brawl's tier,
		// which needs endedBrawl to be present.
		var skintype = RewardSequenceScreen.Skintype.PVP;
		if (state == BRAWL_STATE)
		{
			skintype = RewardSequenceScreen.GetSkinForPvpTier(m_BrawlLeaderboardResponse.endedBrawl.tier);
		}

		m_ChestSpawnSequence.SetSpineSkin(0, skintype.ToString());
		m_ChestSpawnSequence.Play();

		SetUpTabs();

		if (m_State == BRAWL_STATE)
		{
			m_BannerText.text = LocUtil.Localize("TXT_UI_ArenaSeason_BrawlResults");
			m_GoldOverlay.SetActive(false);

			SetUpRanking(m_BrawlRanking, true);

			if (m_BrawlLeaderboardResponse != null)
			{
				SetUpBrawlLeaderboards();
			}
		}
		else if (m_State == WORLD_STATE)
		{
			m_BannerText.text = LocUtil.Localize("TXT_UI_ArenaSeason_SeasonResults");
			m_GoldOverlay.SetActive(true);

			SetUpRanking(m_WorldRanking, false);

			// Once a world reply is stored, switching back to this state reuses it instead of
			// sending another request.
			if (m_WorldLeaderboardResponse != null)
			{
				SetUpWorldLeaderboards();
			}
			else
			{
				GetWorldLeaderboard();
			}
		}
		else
		{
			Debug.LogWarningFormat("Received invalid state for setup: {0}", m_State);
		}
	}

	private void SetUpTabs()
	{
		// The brawl tab is visible only when a brawl ranking exists. Reparenting moves the
		// selected tab under the active parent, and passing true keeps each tab's world position.
		m_BrawlTab.SetActive(m_BrawlRanking != null);
		m_WorldTab.SetActive(true);

		if (m_State == BRAWL_STATE)
		{
			m_BrawlTab.transform.SetParent(m_ActiveTabParent, true);
			m_WorldTab.transform.SetParent(m_InactiveTabParent, true);

			m_BrawlTabImage.color = Color.white;
			m_WorldTabImage.color = Color.grey;
		}
		else if (m_State == WORLD_STATE)
		{
			m_WorldTab.transform.SetParent(m_ActiveTabParent, true);
			m_BrawlTab.transform.SetParent(m_InactiveTabParent, true);

			m_WorldTabImage.color = Color.white;
			m_BrawlTabImage.color = Color.grey;
		}
	}

	private void SetUpRanking(LeaderboardRanking ranking, bool isBrawl)
	{
		if (ranking == null)
		{
			return;
		}

		var title = isBrawl
			? "TXT_UI_Pvp_YourRank"
			: "TXT_UI_ArenaSeason_BrawlRank";
		var pointsTitle = isBrawl
			? "TXT_UI_ArenaSeason_BrawlRecord"
			: "TXT_UI_ArenaSeason_SeasonRecord";

		m_RankTitleText.text = LocUtil.Localize(title);
		m_RankValueText.text = ranking.Rank.ToString();
		// The points text shows m_Trophies in both states, and m_Trophies is only set from the
		// world ranking in Setup.
		m_PointsValueText.text = m_Trophies.ToString();
	}

	private void SetUpBrawlLeaderboards()
	{
		if (m_BrawlLeaderboardResponse != null && 
			m_BrawlLeaderboardResponse.endedBrawl != null && 
			m_BrawlLeaderboardResponse.endedBrawl.users != null &&
			m_BrawlLeaderboardResponse.endedBrawl.users.Count > 0)
		{
			// Old rows are cleared only when there are users to show; an empty or missing list
			// leaves the previous rows in place.
			ClearLeaderboard();

			// The list is sorted in place by ascending rank. For example, ranks 3, 1, 7, 2, 5 with
			// a maximum of four produce rows for 1, 2, 3 and 5.
			m_BrawlLeaderboardResponse.endedBrawl.users.Sort((BrawlUser x, BrawlUser y) => { return x.rank.CompareTo(y.rank); });
			var count = Mathf.Min(m_MaxLeaderboardItems, m_BrawlLeaderboardResponse.endedBrawl.users.Count);

			for (var i = 0; i < count; i++)
			{
				var itemGO = Instantiate(m_LeaderboardItemPrefab);
				itemGO.transform.SetParent(m_LeaderboardItemParent, false);

				var item = itemGO.GetComponent<listItem_SeasonsLeaderboard>();

				var data = new SeasonRankedItemData();
				data.user = m_BrawlLeaderboardResponse.endedBrawl.users[i];

				item.Setup(data);
			}
		}
	}

	private void SetUpWorldLeaderboards()
	{
		if (m_WorldLeaderboardResponse != null && 
		    m_WorldLeaderboardResponse.leaderboardUsers != null &&
			m_WorldLeaderboardResponse.leaderboardUsers.Count > 0)
		{
			ClearLeaderboard();

			// The world list is sorted the same way, using the rank on each entry's nested user.
			m_WorldLeaderboardResponse.leaderboardUsers.Sort((LeaderboardUserDataFull x, LeaderboardUserDataFull y) => { return x.user.rank.CompareTo(y.user.rank); });
			var count = Mathf.Min(m_MaxLeaderboardItems, m_WorldLeaderboardResponse.leaderboardUsers.Count);

			for (var i = 0; i < count; i++)
			{
				var itemGO = Instantiate(m_LeaderboardItemPrefab);
				itemGO.transform.SetParent(m_LeaderboardItemParent, false);

				var item = itemGO.GetComponent<listItem_SeasonsLeaderboard>();

				var data = new SeasonRankedItemData();
				data.user = m_WorldLeaderboardResponse.leaderboardUsers[i].user;

				item.Setup(data);
			}
		}
	}

	private void ClearLeaderboard()
	{
		foreach (Transform child in m_LeaderboardItemParent)
		{
			var childObj = child.gameObject;
			// The prefab is skipped in case it sits under the same parent as the rows.
			if (childObj != m_LeaderboardItemPrefab)
			{
				Destroy(child.gameObject);
			}
		}
	}

	private void GetBrawlLeaderboard()
	{
		ServerManager.Instance.SendMSG_pvpGetBrawl((ServerObj_Response response) =>
		{
			if (response != null && response.success && response.brawl != null)
			{
				OnBrawlLeaderboardReceived(response);
			}
			else
			{
				// On a failed reply or a missing brawl, the callback given to
				// HandleNullBrawlResponse closes the enclosing pvp menu, if there is one.
				BrawlManager.Instance.HandleNullBrawlResponse(() =>
				{
					var pvpMenu = GetComponentInParent<menu_Pvp>();

					if (pvpMenu != null)
					{
						pvpMenu.CloseMenu();
					}
				});
			}
		});
	}

	private void GetWorldLeaderboard()
	{
		// The season ID comes from the response passed to Setup. The limit of 5 is one more than
		// the four rows shown.
		var seasonId = m_BrawlLeaderboardResponse.season.ID;
		var bracket = 0;
		var limit = 5;

		ServerManager.Instance.SendMSG_getBigBrawlRankings(seasonId, bracket, limit, OnWorldLeaderboardReceived, true);
	}

	private void OnBrawlLeaderboardReceived(ServerObj_Response response)
	{
		if (response != null && response.success)
		{
			m_BrawlLeaderboardResponse = response;
			if (m_State == BRAWL_STATE)
			{
				SetUpBrawlLeaderboards();
			}
		}
	}

	private void OnWorldLeaderboardReceived(ServerObj_Response response)
	{
		// A failed reply goes to HandleNullBrawlResponse with CloseMenu. A successful reply
		// without leaderboardUsers is ignored.
		if (response == null || !response.success)
		{
			BrawlManager.Instance.HandleNullBrawlResponse(CloseMenu);
			return;
		}

		if (response != null && response.success && response.leaderboardUsers != null)
		{
			m_WorldLeaderboardResponse = response;
			if (m_State == WORLD_STATE)
			{
				SetUpWorldLeaderboards();
			}
		}
	}

	public void OnCollectRewardsButtonClicked()
	{
		// This guard keeps repeated clicks from starting a second collection while one is in
		// progress.
		if (!m_InCollectSequence)
		{
			if (m_State == BRAWL_STATE)
			{
				CollectBrawlRewards();
			}
			else if (m_State == WORLD_STATE)
			{
				CollectWorldRewards();
			}
		}
	}

	public void OnViewLeaderboardsButtonClicked()
	{
		if (!m_InCollectSequence)
		{
			VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard, (menu_PvpLeaderboard menu) =>
			{
				menu.Setup(null, m_State, m_BrawlLeaderboardResponse.season.ID);
			});
		}
	}

	private void CollectBrawlRewards()
	{
		m_InCollectSequence = true;

		m_ChestDespawnSequence.Play();
		m_ChestIsDespawned = false; 
		m_ChestIsDespawned = true;

		m_BrawlRewardCollected = true;
		// Brawl rewards need no server call; the stored Setup response is passed on as the reward
		// data.
		OnRewardReceived(m_BrawlLeaderboardResponse);
	}

	private void CollectWorldRewards()
	{
		m_InCollectSequence = true;

		m_ChestDespawnSequence.Play();
		m_ChestIsDespawned = false;
		m_ChestIsDespawned = true;

		// The world reward is marked collected before the claim request is sent. The reply first
		// notifies BrawlManager and is then handled like a brawl reward.
		m_WorldRewardCollected = true;
		ServerManager.Instance.SendMSG_claimBigBrawlRewards((ServerObj_Response response) =>
		{
			BrawlManager.Instance.OnSeasonRewardsCollected();
			OnRewardReceived(response);
		});
	}

	private void OnRewardReceived(ServerObj_Response response)
	{
		if (response != null && response.success)
		{
			// The response is kept so OpenRewardSequence can hand it to the reward screen. That
			// screen opens only when m_ChestIsDespawned is true.
			m_CollectRewardResponse = response;
			if (m_ChestIsDespawned)
			{
				OpenRewardSequence();
			}
		}
		else
		{
			BrawlManager.Instance.HandleNullBrawlResponse(CloseMenu);
		}
	}

	private void OpenRewardSequence()
	{
		// The skin is chosen by the same rule as in SetupState.
		var skinType = RewardSequenceScreen.Skintype.PVP;
		if (m_State == BRAWL_STATE)
		{
			skinType = RewardSequenceScreen.GetSkinForPvpTier(m_BrawlLeaderboardResponse.endedBrawl.tier);
		}

		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) =>
		{
			menu.Setup(m_CollectRewardResponse, skinType, OnRewardSequenceClosed, null, false);
		});
	}

	private void OnRewardSequenceClosed()
	{
		// Clearing both flags lets the next tab's collect button work again.
		m_ChestIsDespawned = false;
		m_InCollectSequence = false;

		// For example, after the world reward is claimed with a brawl ranking that is ranked and
		// unclaimed, the brawl tab opens. Once that reward is claimed too, both flags are set and
		// the menu closes.
		if (m_State == WORLD_STATE && m_BrawlRanking != null && m_BrawlRanking.IsRanked && !m_BrawlRewardCollected)
		{
			SetupState(BRAWL_STATE);
		}
		else if (m_State == BRAWL_STATE && m_WorldRanking != null && m_WorldRanking.IsRanked && !m_WorldRewardCollected)
		{
			SetupState(WORLD_STATE);
		}
		else
		{
			CloseMenu();
		}
	}

	public virtual void ChangeTopConfig()
	{
		// Shows the top bar with currency and the default readout category, but only when a
		// VillageManager instance exists.
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(
				rootIsVisible: true,
				showCurrency: true,
				readoutCategory: ReadoutEvent.ReadoutCategory.defaulted);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}
}
