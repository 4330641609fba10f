/*
 * Drives the weekly draft dungeon screen from the state held by the DraftDungeonManager singleton.
 * Setup, the manager's change callbacks and the claim and reset buttons all lead into
 * UpdateWeekState, UpdateMain, UpdatePlayers and UpdateRankAndRewards, which destroy and re-create
 * their panels from hidden source templates. UpdateMain must run before UpdatePlayers because
 * player panels are placed on anchors taken from the floor panels it builds. Claiming a floor
 * reward goes from a server request to the reward sequence screen and back to FloorRewardsDone.
 * Update moves the reward icon, refreshes the countdown texts once a second and eases the scroll
 * view.
 */
using System;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Core;
using I2.Loc;
using ServerObjects;

public partial class menu_DraftDungeon : GameMenu, IGameMenu
{
	/// <summary>
	/// The list sizes are only starting capacities. m_Timer starts below zero so that the first
	/// Update refreshes the timer texts at once.
	/// </summary>
	public menu_DraftDungeon() 
	{
		this.m_FloorPanels = new List<listItem_DraftDungeonPanel>(20);
		this.m_PlayerPanels = new List<DraftDungeonPlayerPanel>(100);
		this.m_RewardPanels = new List<listItem_DailyQuestReward>(3);
		this.m_Timer = -1f;
	}

	/// <summary>
	/// Builds the week-end and leaderboard submenus from their prefabs under this menu and hides
	/// them. The three source templates are hidden because they are only cloned and never shown.
	/// </summary>
	private void Awake()
	{
		this.m_WeekEndMenu = UnityEngine.Object.Instantiate<subMenu_DraftDungeonWeekEnd>(this.m_WeekEndPefab);
		this.m_WeekEndMenu.transform.SetParent(base.transform, false);
		this.m_WeekEndMenu.gameObject.SetActive(false);
		// The week-end menu's leaders button opens the previous week's board, through
		// ButtonLastLeaderBoard.
		this.m_WeekEndMenu.m_LeadersButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.ButtonLastLeaderBoard));
		this.m_LeaderBoard = UnityEngine.Object.Instantiate<subMenu_DraftDungeonLeaderBoard>(this.m_LeaderBoardPrefab);
		this.m_LeaderBoard.transform.SetParent(base.transform, false);
		this.m_LeaderBoard.gameObject.SetActive(false);
		this.m_SourcePanel.gameObject.SetActive(false);
		this.m_SourcePlayerPanel.gameObject.SetActive(false);
		this.m_SourceRewardPanel.gameObject.SetActive(false);
		this.m_WeekEndPending.SetActive(false);
		this.m_NoRewardsText.gameObject.SetActive(false);
	}

	/// <summary>
	/// If the manager is disabled, only a spinner is shown and the manager is enabled. Nothing else
	/// is built until OnWeekStateChanged runs while the manager is no longer disabled.
	/// </summary>
	public void Setup()
	{
		if (Singleton<DraftDungeonManager>.Instance.IsDisabled())
		{
			this.m_RootObject.gameObject.SetActive(false);
			this.m_LoadingSpinner.gameObject.SetActive(true);
			Singleton<DraftDungeonManager>.Instance.Enable();
			return;
		}
		this.UpdateWeekState();
		this.UpdateMain();
		this.UpdateRankAndRewards();
	}

	/// <summary>
	/// Rebuilds the floor panels, scrolls to the player's position, sets up the reward overlay and
	/// picks which of the fight and reset buttons to show.
	/// </summary>
	private void UpdateMain()
	{
		this.m_RootObject.gameObject.SetActive(true);
		this.m_LoadingSpinner.gameObject.SetActive(false);
		DraftDungeonManager instance = Singleton<DraftDungeonManager>.Instance;
		this.m_ScoreText.text = instance.GetHighScore().ToString();
		this.m_LeagueIcon.SetSprite(PvpDB.GetLeagueAccountBadge(instance.GetPvPTier()), false);
		this.m_WeekEndLeagueIcon.SetSprite(PvpDB.GetLeagueAccountBadge(instance.GetPvPTier()), false);
		int availableHeroCount = 0;
		// A stuck run counts as zero heroes available, which also turns the text red below.
		if (!instance.IsStuck())
		{
			availableHeroCount = instance.GetAvailableHeroCount();
		}
		this.m_HeroesAvailableText.text = string.Format("<size=28>{0}</size><color=#ffffff>/{1}</color>", availableHeroCount, BlitzHelper.currentUser.units.Count);
		this.m_HeroesAvailableText.color = ((availableHeroCount == 0) ? ColorConstants.pvpTextRed : ColorConstants.rankTeal);
		foreach (listItem_DraftDungeonPanel floorPanel in this.m_FloorPanels)
		{
			UnityEngine.Object.Destroy(floorPanel.gameObject);
		}
		this.m_FloorPanels.Clear();
		List<GSDraftDungeonFloor> floors = instance.GetFloors();
		for (int i = 0; i < floors.Count; i++)
		{
			listItem_DraftDungeonPanel floorPanel = UnityEngine.Object.Instantiate<listItem_DraftDungeonPanel>(this.m_SourcePanel);
			floorPanel.transform.SetParent(this.m_SourcePanel.transform.parent, false);
			floorPanel.gameObject.SetActive(true);
			floorPanel.Initialize(floors[i], i);
			this.m_FloorPanels.Add(floorPanel);
		}
		// The freshly made panels have to be laid out before their anchor positions are read, or
		// the scroll offset below would use stale positions.
		LayoutRebuilder.ForceRebuildLayoutImmediate(this.m_SourcePanel.transform.parent as RectTransform);
		SafeZoneLayout.ForceRebuildLayout(base.gameObject);
		LayoutRebuilder.ForceRebuildLayoutImmediate(this.m_ScrollRect);
		// Centres the current floor and battle anchor in the viewport. For example, with the
		// target 900 down, a viewport 600 high and content 2000 high, the offset is 900 - 300 =
		// 600, which is inside the clamp range 0 to 1400.
		RectTransform anchor = this.GetAnchor(instance.GetFloorIndex(), instance.GetBattleIndex());
		this.m_ScrollTarget.position = anchor.position;
		float scrollOffset = -this.m_ScrollTarget.anchoredPosition.y;
		float height = this.m_ScrollRect.parent.GetComponent<RectTransform>().rect.height;
		scrollOffset -= 0.5f * height;
		scrollOffset = Mathf.Clamp(scrollOffset, 0f, this.m_ScrollRect.rect.height - height);
		this.m_ScrollRect.anchoredPosition = scrollOffset * Vector2.up;
		// The chest sprites follow the league tier. Without a rewards floor, the floor name is
		// left blank.
		if (instance.IsRewardAvailable())
		{
			this.m_RewardsChest.SetSprite(PvpDB.GetSmallLeagueChest(instance.GetPvPTier()), false);
			this.m_RewardsChestSmall.SetSprite(PvpDB.GetSmallLeagueChest(instance.GetPvPTier()), false);
			GSDraftDungeonFloor rewardsFloor = Singleton<DraftDungeonManager>.Instance.GetRewardsFloor();
			if (rewardsFloor != null)
			{
				LocUtil.LocalizeAndAssignText(this.m_RewardsFloorNumberText, rewardsFloor.floorName);
			}
			else
			{
				this.m_RewardsFloorNumberText.text = Str.EMPTY;
			}
			ZoopAnimation.ForceZoop(this.m_RewardsOverlay, true, null);
		}
		else
		{
			this.m_RewardsOverlay.SetActive(false);
		}
		// A stuck run, or a floor index past the last floor, means the run cannot go on, so only
		// reset is offered.
		if (instance.IsStuck() || instance.GetFloorIndex() >= instance.GetFloors().Count)
		{
			this.m_FightButton.gameObject.SetActive(false);
			this.m_ResetButton.gameObject.SetActive(true);
			return;
		}
		this.m_FightButton.gameObject.SetActive(true);
		this.m_ResetButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Chooses one of three week states. While the manager is locked, the pending banner is shown
	/// and everything else is hidden. While last week's reward is available, the week-end menu is
	/// opened. Otherwise both submenus are closed. Each state resets m_Timer so the pending text
	/// refreshes on the next frame.
	/// </summary>
	private void UpdateWeekState()
	{
		this.m_Timer = -1f;
		DraftDungeonManager instance = Singleton<DraftDungeonManager>.Instance;
		if (instance.IsLocked())
		{
			ZoopAnimation.StartZoop(this.m_WeekEndPending, true, null);
			this.m_WeekEndMenu.gameObject.SetActive(false);
			this.m_LeaderBoard.gameObject.SetActive(false);
			this.m_RewardsOverlay.gameObject.SetActive(false);
			return;
		}
		if (instance.IsLastWeeksRewardAvailable())
		{
			ZoopAnimation.StartZoop(this.m_WeekEndPending, false, null);
			this.m_WeekEndMenu.SetUp(null);
			this.m_LeaderBoard.gameObject.SetActive(false);
			this.m_RewardsOverlay.gameObject.SetActive(false);
			return;
		}
		ZoopAnimation.StartZoop(this.m_WeekEndPending, false, null);
		this.m_WeekEndMenu.gameObject.SetActive(false);
		this.m_LeaderBoard.gameObject.SetActive(false);
	}

	/// <summary>
	/// A pending floor reward must be claimed before the next battle, so this button claims instead
	/// of fighting.
	/// </summary>
	public void ButtonPreBattle()
	{
		if (Singleton<DraftDungeonManager>.Instance.IsRewardAvailable())
		{
			this.ButtonClaimFloorReward();
			return;
		}
		this.ButtonStartBattle();
	}

	/// <summary>
	/// Does nothing while DBTimeHelper reports dirty.
	/// </summary>
	public void ButtonStartBattle()
	{
		if (DBTimeHelper.IsDirty())
		{
			return;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.START_BATTLE);
		// Before the initial draft is done, the list is passed on empty. After it, only units that
		// have not died or been discarded are taken, at most four. Extra units and IDs missing
		// from the user's collection are logged and skipped.
		List<Character> heroes = new List<Character>(subMenu_HeroPicker.MAX_UNITS);
		if (Singleton<DraftDungeonManager>.Instance.IsInitialDraftDone())
		{
			foreach (DungeonUnit dungeonUnit in Singleton<DraftDungeonManager>.Instance.GetUsedCharacters())
			{
				if (!dungeonUnit.died && !dungeonUnit.discarded)
				{
					if (heroes.Count >= 4)
					{
						Debug.LogWarning(string.Concat(new object[]
						{
							"menu_DraftDungeon.ButtonStartBattle() More than 4 units equipped ",
							dungeonUnit.unitID,
							" ",
							dungeonUnit.hpPct
						}), null);
					}
					else
					{
						Character unit;
						if (BlitzHelper.currentUser.units.TryGetValue(dungeonUnit.unitID, out unit))
						{
							heroes.Add(unit);
						}
						else
						{
							Debug.LogWarning("menu_DraftDungeon.ButtonStartBattle() Invalid used unit " + dungeonUnit.unitID, null);
						}
					}
				}
			}
		}
		// The manager is told of the battle before the battle starts with the current floor's
		// enemy groups and map.
		Singleton<DraftDungeonManager>.Instance.StartBattle();
		BattleStart.StartDraftDungeonBattle(heroes, Singleton<DraftDungeonManager>.Instance.GetEnemyGroups(), Singleton<DraftDungeonManager>.Instance.GetCurrentFloor().mapID);
	}

	/// <summary>
	/// Opens the current week's board. ButtonLastLeaderBoard passes true to open the previous
	/// week's board.
	/// </summary>
	public void ButtonLeaderBoard()
	{
		this.m_LeaderBoard.gameObject.SetActive(true);
		this.m_LeaderBoard.SetUp(false);
	}

	public void ButtonLastLeaderBoard()
	{
		this.m_LeaderBoard.gameObject.SetActive(true);
		this.m_LeaderBoard.SetUp(true);
	}

	/// <summary>
	/// Restarts the run and rebuilds the view. It then shows the reset button and zoops it away,
	/// and DoneResetZoop zoops the fight button in.
	/// </summary>
	public void ButtonReset()
	{
		Singleton<DraftDungeonManager>.Instance.StartOver();
		this.UpdateMain();
		this.UpdatePlayers();
		this.m_FightButton.gameObject.SetActive(false);
		this.m_ResetButton.gameObject.SetActive(true);
		ZoopAnimation.StartZoop(this.m_ResetButton.gameObject, false, new Action(this.DoneResetZoop));
		// Gives Update the distance still to scroll back to the top. Update then eases the content
		// there.
		this.m_ScrollDelta = -this.m_ScrollRect.anchoredPosition.y;
	}

	private void DoneResetZoop()
	{
		ZoopAnimation.StartZoop(this.m_FightButton.gameObject, true, null);
	}

	public void ButtonBackToVillage()
	{
		this.CloseMenu();
	}

	public override void OnMenuClose()
	{
		VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
	}

	/// <summary>
	/// Sets which parts of the village top bar are visible while this menu is open.
	/// </summary>
	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
		}
	}

	private void Update()
	{
		// The bounds check keeps an out-of-range rewards index from reaching the list. While the
		// overlay is up, the rewards icon follows the reward icon of the rewarding floor panel.
		if (this.m_RewardsOverlay.activeInHierarchy && Singleton<DraftDungeonManager>.Instance.GetFloorRewardsIndex() >= 0 && Singleton<DraftDungeonManager>.Instance.GetFloorRewardsIndex() < this.m_FloorPanels.Count)
		{
			listItem_DraftDungeonPanel floorPanel = this.m_FloorPanels[Singleton<DraftDungeonManager>.Instance.GetFloorRewardsIndex()];
			this.m_RewardsIcon.position = floorPanel.m_RewardIcon.transform.position;
		}
		// Counts down one second between text refreshes. It is reset to 1 after each refresh.
		this.m_Timer -= Time.deltaTime;
		if (this.m_Timer < 0f)
		{
			this.m_TimerText.text = TimeStringConverter.SecToString(Mathf.FloorToInt(Singleton<DraftDungeonManager>.Instance.GetTimer()), TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
			if (this.m_WeekEndPending.activeInHierarchy)
			{
				this.m_WeekEndPendingText.text = string.Format(ScriptLocalization.TXT_UI_DraftDungeon_NewWeekIn, TimeStringConverter.SecToString(Mathf.FloorToInt((float)Singleton<DraftDungeonManager>.Instance.GetLockedTimer()), TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros));
			}
			this.m_Timer = 1f;
		}
		// Each frame moves the content by 2 x deltaTime of the remaining delta and shrinks the
		// delta by the same amount, clamped so it never changes sign. For example, with a delta of
		// 300 and a deltaTime of 0.016, the step is 9.6 and 290.4 is left, so the motion slows as
		// it nears the target.
		if (!global::Core.Util.Approximately(this.m_ScrollDelta, 0f))
		{
			float scrollStep = 2f * Time.deltaTime * this.m_ScrollDelta;
			this.m_ScrollRect.anchoredPosition += scrollStep * Vector2.up;
			this.m_ScrollDelta = ((this.m_ScrollDelta <= 0f) ? Mathf.Min(this.m_ScrollDelta - scrollStep, 0f) : Mathf.Max(this.m_ScrollDelta - scrollStep, 0f));
		}
	}

	/// <summary>
	/// Subscribes to dungeon and week-state changes for as long as the menu is enabled. OnDisable
	/// removes the same handlers.
	/// </summary>
	private void OnEnable()
	{
		Singleton<DraftDungeonManager>.Instance.AddDungeonChangedAction(new Action(this.OnDungeonUpdate));
		Singleton<DraftDungeonManager>.Instance.AddWeekStateChangedAction(new Action(this.OnWeekStateChanged));
	}

	private void OnApplicationQuit()
	{
		this.m_Qutting = true;
	}

	/// <summary>
	/// Delegates made from the same method on the same instance compare equal, so the new Action
	/// instances remove the ones added in OnEnable. Removal is skipped after OnApplicationQuit has
	/// set m_Qutting, so shutdown does not go through the manager singleton.
	/// </summary>
	private void OnDisable()
	{
		if (!this.m_Qutting)
		{
			Singleton<DraftDungeonManager>.Instance.RemoveDungeonChangedAction(new Action(this.OnDungeonUpdate));
			Singleton<DraftDungeonManager>.Instance.RemoveWeekStateChangedAction(new Action(this.OnWeekStateChanged));
		}
	}

	private void OnDungeonUpdate()
	{
		this.UpdatePlayers();
		this.UpdateRankAndRewards();
	}

	/// <summary>
	/// While the manager is locked, only the week state is refreshed, which leaves the pending
	/// banner up. The main view is rebuilt only when unlocked.
	/// </summary>
	private void OnWeekStateChanged()
	{
		if (Singleton<DraftDungeonManager>.Instance.IsDisabled())
		{
			return;
		}
		this.UpdateWeekState();
		if (!Singleton<DraftDungeonManager>.Instance.IsLocked())
		{
			this.UpdateMain();
			this.UpdateRankAndRewards();
			this.UpdatePlayers();
		}
	}

	/// <summary>
	/// Clamps battleIndex to the last anchor of the floor. For example, a floor with 3 anchors and
	/// battleIndex 5 gives anchor 2. A floor index past the built panels uses the end anchor of the
	/// last panel. The floor panel list must not be empty.
	/// </summary>
	private RectTransform GetAnchor(int floorIndex, int battleIndex)
	{
		RectTransform result = null;
		if (floorIndex < this.m_FloorPanels.Count)
		{
			listItem_DraftDungeonPanel floorPanel = this.m_FloorPanels[floorIndex];
			int anchorIndex = Mathf.Min(battleIndex, floorPanel.m_PlayerPanelAnchors.Length - 1);
			result = floorPanel.m_PlayerPanelAnchors[anchorIndex];
		}
		else
		{
			result = this.m_FloorPanels[this.m_FloorPanels.Count - 1].m_PlayerEndAnchor;
		}
		return result;
	}

	/// <summary>
	/// Makes one panel for each rank with a positive score, placed at that rank's floor and battle
	/// anchor. A rank counts as the current player when its score equals the current score, and as
	/// the high score when it equals the high score.
	/// </summary>
	private void UpdatePlayers()
	{
		DraftDungeonManager instance = Singleton<DraftDungeonManager>.Instance;
		foreach (DraftDungeonPlayerPanel draftDungeonPlayerPanel in this.m_PlayerPanels)
		{
			if (draftDungeonPlayerPanel != null)
			{
				UnityEngine.Object.Destroy(draftDungeonPlayerPanel.gameObject);
			}
		}
		this.m_PlayerPanels.Clear();
		List<DraftDungeonManager.RankList> ranks = instance.GetRanks();
		bool currentPlayerShown = false;
		for (int i = 0; i < ranks.Count; i++)
		{
			DraftDungeonManager.RankList rankList = ranks[i];
			if (rankList.m_Score > 0)
			{
				DraftDungeonPlayerPanel playerPanel = UnityEngine.Object.Instantiate<DraftDungeonPlayerPanel>(this.m_SourcePlayerPanel);
				playerPanel.gameObject.SetActive(true);
				playerPanel.transform.SetParent(this.m_SourcePlayerPanel.transform.parent, false);
				bool isCurrentPlayer = instance.GetCurrentScore() == rankList.m_Score;
				bool isHighScore = instance.GetHighScore() == rankList.m_Score;
				if (isCurrentPlayer)
				{
					currentPlayerShown = true;
				}
				playerPanel.Initialize(rankList.m_Rank, isCurrentPlayer, isHighScore, rankList.m_Players, this.GetAnchor(rankList.m_FloorIndex, rankList.m_BattleIndex), this.m_LeaderBoard);
				this.m_PlayerPanels.Add(playerPanel);
			}
		}
		// If no rank matched the current score, a separate panel marks the player. It sits on the
		// floor's start anchor at score zero, or otherwise on the battle anchor. It is only made
		// when the floor and battle indexes are within the built panels.
		if (!currentPlayerShown && instance.GetFloorIndex() < this.m_FloorPanels.Count)
		{
			listItem_DraftDungeonPanel floorPanel = this.m_FloorPanels[instance.GetFloorIndex()];
			if (instance.GetBattleIndex() < floorPanel.m_PlayerPanelAnchors.Length)
			{
				DraftDungeonPlayerPanel playerPanel = UnityEngine.Object.Instantiate<DraftDungeonPlayerPanel>(this.m_SourcePlayerPanel);
				playerPanel.gameObject.SetActive(true);
				playerPanel.transform.SetParent(this.m_SourcePlayerPanel.transform.parent, false);
				playerPanel.Initialize((instance.GetCurrentScore() == 0) ? floorPanel.m_PlayerStartAnchor : floorPanel.m_PlayerPanelAnchors[instance.GetBattleIndex()], this.m_LeaderBoard);
				this.m_PlayerPanels.Add(playerPanel);
			}
		}
	}

	/// <summary>
	/// With no positive high score, the rank shows "-" and the no-rewards text is shown. Otherwise
	/// it shows the current rank and the weekly rewards: coins and crowns panels, then one panel
	/// per distinct item ID from the flattened reward item.
	/// </summary>
	private void UpdateRankAndRewards()
	{
		foreach (listItem_DailyQuestReward rewardPanel in this.m_RewardPanels)
		{
			UnityEngine.Object.Destroy(rewardPanel.gameObject);
		}
		this.m_RewardPanels.Clear();
		if (Singleton<DraftDungeonManager>.Instance.GetHighScore() <= 0)
		{
			this.m_RankText.text = "-";
			this.m_NoRewardsText.gameObject.SetActive(true);
			return;
		}
		this.m_RankText.text = Singleton<DraftDungeonManager>.Instance.GetCurrentRank().ToString();
		this.m_NoRewardsText.gameObject.SetActive(false);
		GSDraftDungeonWeeklyReward currentWeeklyRewards = Singleton<DraftDungeonManager>.Instance.GetCurrentWeeklyRewards();
		if (currentWeeklyRewards != null)
		{
			menu_DraftDungeon.AddCurrencyPanel(this.m_SourceRewardPanel, this.m_RewardPanels, currentWeeklyRewards.coins, 2);
			menu_DraftDungeon.AddCurrencyPanel(this.m_SourceRewardPanel, this.m_RewardPanels, currentWeeklyRewards.crowns, 1);
			List<GSItem> rewardItems = CraftingDB.FlattenItem(currentWeeklyRewards.itemID, null);
			Dictionary<int, int> itemCounts = ItemDB.ItemCounts(rewardItems);
			HashSet<int> shownItemIDs = new HashSet<int>();
			foreach (GSItem gsitem in rewardItems)
			{
				// itemCounts is keyed by item ID, so each ID gets a single panel that shows the
				// total count for that ID.
				if (shownItemIDs.Add(gsitem.ID))
				{
					menu_DraftDungeon.AddItemPanel(this.m_SourceRewardPanel, this.m_RewardPanels, gsitem, itemCounts[gsitem.ID]);
				}
			}
		}
	}

	/// <summary>
	/// Clones the template into its parent and adds the clone to panelList, which owns it for later
	/// destruction. The sort name is built from the currency type code.
	/// </summary>
	public static listItem_DailyQuestReward AddCurrencyPanel(listItem_DailyQuestReward sourcePanel, List<listItem_DailyQuestReward> panelList, int amount, int currencyType)
	{
		listItem_DailyQuestReward rewardPanel = UnityEngine.Object.Instantiate<listItem_DailyQuestReward>(sourcePanel);
		rewardPanel.transform.SetParent(sourcePanel.transform.parent, false);
		rewardPanel.gameObject.SetActive(true);
		string currencyIconPath = global::UI.Util.GetCurrencyIconPath(currencyType);
		string countText = string.Format("x{0}", amount);
		string sortName = "currency" + currencyType;
		rewardPanel.Setup(currencyIconPath, countText, sortName);
		panelList.Add(rewardPanel);
		return rewardPanel;
	}

	/// <summary>
	/// Items without an image get no panel. In that case null is returned and panelList is left
	/// unchanged.
	/// </summary>
	public static listItem_DailyQuestReward AddItemPanel(listItem_DailyQuestReward sourcePanel, List<listItem_DailyQuestReward> panelList, GSItem rewardItem, int count)
	{
		if (Str.IsEmpty(rewardItem.img))
		{
			return null;
		}
		listItem_DailyQuestReward rewardPanel = UnityEngine.Object.Instantiate<listItem_DailyQuestReward>(sourcePanel);
		rewardPanel.transform.SetParent(sourcePanel.transform.parent, false);
		rewardPanel.gameObject.SetActive(true);
		string pathName = ItemDB.LoadSpriteImageName(rewardItem.ID, false);
		string countText = string.Format("x{0}", count);
		string displayName = rewardItem.localizedDisplayName;
		string description = rewardItem.localizedDisplayDescription;
		string img = rewardItem.img;
		rewardPanel.Setup(pathName, countText, displayName, description, img);
		panelList.Add(rewardPanel);
		return rewardPanel;
	}

	/// <summary>
	/// Hides the small loader and the rewards overlay, then zoops in the claimed icon of every
	/// floor below the current floor index that has a panel.
	/// </summary>
	private void FloorRewardsDone()
	{
		Singleton<LoadingManager>.Instance.HideSmallLoad(null);
		this.m_RewardsOverlay.SetActive(false);
		for (int i = 0; i < Singleton<DraftDungeonManager>.Instance.GetFloorIndex(); i++)
		{
			if (i >= this.m_FloorPanels.Count)
			{
				break;
			}
			ZoopAnimation.ForceZoop(this.m_FloorPanels[i].m_ClaimedIcon.gameObject, true, null);
		}
	}

	/// <summary>
	/// A non-null reward means a server request is running, so the loader stays up until
	/// OnRewardClaimed. A null reward closes the flow at once and logs.
	/// </summary>
	public void ButtonClaimFloorReward()
	{
		GSDraftDungeonReward gsdraftDungeonFloor = Singleton<DraftDungeonManager>.Instance.ClaimFloorReward(new Action<ServerObj_Response>(this.OnRewardClaimed));
		if (gsdraftDungeonFloor != null)
		{
			Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
			return;
		}
		this.FloorRewardsDone();
		Debug.LogError("menu_DraftDungeon.ButtonClaimFloorReward() No rewards for floor", null);
	}

	/// <summary>
	/// A response that added neither currency nor items ends the flow without a reward screen.
	/// Otherwise the response is kept in m_Reward until the reward sequence screen is opened.
	/// </summary>
	private void OnRewardClaimed(ServerObj_Response response)
	{
		if ((response.curAdded == null || response.curAdded.Length == 0) && (response.itemsAdded == null || response.itemsAdded.Length == 0))
		{
			this.FloorRewardsDone();
			Debug.LogError("menu_DraftDungeon.OnRewardClaimed() Server did not give weekly rewards", null);
			return;
		}
		this.m_Reward = response;
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, new Action<RewardSequenceScreen>(this.StartRewardSequence));
	}

	/// <summary>
	/// The sequence is skinned by league tier. m_Reward is cleared once it has been handed over,
	/// and EndRewardSequence finishes the claim through FloorRewardsDone.
	/// </summary>
	private void StartRewardSequence(RewardSequenceScreen rewardSequenceScreen)
	{
		rewardSequenceScreen.Setup(this.m_Reward, global::RewardSequenceScreen.GetSkinForPvpTier(Singleton<DraftDungeonManager>.Instance.GetPvPTier()), new System.Action(this.EndRewardSequence), null, false);
		this.m_Reward = null;
	}

	private void EndRewardSequence()
	{
		this.FloorRewardsDone();
	}

	/// <summary>
	/// The tooltip gets the exact text shown, rich text tags included.
	/// </summary>
	public void ButtonHeroesAvailableToolTip()
	{
		this.m_HeroesAvailableToolTip.Initialize(this.m_HeroesAvailableText.text);
	}

	/// <summary>
	/// Sets the manager's end time to 30, which lets the week-end state be reached on demand.
	/// </summary>
	public void ButtonEndWeekTest()
	{
		Singleton<DraftDungeonManager>.Instance.SetEndTime(30);
	}

	/// <summary>
	/// Runs the base behaviour first, then tells DraftDungeonManager to notify that an action is
	/// available.
	/// </summary>
	public override void OnEnterVillage()
	{
		base.OnEnterVillage();
		DraftDungeonManager.NotifyActionAvailable();
	}
}
