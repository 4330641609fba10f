/*
 * Runs the PvP arena main menu. Setup fills the player header, the daily chest progress, the
 * guild, the placement progress and any pending gauntlet chest rewards. It then either shows the
 * placement-match panel or fetches the current brawl and passes it through the static
 * OnSetupWithBrawl to SetupWithBrawl. SetupWithBrawl caches the brawl, records the best rank and
 * trophies, builds the reward row for the player's rank and may open season rewards before
 * clearing the refreshing flag. Update counts down the chest reset and refetches the brawl by the
 * same path once nextRefresh passes. StartMatchmaking uses isMatchmaking and CheckMax to gate the
 * opponent request that leads to ShowVersusMenu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UnityEngine.UI;
using Spine.Unity;
using Newtonsoft.Json;
using Core;

public partial class menu_Pvp : GameMenu, IGameMenu
{
	/// <summary>
	/// Config property giving how many daily chests CheckMax loops over.
	/// </summary>
	private static readonly string GAUNTLET_CHEST_COUNT_PROPERTY = "daily pvp chest count";
	/// <summary>
	/// PlayerPrefs key holding the server response JSON for rewards not yet collected; Setup reads
	/// it and StartRewardSequence clears it.
	/// </summary>
	public static readonly string UNCOLLECTED_REWARDS_JSON_KEY = "UncollectedPvpRewards";
	/// <summary>
	/// Format for a chest's cumulative kill requirement; {0} takes the 1-based chest number, so
	/// index 0 reads the property for chest 1.
	/// </summary>
	private static readonly string GAUNTLET_CHEST_REQUIREMENTS_PROPERY = "daily pvp chest {0} kills required";

	/// <summary>
	/// chestSecondsRemaining starts at infinity, which is above zero, so UpdateChestTimer does not
	/// zero the daily kills before ShowDailyChestProgress has set a real countdown.
	/// </summary>
	public menu_Pvp()
	{
		chestSecondsRemaining = float.PositiveInfinity;
		placementCompleted = true;
		refreshInterval = 60;
		testCD = 3.0f;
	}

	public void Awake()
	{
	}

	/// <summary>
	/// Clearing isMatchmaking here lets a menu that was deactivated after opening the versus screen
	/// start matchmaking again when it is shown.
	/// </summary>
	void OnEnable()
	{
		isClosing = false;
		isMatchmaking = false;
	}

	public void ChangeTopConfig()
	{
		// Only acts when a VillageManager exists; it shows the top bar with the given flags and
		// hides the bottom bar.
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false);
			VillageManager.Instance.SetBottomVisible(false);
		}
	}

	public override void CloseMenu()
	{
		// isClosing is set before the base close runs; the skill gem tutorial check is forced
		// afterwards.
		isClosing = true;
		base.CloseMenu();
		IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SKILL_GEM);
	}

	//BLTZ-2270: clear notification
	void OnDisable()
	{
		// Clears the new-item Pvp notifications whenever the menu is disabled, but only if an
		// AlertManager exists.
		if (AlertManager.Get())
			AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.Pvp);
	}

	public void Setup()
	{
		// Keeps Update from starting its periodic refetch until SetupWithBrawl clears the flag. In
		// the placement branch no brawl is fetched here, so the flag stays set.
		refreshing = true;

		playerNameText.text = BlitzHelper.currentUser.GetUsername();
		trophyCountText.text = BlitzHelper.currentUser.pvpTrophies.ToString("N0");

		ShowDailyChestProgress();
		SetupProgressionEventDailyActionInfo();

		if (BlitzHelper.currentUser.guild != null)
		{
			playerGuildText.text = BlitzHelper.currentUser.guild.guildInfo.name;
			playerGuildImage.gameObject.SetActive(true);
			int flag = BlitzHelper.currentUser.guild.guildInfo.flag;
			playerGuildImage.SetSprite(VillageManager.Instance.GetGuildFlag(flag));
			noGuildImage.SetActive(false);
		}
		else
		{
			playerGuildText.text = ScriptLocalization.TXT_SCRIPTS_Generic_NoGuild;
			playerGuildImage.gameObject.SetActive(false);
			noGuildImage.SetActive(true);
		}

		// Counts the placement match keys the user holds. For example, holding 3 of 5 keys gives
		// 3, which is below the length, so the placement panel is shown.
		placementProgress = 0;
		for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
		{
			if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
			{
				placementProgress++;
			}
		}

		// Arena objects start out unavailable. The placement branch turns them back on, and the
		// brawl branch leaves that to SetupWithBrawl.
		SetupArenaAvailableGameObjects(false);

		m_UnavailableText.SetActive(false);

		if (placementProgress < DB.PvpDB.s_PlacementMatchkeys.Length)
		{
			placementMatchMenu.gameObject.SetActive(true);
			// The panel receives the current count and the last stored count, and then the current
			// count is saved for the next Setup.
			placementMatchMenu.Setup(placementProgress, PlayerPrefs.GetInt("pvphighestplacementshown", 0));
			PlayerPrefs.SetInt("pvphighestplacementshown", placementProgress);

			rankBackground.SetActive(false);
			SetupArenaAvailableGameObjects(true);
		}
		else
		{
			placementMatchMenu.gameObject.SetActive(false);
			rankBackground.SetActive(true);
			// Input stays blocked while the brawl request is pending and is released in the
			// callback, whether or not a brawl came back.
			LoadingManager.Instance.EnableInputBlocker();
			BrawlManager.Instance.GetBrawl(delegate (Brawl brawl)
			{
				LoadingManager.Instance.DisableInputBlocker();
				if (brawl == null)
				{
					m_UnavailableText.SetActive(true);
					// Passes CloseMenu as the callback, so a missing brawl can close this menu.
					BrawlManager.Instance.HandleNullBrawlResponse(CloseMenu);
				}
				else
				{
					// The first load after placement is animated.
					OnSetupWithBrawl(brawl, true);
				}
			});
		}

		// Objects and buttons that need finished placement are hidden or made non-interactable
		// until every placement key is held.
		placementCompleted = placementProgress >= DB.PvpDB.s_PlacementMatchkeys.Length;
		foreach (GameObject prePlacementObject in disabledPrePlacementObjects)
		{
			prePlacementObject.SetActive(placementCompleted);
		}
		foreach (Button button in notInteractablePrePlacementObjects)
		{
			button.interactable = placementCompleted;
		}

		//////////////////////////////////////////
		// BEGIN Gauntlet rewards section
		//////////////////////////////////////////
		string rewardsJson = PlayerPrefs.GetString(UNCOLLECTED_REWARDS_JSON_KEY);
		// Any non-empty stored JSON is treated as pending rewards and shown as a chest button.
		if (!Str.IsEmpty(rewardsJson))
		{
			ActivateGauntletChestButton(rewardsJson);
		}
		else
		{
			gauntletChestButton.gameObject.SetActive(false);
		}
		//////////////////////////////////////////
		// END Gauntlet rewards section
		//////////////////////////////////////////

		//////////////////////////////////////////
		// BEGIN Profile section
		//////////////////////////////////////////
		PlayerAvatar newAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
		// Tapping the local avatar goes to OnPlayerAvatarClicked, which opens the user's own
		// profile.
		newAvatar.SetupForLocalUser(true, OnPlayerAvatarClicked);
		//////////////////////////////////////////
		// END Profile section
		//////////////////////////////////////////
	}

	/// <summary>
	/// When EndWeek is true, the header shows the Big Brawl title and the gilding and effects are
	/// enabled; otherwise it shows the weekly title with those effects off.
	/// </summary>
	private void SetBigBrawlOn(bool EndWeek)
	{
		if (EndWeek)
		{
			m_MenuHeader.LocalizeAndAssignText(Localize.TermModification.ToUpper, "TXT_UI_PvpMenu_BigBrawl");
		}
		else
		{
			m_MenuHeader.LocalizeAndAssignText(Localize.TermModification.ToUpper, "TXT_UI_Pvp_WeeklyBrawl");
		}

		m_BannerGilding.SetActive(EndWeek);
		m_FightButtonFX.gameObject.SetActive(EndWeek);
		m_MenuHeaderFX.gameObject.SetActive(EndWeek);
	}

	public void ButtonGauntletChest()
	{
		// Acts only while the button is visible and interactable, and it disables the button
		// before the despawn animation plays, so a second tap does nothing.
		if (gauntletChestButton.gameObject.activeSelf && gauntletChestButton.interactable)
		{
			gauntletChestButton.interactable = false;
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			gauntletChestDespawnAnimation.Play();
		}
	}

	public void InitializeRewardsSequenceEvent()
	{
		// StartRewardSequence receives the screen once the reward sequence menu is open.
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, StartRewardSequence);
	}

	/// <summary>
	/// Activates the gauntlet chest button, which is the UI element that will activate the reward sequence when pressed.
	/// </summary>
	/// <param name="rewardsJson">The raw JSON object from the server containing the tier information and the actual items gained for each reward chest.</param>
	private void ActivateGauntletChestButton(string rewardsJson)
	{
		// The response is parsed with the server's BoolConverter, and null values are skipped
		// instead of being written over defaults.
		JsonSerializerSettings settings = new JsonSerializerSettings();
		settings.Converters.Add(new ServerManager.BoolConverter());
		settings.NullValueHandling = NullValueHandling.Ignore;

		// The parsed response is kept in rewardsResponseObj until StartRewardSequence hands it to
		// the reward screen.
		rewardsResponseObj = JsonConvert.DeserializeObject<ServerObjects.ServerObj_Response>(rewardsJson, settings);

		//HACK: The Battle End Loot itemsAdded are already processed to update the user.keys when processed with applyRewardKeysToUser,
		//therefore, need to remove the Battle loot before instigating the reward sequence to avoid adding duplicate items that were already saved
		List<ServerObjects.itemsAddedObj> rawItemData = new List<ServerObjects.itemsAddedObj>(rewardsResponseObj.itemsAdded);
		rawItemData.RemoveAll(item => RewardSequencePVP2.IsBattleEndItem(item.itemID));
		rewardsResponseObj.itemsAdded = rawItemData.ToArray();

		gauntletChestButton.interactable = true;
		gauntletChestButton.gameObject.SetActive(true);

		// The same tier skin is used here and in StartRewardSequence, so the chest and the reward
		// screen match.
		RewardSequenceScreen.Skintype skinColor = RewardSequenceScreen.GetSkinForPvpTier(rewardsResponseObj.pvpTier);
		gauntletChestSpawnAnimation.SetSpineSkin(0, skinColor.ToString());
		gauntletChestSpawnAnimation.Play();
	}

	/// <summary>
	/// Starts the reward sequence when the gauntlet chest animation finishes it's despawn event.
	/// </summary>
	/// <param name="rewardSequenceScreen">An instantiated RewardSequenceScreen</param>
	private void StartRewardSequence(RewardSequenceScreen rewardSequenceScreen)
	{
		LoadingManager.Instance.HideSmallLoad();

		RewardSequenceScreen.Skintype skinColor = RewardSequenceScreen.GetSkinForPvpTier(rewardsResponseObj.pvpTier);
		// The screen gets the parsed rewards before the stored copies are cleared below.
		rewardSequenceScreen.Setup(rewardsResponseObj, skinColor, EndRewardSequence);

		// The stored JSON, the button and the parsed object are all cleared, so the same rewards
		// are not offered again by this menu.
		PlayerPrefs.SetString(UNCOLLECTED_REWARDS_JSON_KEY, null);
		gauntletChestButton.gameObject.SetActive(false);
		rewardsResponseObj = null;
	}

	/// <summary>
	/// Called at the end of the reward sequence
	/// </summary>
	private void EndRewardSequence()
	{

	}

	private void SetupWithBrawl(Brawl brawl, bool animated)
	{
		// A null brawl marks the arena unavailable and hands closing over to the null-brawl
		// handler; the rest of the setup is skipped.
		if (brawl == null)
		{
			m_UnavailableText.SetActive(true);
			SetupArenaAvailableGameObjects(false);
			BrawlManager.Instance.HandleNullBrawlResponse(CloseMenu);
			return;
		}
		m_UnavailableText.SetActive(false);
		SetupArenaAvailableGameObjects(true);

		// The next periodic refetch in Update is due refreshInterval after the current DB
		// timestamp.
		nextRefresh = DBTimeHelper.GetCurrentDBTimestamp() + refreshInterval;
		m_PvpSeasonButton.SetActive(false);

		// A tier of zero, a missing user list or one without the current user disables the
		// leaderboard, and the rewards, rank prefs and CachedBrawl are not updated.
		BrawlUser player = brawl.UserByID(BlitzHelper.currentUser.ID);
		if (brawl != null && brawl.tier > 0 && brawl.users != null && player != null)
		{
			CachedBrawl = brawl;

			currentTier = brawl.tier;

			// A lower rank is better, and the default of 100 means only a rank below 100 is
			// recorded. For example, rank 42 is stored, and a later rank 57 leaves 42 in place.
			if (player.rank < PlayerPrefs.GetInt("highestPVPRank", 100))
			{
				PlayerPrefs.SetInt("highestPVPRank", player.rank);
			}

			if (BlitzHelper.currentUser.pvpTrophies > PlayerPrefs.GetInt("highestPVPTrophies", 0))
			{
				PlayerPrefs.SetInt("highestPVPTrophies", BlitzHelper.currentUser.pvpTrophies);
			}

			int hPvpTrophies = PlayerPrefs.GetInt("highestPVPTrophies", 0);
			int hPvpRank = PlayerPrefs.GetInt("highestPVPRank", 100);
			// Set to false only when the player holds rank 1.
			weeklyHeroRewardAdded = (player.rank == 1) ? false : true;

			txtToolTipTourny_CurrentRank.text = player.rank.ToString();
			txtToolTipTourny_HighestRank.text = hPvpRank.ToString();
			txtToolTipTourny_CurrentTrophies.text = BlitzHelper.currentUser.pvpTrophies.ToString();
			txtToolTipTourny_HighestTrophies.text = hPvpTrophies.ToString();

			//Grab rewards based on rank info:
			foreach (Transform trans in currentRewardsParent)
			{
				// Rewards from a previous refresh are destroyed before the row is rebuilt.
				Destroy(trans.gameObject);
			}
			List<GSTournamentWeekReward> gsTournyRewardData = GSTournamentWeekReward.GetTournamentRewards(brawl.tier);
			// Picks the first band whose rankMin..rankMax includes the player's rank; for example,
			// rank 7 matches a 4–10 band. If no band matches, no reward row is built.
			GSTournamentWeekReward gsRewardBasedOnRank = gsTournyRewardData.FirstOrDefault(x => player.rank >= x.rankMin && player.rank <= x.rankMax);

			if (gsRewardBasedOnRank != null)
			{
				DB.PvpDB.pvpTournyRewardItem[] rewardList = GetRewardList(gsRewardBasedOnRank);
				List<GSItem> itemsToDisplay = new List<GSItem>();
				foreach (DB.PvpDB.pvpTournyRewardItem rewardPair in rewardList)
				{
					// Null slots are skipped; slot 0 is null when the band has no item and no hero
					// applies.
					if (rewardPair != null) itemsToDisplay.Add(DB.ItemDB.GetItem(rewardPair.itemID));
				}

				foreach (GSItem item in itemsToDisplay)
				{
					GameObject itemGO = Instantiate(m_PvpRewardListItemPrefab);
					listItem_PvpMainHorizontalReward itemReward = itemGO.GetComponent<listItem_PvpMainHorizontalReward>();
					itemReward.m_Background.SetActive(true);
					itemReward.SetupWithItem(item, 1);

					Vector3 quantityPosition = itemReward.quantityText.rectTransform.localPosition;

					quantityPosition.x = 90;
					

					// Parenting with worldPositionStays false, then resetting scale and rotation,
					// keeps each item's layout relative to the reward row.
					itemGO.transform.SetParent(currentRewardsParent, false);
					itemGO.transform.localScale = Vector3.one;
					itemGO.transform.rotation = Quaternion.identity;
				}

			}

			// A season with a positive ID shows the season button and picks the header style. The
			// season rewards popup opens once per season for the start week, or else for the end
			// week, and the matching pref is marked so it does not open again.
			if(CachedBrawl.season != null && CachedBrawl.season.ID > 0)
			{
				m_PvpSeasonButton.SetActive(true);

				SetBigBrawlOn(CachedBrawl.season.BigBrawlIsActive());

				if (CanShowSeasonRewardsForStartWeek())
				{
					ShowSeasonRewards();
					MarkSeasonRewardsSeenForStartWeek();
				}
				else if (CanShowSeasonRewardsForEndWeek())
				{
					ShowSeasonRewards();
					MarkSeasonRewardsSeenForEndWeek();
				}
			}
		}
		else
		{
			// Without a usable tier or player entry, the leaderboard button is disabled.
			leaderboardButton.interactable = false;
		}

		// show message if last Brawl has ended
		if (BrawlManager.Instance.AreBrawlRewardsReady()
			|| BrawlManager.Instance.AreSeasonRewardsReady())
		{
			BrawlManager.Instance.GetEndedBrawl(delegate (ServerObjects.ServerObj_Response resp)
			{
				// A failed or missing response is ignored and no end screen is shown.
				if (resp == null || !resp.success)
				{
					return;
				}

				// if the season has ended as defined by the server, then show the season rewards rather than the tournament rewards
				if (resp.season != null
					&& resp.week >= resp.season.StartWeek + resp.season.WeeksPerSeason)
				{
					subMenuSeasonsLeaderboard.Setup(resp);
				}
				else if (resp.endedBrawl != null)
				{
					subMenuTournamentEnd.Setup(resp);
				}
			});
		}

		// Update later reads this to decide whether bonus banners zoop in or just appear.
		this.needsToAnimate = animated;

		if (animated)
		{
			// hide the load
			LoadingManager.Instance.HideSmallLoad();

			mainWindow.gameObject.SetActive(false);

			// The leaderboard is filled and the tutorial story runs only after the zoop-in has
			// finished.
			ZoopAnimation.StartZoop(mainWindow, true, () =>
			{
				FillMiniLeaderboard(brawl, animated);
				DB.StoryDB.DoTutorialStoryIfNotDone("PvP Main Screen");
			});

		}
		else
		{
			// hide the load
			LoadingManager.Instance.HideSmallLoad();

			mainWindow.gameObject.SetActive(true);
			FillMiniLeaderboard(brawl, animated);
			DB.StoryDB.DoTutorialStoryIfNotDone("PvP Main Screen");
		}
		// Cleared right away, even when the leaderboard fill is still waiting on the animation.
		refreshing = false;
	}

	private DB.PvpDB.pvpTournyRewardItem[] GetRewardList(GSTournamentWeekReward rewardData)
	{
		// Needs at least three columns: slot 0 holds the item or hero, slot 1 the coins and slot 2
		// the crowns. Slot 0 stays null when the band has no item and there is no rank-1 hero.
		DB.PvpDB.pvpTournyRewardItem[] rewardList = new DB.PvpDB.pvpTournyRewardItem[GSTournamentWeekReward.s_RewardColumns];

		//setup item 1: typically a skin or item
		DB.PvpDB.pvpTournyRewardItem newReward = new DB.PvpDB.pvpTournyRewardItem();
		if(rewardData.itemID > 0)
		{
			newReward.itemID = rewardData.itemID;
			newReward.quantity = 1;
			rewardList[0] = newReward;
		}
		else
		{
			//if rank 1, show hero
			if (rewardData.rankMax == 1 && rewardData.rankMin == 1)
			{
				GSItem hero = AddHeroReward();
				if (hero != null)
				{
					newReward.itemID = hero.ID;
					newReward.quantity = 1;
					rewardList[0] = newReward;
				}
			}
		}

		DB.PvpDB.pvpTournyRewardItem coinReward = new DB.PvpDB.pvpTournyRewardItem();
		GSItem coinItem = GSItem.GetCurrency(LocalUser.CurrencyEnum.coins, rewardData.coins);
		coinReward.itemID = coinItem.ID;
		coinReward.quantity = rewardData.coins;
		rewardList[1] = coinReward;

		DB.PvpDB.pvpTournyRewardItem crownReward = new DB.PvpDB.pvpTournyRewardItem();
		GSItem crownItem = GSItem.GetCurrency(LocalUser.CurrencyEnum.crowns, rewardData.crowns);
		crownReward.itemID = crownItem.ID;
		crownReward.quantity = rewardData.crowns;
		rewardList[2] = crownReward;

		return rewardList;
	}

	public GSItem AddHeroReward()
	{
		// Reads the cached brawl's tier-to-character map and returns the item of the character
		// listed for the brawl's own tier, skipping empty IDs. It returns null if anything is
		// missing, and it changes no state.
		Brawl brawl = BrawlManager.Instance.GetBrawlCache();
		if (brawl != null && brawl.parentResponse != null && brawl.parentResponse.weekHeroRewardIDs != null)
		{
			foreach (KeyValuePair<int, string> pair in brawl.parentResponse.weekHeroRewardIDs)
			{
				if (pair.Value != Str.EMPTY)
				{
					if (brawl.tier == pair.Key)
					{
						//Get Character, return its item
						GSCharacter GSChar = GSStaticData<GSCharacter>.ByID(pair.Value);
						return DB.ItemDB.GetItem(GSChar.itemID);
					}
				}
			}
		}
		return null;
	}

	public static void OnSetupWithBrawl(Brawl brawl, bool animated = false)
	{
		// Entry point for the Setup and Update callbacks; it does nothing if the Pvp menu instance
		// cannot be found.
		menu_Pvp menu = VillageManager.Instance.GetMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp);

		if (menu != null)
			menu.SetupWithBrawl(brawl, animated);
	}

	private void SetupProgressionEventDailyActionInfo()
	{
		if (m_ProgressionEventDailyActionInfo != null)
		{
			// Shows the daily action info for the first main-phase progression event of type
			// pvp_kills and hides it when there is none.
			List<ProgressionEvent> progressionEvents = GSSchedule.GetPhaseAll<ProgressionEvent>(ScheduleState.MainPhase);

			bool progressionEventFound = false;
			for (int i = 0; i < progressionEvents.Count; i++)
			{
				if (progressionEvents[i].progressionType == GSProgressionEvent.ProgressionType.pvp_kills)
				{
					m_ProgressionEventDailyActionInfo.Setup(progressionEvents[i]);
					progressionEventFound = true;
					break;
				}
			}

			m_ProgressionEventDailyActionInfo.gameObject.SetActive(progressionEventFound);
		}
	}

	private static readonly string PREVIOUS_KILLS_FOR_DAILY_CHEST = "PREVIOUS_KILLS_FOR_DAILY_CHEST";
	private void ShowDailyChestProgress()
	{
		int previousKillRequirement = 0;
		int killsToGoToTargetChest = 0;

		// Requirements are cumulative, so each segment's weight is the gap from the previous
		// requirement. For example, 5, 15 and 30 give weights 5, 10 and 15. The target is the
		// first requirement the user has not reached: with 7 kills it becomes 5, then 15, and
		// stays at 15, so the text reads 7 / 15.
		for (int i = 0; i < gauntletChests.Length; i++)
		{
			int killRequirementForChest = i + 1;

			int killsToGoForChest = GSProperties.ByIdAsInt(string.Format(GAUNTLET_CHEST_REQUIREMENTS_PROPERY, killRequirementForChest));

			gauntletChests[i].Initialize(killRequirementForChest, killsToGoForChest, BlitzHelper.currentUser.pvpDailyKills >= killsToGoForChest);

			progressBar.SetSegmentFillWeight(i, killsToGoForChest - previousKillRequirement);
			previousKillRequirement = killsToGoForChest;

			if (killsToGoToTargetChest <= BlitzHelper.currentUser.pvpDailyKills)
			{
				killsToGoToTargetChest = killsToGoForChest;
			}
		}

		progressBarText.text = string.Format(ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletProgress, GameUtil.FormatNumber(BlitzHelper.currentUser.pvpDailyKills) + " / " + GameUtil.FormatNumber(killsToGoToTargetChest));
		
		// The bar animates from the kill count stored on the last call when that count has
		// changed; otherwise the fill is set directly. The count is then stored for the next call.
		if (PlayerPrefs.GetInt(PREVIOUS_KILLS_FOR_DAILY_CHEST, 0) != BlitzHelper.currentUser.pvpDailyKills)
		{
			progressBar.FillOverTime(PlayerPrefs.GetInt(PREVIOUS_KILLS_FOR_DAILY_CHEST, 0), BlitzHelper.currentUser.pvpDailyKills, (int) progressBar.GetSummedFillWeight());
		}
		else
		{
			progressBar.m_FillAmount = BlitzHelper.currentUser.pvpDailyKills/progressBar.GetSummedFillWeight();
		}

		PlayerPrefs.SetInt(PREVIOUS_KILLS_FOR_DAILY_CHEST, BlitzHelper.currentUser.pvpDailyKills);

		// A reset timestamp of zero sets the countdown to zero, so UpdateChestTimer's expired
		// branch zeroes the daily kills on the next frame.
		if (BlitzHelper.currentUser.pvpChestResetTS != 0)
		{
			chestSecondsRemaining = GetSecondsTillChestReset();
		}
		else
		{
			chestSecondsRemaining = 0;
		}
	}

	private void FillMiniLeaderboard(Brawl brawl, bool animated)
	{
		LeagueHeaderData headerData = new LeagueHeaderData();
		headerData.brawl = brawl;

		leagueHeader.Setup(headerData);

		// currentTier comes from the last brawl that SetupWithBrawl accepted; a brawl with tier 0
		// does not change it.
		leagueChest.SetSprite(DB.PvpDB.GetLeagueChest(currentTier));
		rankImage.SetSprite(DB.PvpDB.GetLeagueAccountIcon(currentTier));

		BrawlUser player = brawl.UserByID(BlitzHelper.currentUser.ID);
		if (player == null)
		{
			Debug.LogError("menu_Pvp.FillMiniLeaderboard: Current user does not exist in the current brawl.");
		}
		else
		{
			rankNumberText.text = player.rank.ToString();
		}
	}

	public void StartMatchmaking()
	{
		// Blocks re-entry while an opponent request is pending. The flag is cleared by CheckMax's
		// callback, a failed request, a missing opponent, the versus menu, or OnEnable.
		if (isMatchmaking)
		{
			return;
		}

		// CheckMax gets a callback that clears the flag if the kill cap blocks this attempt.
		if (CheckMax(() => { isMatchmaking = false; }))
		{
			LoadingManager.Instance.ShowSmallLoad(0.6f);
			isMatchmaking = true;
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

			//Start matchmaking:

			placementProgress = 0;
			for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
			{
				if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
				{
					placementProgress++;
				}
			}

			BrawlManager.Instance.UpdateOpponent(resp =>
			{
				if (resp != null && resp.success)
				{
					// In ShowVersusMenu the reset callback runs only when there is no opponent. On
					// success this menu is deactivated once the versus menu opens, and OnEnable
					// clears the flag when it is shown again.
					ShowVersusMenu(resp, placementProgress, () => { isMatchmaking = false; }, () => { gameObject.SetActive(false); });
				}
				else
				{
					LoadingManager.Instance.HideSmallLoad();
					isMatchmaking = false;
					m_UnavailableText.SetActive(true);
					SetupArenaAvailableGameObjects(false);
					BrawlManager.Instance.HandleNullBrawlResponse();
				}
			});
		}
	}

	public static void ShowVersusMenu(ServerObjects.ServerObj_Response resp, int placementProgress, System.Action resetMatchmaking = null, System.Action deactivateMenu = null, bool closeToVillage = false)
	{
		// A missing response or missing opponent data releases input, resets matchmaking and shows
		// a no-opponent popup that hides the small load when dismissed.
		if (resp == null || resp.oppData == null)
		{
			LoadingManager.Instance.DisableInputBlocker();

			if (resetMatchmaking != null)
			{
				resetMatchmaking.Invoke();
			}

			Debug.LogError((resp != null) ? "menu_Pvp.StartMatchmaking: Matchmaking opponent data is null." : "menu_Pvp.StartMatchmaking: Matchmaking response is null.");

			PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ArenaIssue, ScriptLocalization.TXT_SCRIPTS_Connection_NoOpponent, () =>
			{
				LoadingManager.Instance.HideSmallLoad();
			});
		}
		else
		{
			VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, (menu) =>
			{
				menu.Setup(resp, null, closeToVillage);

				if (deactivateMenu != null)
				{
					deactivateMenu.Invoke();
				}
			});
		}
	}
	public static float GetSecondsTillChestReset()
	{
		// Seconds from now until the user's daily chest reset timestamp.
		return DBTimeHelper.SecondsUntilTimestamp(BlitzHelper.currentUser.pvpChestResetTS);
	}

	/// <summary>
	/// Checks whether the user has reached the daily kill maximum; if so, shows a tooltip and resets matchmaking.
	/// </summary>
	/// <returns>True if matchmaking may proceed.</returns>
	public static bool CheckMax(System.Action resetMatchmaking = null)
	{
		bool stillMaxed = false;
		bool scheduableStillMaxed = false;
		int pvpMax = BlitzPlayerPrefs.GetInt("PVPKillsMax", 0);
		int scheduableMax = BlitzPlayerPrefs.GetInt("ScheduableKillsMax", 0);

		// PVPKillsMax holds the timestamp of the last max-kills tooltip and is compared against
		// the chest reset timestamp, so a max recorded before the coming reset still holds.
		// stillMaxed depends on this comparison together with the kill check below.
		if (pvpMax < BlitzHelper.currentUser.pvpChestResetTS)
		{
			stillMaxed = true;
		}

		if (scheduableMax < GetSecondsTillChestReset())
		{
			scheduableStillMaxed = true;
		}

		int previousKillRequirement = 0;
		int killsToGoToTargetChest = 0;

		// Uses the same target rule as ShowDailyChestProgress, so the target reaches the last
		// requirement only once every earlier chest is met. For example, with requirements 5, 15
		// and 30, 30 kills make the cap check true and 29 kills do not.
		for (int i = 0; i < GSProperties.ByIdAsInt(GAUNTLET_CHEST_COUNT_PROPERTY); i++)
		{
			int killRequirementForChest = i + 1;

			int killsToGoForChest = GSProperties.ByIdAsInt(string.Format(GAUNTLET_CHEST_REQUIREMENTS_PROPERY, killRequirementForChest));

			previousKillRequirement = killsToGoForChest;
			if (killsToGoToTargetChest <= BlitzHelper.currentUser.pvpDailyKills)
			{
				killsToGoToTargetChest = killsToGoForChest;
			}

		}

		// Input is unblocked whether or not matchmaking may go on.
		LoadingManager.Instance.DisableInputBlocker();

		if (stillMaxed && BlitzHelper.currentUser.pvpDailyKills >= killsToGoToTargetChest)
		{
			Tooltip.Get().OpenTooltip("ArenaMaxKill");
			// Records the current DB timestamp, which later calls compare with the chest reset
			// timestamp.
			BlitzPlayerPrefs.SetInt("PVPKillsMax", (int)DBTimeHelper.GetCurrentDBTimestamp());
			if (resetMatchmaking != null)
			{
				resetMatchmaking.Invoke();
			}
			return false;
		}
		return true;
	}

	public void ShowBattleLogs()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		LoadingManager.Instance.ShowSmallLoad(0.6f);
		VillageManager.Instance.OpenMenu<menu_PvpBattleLogs>(VillageManager.MenuType.Menu_PvpBattleLogs, (menu) =>
		{
			menu.Setup();
		});
	}

	public void ShowTournamentRewards()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		submenuPvpTournyRewards.gameObject.SetActive(true);
	}

	public void ButtonGauntletInfo()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		submenuGauntletInfo.Open();
	}

	public void ShowLeaderboard()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		Brawl brawl = BrawlManager.Instance.GetBrawlCache();
		// Uses season 0 when there is no cached brawl or season.
		int season = brawl == null || brawl.season == null ? 0 : brawl.season.ID;

		VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard,
			menu => menu.Setup(null, "brawl", season));
	}

	/// <summary>
	/// Same as the parameterless overload, but with a caller-chosen leaderboard state instead of
	/// "brawl".
	/// </summary>
	public void ShowLeaderboard(string state)
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		Brawl brawl = BrawlManager.Instance.GetBrawlCache();
		int season = brawl == null || brawl.season == null ? 0 : brawl.season.ID;

		VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard,
			menu => menu.Setup(null, state, season));
	}

	public void ShowSeasonRewards()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// SetupWithBrawl also calls this automatically, so the button sound plays then as well.
		ShowSeasonRewardsInternal();
	}

	public void ButtonOpenToolTipTrophy()
	{
		toolTipTrophies.gameObject.SetActive(true);
	}

	public void ButtonOpenToolTipTournament()
	{
		toolTipTourny.gameObject.SetActive(true);
	}

	public void ButtonOpenToolTipArenaChest()
	{
		toolTipArenaChest.gameObject.SetActive(true);
	}

	void Update()
	{
		UpdateChestTimer(Time.deltaTime);

		// Refetches only when the tournament end submenu is not showing, no refresh is pending and
		// the refresh time has passed. Resetting hasZoopedRewards makes the bonus banners get
		// checked again afterwards.
		if (!subMenuTournamentEnd.gameObject.activeInHierarchy && !refreshing && DBTimeHelper.GetCurrentDBTimestamp() >= nextRefresh)
		{
			refreshing = true;
			BrawlManager.Instance.GetBrawl(brawl =>
			{
				OnSetupWithBrawl(brawl);
			});
			hasZoopedRewards = false;
		}

		// Once mainWindow has finished zooping, during an active Big Brawl, reward items whose
		// m_RewardCategory is 10 get their bonus banner, zooped in when the last setup was
		// animated.
		if (!hasZoopedRewards && !ZoopAnimation.CheckForZoop(mainWindow))
		{
			hasZoopedRewards = true;
			if (CachedBrawl != null && CachedBrawl.season != null && CachedBrawl.season.BigBrawlIsActive())
			{
				foreach (listItem_PvpMainHorizontalReward item in currentRewardsParent.GetComponentsInChildren<listItem_PvpMainHorizontalReward>())
				{
					if (item.m_RewardCategory == 10)
					{
						if (needsToAnimate)
						{
							ZoopAnimation.StartZoop(item.m_BonusRewardsBanner, true);
						}
						else
						{
							item.m_BonusRewardsBanner.SetActive(true);
						}
					}
				}
			}
		}
	}

	private void UpdateChestTimer(float deltaTime)
	{
		// Counts down by frame time and shows the remaining time in both the menu and the gauntlet
		// info submenu.
		if (chestSecondsRemaining > 0.0f)
		{
			chestNextResetGo.SetActive(true);
			chestSecondsRemaining -= deltaTime;

			string chestResetTime = TimeStringConverter.SecToString((int)chestSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);

			chestNextResetText.text = chestResetTime;
			submenuGauntletInfo.m_ResetTimerText.text = chestResetTime;
		}
		else
		{
			// Runs on every frame once the countdown is at or below zero. It zeroes the local
			// daily kills, shows 0/1 with an empty bar and blanks both timer texts.
			chestNextResetGo.SetActive(false);

			BlitzHelper.currentUser.pvpDailyKills = 0;
			progressBarText.text = string.Format("{0}/{1}", 0, 1);
			progressBar.m_FillAmount = 0.0f;

			chestNextResetText.text = Core.Str.EMPTY;
			submenuGauntletInfo.m_ResetTimerText.text = Core.Str.EMPTY;
		}
	}

	private void OnPlayerAvatarClicked()
	{
		int currentUserId = BlitzHelper.currentUser.ID;
		VillageManager.Instance.OpenPlayerProfile(currentUserId);
	}

	private bool CanShowSeasonRewardsForStartWeek()
	{
		return CachedBrawl != null
			&& CachedBrawl.season != null
			&& CachedBrawl.week == CachedBrawl.season.StartWeek
			&& BlitzPlayerPrefs.GetInt(SEASON_START_WEEK_REWARDS_PREF_KEY + CachedBrawl.season.ID, 0) == 0;
	}

	private bool CanShowSeasonRewardsForEndWeek()
	{
		return CachedBrawl != null
			&& CachedBrawl.season != null
			&& CachedBrawl.season.BigBrawlIsActive()
			&& BlitzPlayerPrefs.GetInt(SEASON_END_WEEK_REWARDS_PREF_KEY + CachedBrawl.season.ID, 0) == 0;
	}

	private void MarkSeasonRewardsSeenForStartWeek()
	{
		if (CachedBrawl != null && CachedBrawl.season != null)
		{
			BlitzPlayerPrefs.SetInt(SEASON_START_WEEK_REWARDS_PREF_KEY + CachedBrawl.season.ID, 1);
		}
	}

	private void MarkSeasonRewardsSeenForEndWeek()
	{
		if (CachedBrawl != null && CachedBrawl.season != null)
		{
			BlitzPlayerPrefs.SetInt(SEASON_END_WEEK_REWARDS_PREF_KEY + CachedBrawl.season.ID, 1);
		}
	}

	private void ShowSeasonRewardsInternal()
	{
		// Season rewards are never shown during the tutorial.
		if (IntroTutorialManager.isTutorial)
		{
			Debug.Log("Not showing season rewards menu because we are in the tutorial");
			return;
		}

		if (CachedBrawl != null && CachedBrawl.end > DBTimeHelper.GetCurrentDBTimestamp())
		{
			// While the cached brawl has not ended, the rewards submenu is created once under its
			// parent, set up with this menu and reused on later calls.
			if (m_PvpSeasonRewardsMenu == null)
			{
				GameObject newSeasonRewardsMenu = Object.Instantiate(m_PvpSeasonRewardMenuPrefab, m_PvpSeasonRewardMenuParent, false);
				m_PvpSeasonRewardsMenu = newSeasonRewardsMenu.GetComponent<submenu_PvpSeasonRewards>();
				m_PvpSeasonRewardsMenu.Setup(this);
			}

			m_PvpSeasonRewardsMenu.OpenMenu();
		}
		else
		{
			StartCoroutine(ShowSeasonRewardsCoroutine());
		}
	}

	IEnumerator ShowSeasonRewardsCoroutine()
	{
		// While there is no cached brawl or it has ended, each pass waits one frame and calls
		// ShowSeasonRewardsInternal again, which starts another pass. The menu opens on the first
		// frame a cached brawl with a future end is present.
		if (CachedBrawl == null || CachedBrawl.end <= DBTimeHelper.GetCurrentDBTimestamp())
		{
			yield return null;
		}
		ShowSeasonRewardsInternal();
	}

	
	private void SetupArenaAvailableGameObjects(bool available)
	{
		// Null entries in either list are skipped. Available objects follow the flag and
		// unavailable objects take its opposite.
		for (int i = 0; i < m_AvailableObjects.Length; i++)
		{
			if (m_AvailableObjects[i] == null)
			{
				continue;
			}
			m_AvailableObjects[i].SetActive(available);
		}

		for (int i = 0; i < m_UnavailableObjects.Length; i++)
		{
			if (m_UnavailableObjects[i] == null)
			{
				continue;
			}
			m_UnavailableObjects[i].SetActive(!available);
		}
		
		if (available)
		{
			trophyCountText.text = BlitzHelper.currentUser.pvpTrophies.ToString("N0");
		}
		else
		{
			chestNextResetText.text = string.Empty;
			trophyCountText.text = string.Empty;
		}
		
		// The fight button is desaturated whenever the arena is unavailable.
		UIDesaturater.SetDesaturated(fightButton.gameObject, !available);
	}
}
