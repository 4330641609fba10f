/*
 * Runs the PvP main menu: Setup fills the player header, guild info and daily chest progress, then
 * counts placement matches and either shows the placement submenu or fetches the current brawl for
 * SetupWithBrawl. SetupWithBrawl caches the brawl and tier, lists the rewards for the player's
 * rank, opens season reward popups once per season, and fills the mini leaderboard. Update ticks
 * the chest reset countdown, fetches the brawl again once nextRefresh passes, and reveals bonus
 * banners after the main window's zoop. Matchmaking goes through CheckMax, then
 * BrawlManager.UpdateOpponent, then ShowVersusMenu. Uncollected gauntlet chest rewards wait as
 * JSON in PlayerPrefs until the reward sequence consumes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DB;
using UnityEngine;
using UnityEngine.UI;

using Core;

using I2.Loc;
using Newtonsoft.Json;
using ServerObjects;

public partial class menu_Pvp : GameMenu, IGameMenu
{
	/// <summary>
	/// Property id for how many gauntlet chests exist; CheckMax uses it as its loop bound.
	/// </summary>
	private static readonly string GAUNTLET_CHEST_COUNT_PROPERTY = "daily pvp chest count";
	/// <summary>
	/// PlayerPrefs key holding a serialized reward response; a non-empty value makes Setup show the
	/// chest button, and StartRewardSequence clears it.
	/// </summary>
	private static readonly string UNCOLLECTED_REWARDS_JSON_KEY = "UncollectedPvpRewards";

	/// <summary>
	/// {0} is filled with a 1-based chest number, so chest 2 reads "daily pvp chest 2 kills
	/// required".
	/// </summary>
	private static readonly string GAUNTLET_CHEST_REQUIREMENTS_PROPERY = "daily pvp chest {0} kills required";
	/// <summary>
	/// PlayerPrefs key for the kill count shown last time, so the progress bar can animate from the
	/// old count to the new one.
	/// </summary>
	private static readonly string PREVIOUS_KILLS_FOR_DAILY_CHEST = "PREVIOUS_KILLS_FOR_DAILY_CHEST";

	/// <summary>
	/// chestSecondsRemaining starts at infinity so UpdateChestTimer stays in its countdown branch
	/// until ShowDailyChestProgress sets a real value. refreshInterval is added to the DB timestamp
	/// in SetupWithBrawl to schedule the next brawl fetch.
	/// </summary>
	public menu_Pvp()
	{
		this.chestSecondsRemaining = float.PositiveInfinity;
		this.placementCompleted = true;
		this.refreshInterval = 60L;
		this.testCD = 3f;
	}

	public void Awake()
	{
	}

	/// <summary>
	/// Clears the flags on every activation; a successful matchmaking deactivates this menu without
	/// clearing isMatchmaking, so this reset lets StartMatchmaking run again.
	/// </summary>
	private void OnEnable()
	{
		this.isClosing = false;
		this.isMatchmaking = false;
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
			VillageManager.Instance.SetBottomVisible(false);
		}
	}

	/// <summary>
	/// isClosing is set before the base close runs; the skill gem tutorial check runs after it.
	/// </summary>
	public override void CloseMenu()
	{
		this.isClosing = true;
		base.CloseMenu();
		IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SKILL_GEM);
	}

	/// <summary>
	/// Clears the New alerts in the Pvp category whenever the menu is hidden.
	/// </summary>
	private void OnDisable()
	{
		if (AlertManager.Get())
		{
			AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.Pvp, true);
		}
	}

	/// <summary>
	/// refreshing stays true while the brawl fetch is pending, so Update cannot start a second
	/// fetch; SetupWithBrawl clears it when done.
	/// </summary>
	public void Setup()
	{
		this.refreshing = true;
		this.playerNameText.text = BlitzHelper.currentUser.GetUsername();
		this.trophyCountText.text = BlitzHelper.currentUser.pvpTrophies.ToString("N0");

		this.ShowDailyChestProgress();
		this.SetupProgressionEventDailyActionInfo();
		
		if (BlitzHelper.currentUser.guild != null)
		{
			this.playerGuildText.text = BlitzHelper.currentUser.guild.guildInfo.name;
			this.playerGuildImage.gameObject.SetActive(true);
			int flagNum = BlitzHelper.currentUser.guild.guildInfo.flag;
			this.playerGuildImage.SetSprite(VillageManager.Instance.GetGuildFlag(flagNum));
			this.noGuildImage.SetActive(false);
		}
		else
		{
			this.playerGuildText.text = ScriptLocalization.TXT_SCRIPTS_Generic_NoGuild;
			this.playerGuildImage.gameObject.SetActive(false);
			this.noGuildImage.SetActive(true);
		}
		
		// Counts how many placement keys the user holds, in any order; StartMatchmaking repeats
		// the same count.
		this.placementProgress = 0;
		for (int index = 0; index < PvpDB.s_PlacementMatchkeys.Length; index++)
		{
			if (BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[index]))
			{
				this.placementProgress++;
			}
		}
		
		// With 3 placement keys and 2 held, the submenu gets progress 2 plus the highest progress
		// shown before. The stored value is then updated so the next Setup compares against 2.
		if (this.placementProgress < PvpDB.s_PlacementMatchkeys.Length)
		{
			this.placementMatchMenu.gameObject.SetActive(true);
			this.placementMatchMenu.Setup(this.placementProgress, PlayerPrefs.GetInt("pvphighestplacementshown", 0));
			PlayerPrefs.SetInt("pvphighestplacementshown", this.placementProgress);
		}
		else
		{
			this.placementMatchMenu.gameObject.SetActive(false);
			// Begin getting brawl before doing setup with it.
			Singleton<LoadingManager>.Instance.EnableInputBlocker();
			Singleton<BrawlManager>.Instance.GetBrawl(delegate(Brawl brawl)
			{
				Singleton<LoadingManager>.Instance.DisableInputBlocker();
				if (brawl == null)
				{
					Singleton<BrawlManager>.Instance.HandleNullBrawlResponse(this.CloseMenu);
					return;
				}
				OnSetupWithBrawl(brawl, true);
			});
		}

		// Objects in disabledPrePlacementObjects are shown, and buttons in
		// notInteractablePrePlacementObjects enabled, only once every placement key is held.
		this.placementCompleted = this.placementProgress >= PvpDB.s_PlacementMatchkeys.Length;
		foreach (GameObject go in this.disabledPrePlacementObjects)
		{
			go.SetActive(this.placementCompleted);
		}
		
		foreach (Button button in notInteractablePrePlacementObjects)
		{
			button.interactable = this.placementCompleted;
		}
		
		string rewardsJson = PlayerPrefs.GetString(UNCOLLECTED_REWARDS_JSON_KEY, null);
		if (!Str.IsEmpty(rewardsJson))
		{
			this.ActivateGauntletChestButton(rewardsJson);
		}
		else
		{
			this.gauntletChestButton.gameObject.SetActive(false);
		}
		
		// player avatar
		PlayerAvatar playerAvatar = PlayerAvatar.Instantiate(this.m_PlayerAvatarContainer);
		// The click callback opens the local user's profile through OnPlayerAvatarClicked.
		playerAvatar.SetupForLocalUser(true, OnPlayerAvatarClicked);
	}

    private void OnPlayerAvatarClicked()
    {
        int userId = BlitzHelper.currentUser.ID;
        VillageManager.Instance.OpenPlayerProfile(userId);
    }

    // sets whether or not Big Brawl is running.
    // if brawl is active, shows an enhanced background
    private void SetBigBrawlOn(bool EndWeek)
    {
        // The header term, the banner gilding and both FX objects switch together from the one
        // flag.
        if(EndWeek)
            LocUtil.LocalizeAndAssignText(this.m_MenuHeader, Localize.TermModification.ToUpper, "TXT_UI_PvpMenu_BigBrawl");
        else
            LocUtil.LocalizeAndAssignText(this.m_MenuHeader, Localize.TermModification.ToUpper, "TXT_UI_Pvp_WeeklyBrawl");
        
        m_BannerGilding.SetActive(EndWeek);
        this.m_FightButtonFX.gameObject.SetActive(EndWeek);
        this.m_MenuHeaderFX.gameObject.SetActive(EndWeek);
    }

	public void ButtonGauntletChest()
	{
		// This guard, and disabling the button next, stop a second tap from replaying the despawn.
		// The reward screen is opened by InitializeRewardsSequenceEvent, not here.
		if (!this.gauntletChestButton.gameObject.activeSelf || !this.gauntletChestButton.interactable)
		{
			return;
		}
		
		this.gauntletChestButton.interactable = false;
		
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		
		this.gauntletChestDespawnAnimation.Play();
	}
	
	public void InitializeRewardsSequenceEvent()
	{
		// StartRewardSequence runs as the callback once the reward sequence screen is open.
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, StartRewardSequence);
	}

	private void ActivateGauntletChestButton(string rewardsJson)
	{
		JsonSerializerSettings settings = new JsonSerializerSettings();
		settings.Converters.Add(new ServerManager.BoolConverter());
		settings.NullValueHandling = NullValueHandling.Ignore;
		// The result is kept in rewardsResponseObj until StartRewardSequence hands it on, so a
		// Setup that found the stored JSON must come before the sequence opens.
		this.rewardsResponseObj = JsonConvert.DeserializeObject<ServerObj_Response>(rewardsJson, settings);
		
		// We will handle battle end rewards separately, so remove them from the reward pool.
		List<itemsAddedObj> itemsList = new List<itemsAddedObj>(this.rewardsResponseObj.itemsAdded);
		// If 5 items arrive and 2 are battle-end items, 3 remain for the chest.
		itemsList.RemoveAll(item => RewardSequencePVP2.IsBattleEndItem(item.itemID));
		this.rewardsResponseObj.itemsAdded = itemsList.ToArray();

		this.gauntletChestButton.interactable = true;
		this.gauntletChestButton.gameObject.SetActive(true);

		// The skin comes from pvpTier, the same mapping StartRewardSequence uses, so the spawned
		// chest and the reward screen chest match.
		RewardSequenceScreen.Skintype chestSkin = RewardSequenceScreen.GetSkinForPvpTier(this.rewardsResponseObj.pvpTier);
		this.gauntletChestSpawnAnimation.SetSpineSkin(0, chestSkin.ToString());
		this.gauntletChestSpawnAnimation.Play();
	}

	private void StartRewardSequence(RewardSequenceScreen rewardSequenceScreen)
	{
		Singleton<LoadingManager>.Instance.HideSmallLoad();

		RewardSequenceScreen.Skintype chestSkin = RewardSequenceScreen.GetSkinForPvpTier(this.rewardsResponseObj.pvpTier);
		rewardSequenceScreen.Setup(this.rewardsResponseObj, chestSkin, EndRewardSequence);

		// Clearing the stored JSON, the button and the field after Setup takes the response means
		// these rewards are shown only once; the next Setup then hides the button.
		PlayerPrefs.SetString(UNCOLLECTED_REWARDS_JSON_KEY, null);
		this.gauntletChestButton.gameObject.SetActive(false);
		this.rewardsResponseObj = null;
	}

	private void EndRewardSequence()
	{
	}

	private void SetupWithBrawl(Brawl brawl, bool animated)
	{
		if (brawl == null)
		{
			Singleton<BrawlManager>.Instance.HandleNullBrawlResponse(this.CloseMenu);
			return;
		}
		// The next automatic fetch is due refreshInterval after the current DB timestamp; Update
		// compares against nextRefresh.
		this.nextRefresh = DBTimeHelper.GetCurrentDBTimestamp() + this.refreshInterval;
		
		// The season button stays hidden unless the cached brawl has a season with an ID above
		// zero.
		this.m_PvpSeasonButton.SetActive(false);
		
		// A brawl with tier zero, no users or a user list without the current user leaves the
		// cached brawl and tier unchanged and only disables the leaderboard button.
		BrawlUser player = brawl.UserByID(BlitzHelper.currentUser.ID);
		if (brawl != null && brawl.tier > 0 && brawl.users != null && player != null)
		{
			this.CachedBrawl = brawl;
			this.currentTier = brawl.tier;

			// Lower ranks are better, so the stored value keeps the minimum; 100 is the default
			// when nothing is stored.
			if (player.rank < PlayerPrefs.GetInt("highestPVPRank", 100))
			{
				PlayerPrefs.SetInt("highestPVPRank", player.rank);
			}
			if (BlitzHelper.currentUser.pvpTrophies > PlayerPrefs.GetInt("highestPVPTrophies", 0))
			{
				PlayerPrefs.SetInt("highestPVPTrophies", BlitzHelper.currentUser.pvpTrophies);
			}
			int highestTrophies = PlayerPrefs.GetInt("highestPVPTrophies", 0);
			int highestRank = PlayerPrefs.GetInt("highestPVPRank", 100);
			// Only rank 1 starts with the flag false, which lets AddHeroReward add the weekly hero
			// once while flattening rewards.
			this.weeklyHeroRewardAdded = (player.rank != 1);
			this.txtToolTipTourny_CurrentRank.text = player.rank.ToString();
			this.txtToolTipTourny_HighestRank.text = highestRank.ToString();
			this.txtToolTipTourny_CurrentTrophies.text = BlitzHelper.currentUser.pvpTrophies.ToString();
			this.txtToolTipTourny_HighestTrophies.text = highestTrophies.ToString();

			// SetupWithBrawl runs again on every refresh, so old reward entries are destroyed
			// before the list is rebuilt.
			foreach (Transform child in this.currentRewardsParent)
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}

			List<PvpDB.pvpTournyReward> pvpTournyRewards = PvpDB.GetTournamentRewards(brawl.tier);
			// Picks the first reward bracket whose inclusive range holds the rank; rank 4 matches
			// a bracket with rankMin 2 and rankMax 5.
			PvpDB.pvpTournyReward pvpTournyReward  = pvpTournyRewards.FirstOrDefault((PvpDB.pvpTournyReward x) => player.rank >= x.rankMin && player.rank <= x.rankMax);
			if (pvpTournyReward != null)
			{
				// Each reward item is flattened with AddHeroReward as the callback, and the
				// resulting lists are joined into one list in order.
				IEnumerable<List<GSItem>> source = from x in pvpTournyReward.rewards
				select CraftingDB.FlattenItem(x.itemID, new System.Func<GSItem, List<GSItem>>(this.AddHeroReward));
				List<GSItem> rewardItems = source.SelectMany((List<GSItem> x) => x).ToList<GSItem>();
				using (List<GSItem>.Enumerator enumerator = rewardItems.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						GSItem item = enumerator.Current;
						listItem_PvpMainHorizontalReward rewardListItem = listItem_PvpMainHorizontalReward.InstantiateAsItem(item, 1, true);

						Vector3 localPosition = rewardListItem.quantityText.rectTransform.localPosition;
						localPosition.x = 90f;

						rewardListItem.transform.SetParent(this.currentRewardsParent, false);
						rewardListItem.transform.localScale = Vector3.one;
						rewardListItem.transform.rotation = Quaternion.identity;
					}
				}
			}

			// pvp season button stuff
			if(CachedBrawl.season != null && CachedBrawl.season.ID > 0)
			{
				// set to big brawl if necessary
				m_PvpSeasonButton.SetActive(true);
				// During Big Brawl the header, gilding and FX switch to their enhanced look.
				SetBigBrawlOn(CachedBrawl.season.BigBrawlIsActive());
				
				// Show season rewards 
				if (CanShowSeasonRewardsForStartWeek())
				{
					this.ShowSeasonRewards();
					this.MarkSeasonRewardsSeenForStartWeek();
				}
				else if (CanShowSeasonRewardsForEndWeek())
				{
					this.ShowSeasonRewards();
					this.MarkSeasonRewardsSeenForEndWeek();
				}
			}
		}
		else
		{
			this.leaderboardButton.interactable = false;
		}
		
		// When week is at or past StartWeek + WeeksPerSeason the season leaderboard opens; with
		// StartWeek 10 and 4 weeks per season that is week 14 or later. Otherwise an ended brawl
		// opens the tournament end submenu.
		if (Singleton<BrawlManager>.Instance.AreBrawlRewardsReady() || Singleton<BrawlManager>.Instance.AreSeasonRewardsReady())
		{
			Singleton<BrawlManager>.Instance.GetEndedBrawl(delegate(ServerObj_Response resp)
			{
				if (resp == null || !resp.success)
				{
					return;
				}
				if (resp.season != null && resp.week >= resp.season.StartWeek + resp.season.WeeksPerSeason)
				{
					this.subMenuSeasonsLeaderboard.Setup(resp);
				}
				else if (resp.endedBrawl != null)
				{
					this.subMenuTournamentEnd.Setup(resp);
				}
			});
		}
		
		this.needsToAnimate = animated;
		
		// needsToAnimate is read later by Update to decide whether bonus banners zoop in or simply
		// appear.
		if (animated)
		{
			Singleton<LoadingManager>.Instance.HideSmallLoad();
			
			this.mainWindow.gameObject.SetActive(false);
			// The window is hidden first so the zoop can bring it in; the leaderboard and the
			// tutorial story wait for the zoop to finish.
			ZoopAnimation.StartZoop(this.mainWindow.gameObject, true, delegate ()
			{
				this.FillMiniLeaderboard(brawl, animated);

				StoryDB.DoTutorialStoryIfNotDone("PvP Main Screen", null);
			});
		}
		else
		{
			Singleton<LoadingManager>.Instance.HideSmallLoad();
			
			this.mainWindow.gameObject.SetActive(true);
			this.FillMiniLeaderboard(brawl, animated);

			StoryDB.DoTutorialStoryIfNotDone("PvP Main Screen", null);
		}
		// Clearing refreshing lets Update schedule the next fetch once nextRefresh passes.
		this.refreshing = false;
	}

	/// <summary>
	/// Only the first call after the flag is cleared can add the hero, since the flag is set on
	/// that call whether a hero matches or not. A hero is added only when a weekHeroRewardIDs key
	/// equals currentTier and its value is non-empty; the hero's item goes before the checked item.
	/// Every other call returns just the item.
	/// </summary>
	public List<GSItem> AddHeroReward(GSItem itemToCheck)
	{
		if (!this.weeklyHeroRewardAdded)
		{
			this.weeklyHeroRewardAdded = true;
			if (this.CachedBrawl != null && itemToCheck != null && this.CachedBrawl.parentResponse != null && this.CachedBrawl.parentResponse.weekHeroRewardIDs != null)
			{
				foreach (KeyValuePair<int, string> pair in this.CachedBrawl.parentResponse.weekHeroRewardIDs)
				{
					if(pair.Value != Str.EMPTY)
					{
						if (this.currentTier == pair.Key)
						{
							List<GSItem> withHero = new List<GSItem>();
							withHero.Add(ItemDB.GetItem(GSStaticData<GSCharacter>.ByID(pair.Value).itemID));
							withHero.Add(itemToCheck);
							return withHero;
						}
					}
				}
			}
		}
		List<GSItem> itemOnly = new List<GSItem>();
		itemOnly.Add(itemToCheck);
		return itemOnly;
	}

	/// <summary>
	/// Static entry point for brawl callbacks; it looks up the registered menu instance and does
	/// nothing if none is found.
	/// </summary>
	public static void OnSetupWithBrawl(Brawl brawl, bool animated = false)
	{
		menu_Pvp pvpMainMenu = VillageManager.Instance.GetMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp);
		if (pvpMainMenu != null)
		{
			pvpMainMenu.SetupWithBrawl(brawl, animated);
		}
	}

	/// <summary>
	/// Shows the first main-phase progression event of type pvp_kills and hides the info panel when
	/// there is none.
	/// </summary>
	private void SetupProgressionEventDailyActionInfo()
	{
		if (this.m_ProgressionEventDailyActionInfo != null)
		{
			List<ProgressionEvent> phaseProgressionEvents = GSSchedule.GetPhaseAll<ProgressionEvent>(ScheduleState.MainPhase);
			bool active = false;

			for (int i = 0; i < phaseProgressionEvents.Count; ++i)
			{
				if (phaseProgressionEvents[i].progressionType == GSProgressionEvent.ProgressionType.pvp_kills)
				{
					this.m_ProgressionEventDailyActionInfo.Setup(phaseProgressionEvents[i]);
					active = true;
					break;
				}
			}

			m_ProgressionEventDailyActionInfo.gameObject.SetActive(active);
		}
	}

	private void ShowDailyChestProgress()
	{
		int count = 0;
		int targetKills = 0;
		// Each chest gets its 1-based number, its kill requirement and whether today's kills reach
		// it. Segment weights are the gaps between thresholds: 5, 15 and 30 give weights 5, 10 and
		// 15, and count ends at the last threshold.
		for (int i = 0; i < this.gauntletChests.Length; i++)
		{
			int chestNumber = i + 1;
			int killRequirement = GSProperties.ByIdAsInt(string.Format(GAUNTLET_CHEST_REQUIREMENTS_PROPERY, chestNumber));
			this.gauntletChests[i].Initialize(chestNumber, killRequirement, BlitzHelper.currentUser.pvpDailyKills >= killRequirement);
			this.progressBar.SetSegmentFillWeight(i, killRequirement - count);
			count = killRequirement;
			// targetKills ends as the first threshold the player has not reached yet, or the last
			// threshold once all are met; with thresholds 5, 15, 30 and 7 kills it ends at 15,
			// shown as "7 / 15".
			if (targetKills <= BlitzHelper.currentUser.pvpDailyKills)
			{
				targetKills = killRequirement;
			}
		}

		progressBarText.text = string.Format(ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletProgress, GameUtil.FormatNumber(BlitzHelper.currentUser.pvpDailyKills) + " / " + GameUtil.FormatNumber(count2));
		// The bar animates from the stored count to the current one only when they differ;
		// otherwise it is set straight to kills over the summed segment weight.
		if (PlayerPrefs.GetInt(PREVIOUS_KILLS_FOR_DAILY_CHEST, 0) != BlitzHelper.currentUser.pvpDailyKills)
		{
			progressBar.FillOverTime(PlayerPrefs.GetInt(PREVIOUS_KILLS_FOR_DAILY_CHEST, 0), BlitzHelper.currentUser.pvpDailyKills, (int)this.progressBar.GetSummedFillWeight());
		}
		else
		{
			progressBar.m_FillAmount = BlitzHelper.currentUser.pvpDailyKills / this.progressBar.GetSummedFillWeight();
		}
		// Saving the current count makes the next visit skip the animation unless kills changed in
		// between.
		PlayerPrefs.SetInt(PREVIOUS_KILLS_FOR_DAILY_CHEST, BlitzHelper.currentUser.pvpDailyKills);
		// A reset timestamp of zero sets the timer to 0, which sends UpdateChestTimer to its reset
		// branch.
		if (BlitzHelper.currentUser.pvpChestResetTS != 0L)
		{
			this.chestSecondsRemaining = GetSecondsTillChestReset();
		}
		else
		{
			this.chestSecondsRemaining = 0f;
		}
	}
	
	/// <summary>
	/// The league header gets the whole brawl, while the chest and rank icons come from
	/// currentTier, which SetupWithBrawl sets.
	/// </summary>
	private void FillMiniLeaderboard(Brawl brawl, bool animated)
    {
        LeagueHeaderData leagueHeaderData = new LeagueHeaderData();
        leagueHeaderData.brawl = brawl;
        leagueHeader.Setup(leagueHeaderData);
		
		leagueChest.SetSprite(PvpDB.GetLeagueChest(this.currentTier));
		rankImage.SetSprite(PvpDB.GetLeagueAccountIcon(this.currentTier));
		
		BrawlUser player = brawl.UserByID(BlitzHelper.currentUser.ID);
		// Without the player in the brawl, the rank text keeps its previous value.
		if (player == null)
		{
			Debug.LogError("menu_Pvp.FillMiniLeaderboard: Current user does not exist in the current brawl.");
			return;
		}
		else
		{
			rankNumberText.text = player.rank.ToString();
		}
	}

	public void StartMatchmaking()
	{
		// Blocks a second tap while a request is in flight.
		if (this.isMatchmaking)
		{
			return;
		}
		// When CheckMax refuses, its callback clears the matchmaking flag and no request is made.
		if (CheckMax(delegate
		    {
			    this.isMatchmaking = false;
		    }))
		{
			Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
			this.isMatchmaking = true;
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			// Placement progress is counted again here because it is passed to the versus menu.
			this.placementProgress = 0;
			for (int index = 0; index < PvpDB.s_PlacementMatchkeys.Length; index++)
			{
				if (BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[index]))
				{
					this.placementProgress++;
				}
			}

			Singleton<BrawlManager>.Instance.UpdateOpponent(delegate(ServerObj_Response resp)
			{
				if (resp == null || !resp.success)
				{
					Singleton<LoadingManager>.Instance.HideSmallLoad();
					this.isMatchmaking = false;
					Singleton<BrawlManager>.Instance.HandleNullBrawlResponse();
					return;
				}
				// The matchmaking flag is cleared on a failed request and on the error path of
				// ShowVersusMenu; on success this menu is deactivated and OnEnable clears it.
				ShowVersusMenu(resp, this.placementProgress, delegate
				{
					this.isMatchmaking = false;
				}, delegate ()
				{
					this.gameObject.SetActive(false);
				});
			});
		}
	}

	/// <summary>
	/// Static so it can be called from outside this menu. A missing response or missing opponent
	/// data releases the input blocker, resets matchmaking and shows a popup whose confirm hides
	/// the small load. Otherwise the versus menu is set up, and the caller's menu is deactivated
	/// only after that setup.
	/// </summary>
	public static void ShowVersusMenu(ServerObj_Response resp, int placementProgress, Action resetMatchmaking = null, Action deactivateMenu = null, bool closeToVillage = false)
	{
		if (resp == null || resp.oppData == null)
		{
			Singleton<LoadingManager>.Instance.DisableInputBlocker();
			resetMatchmaking?.Invoke();
			Debug.LogError(resp == null ? "menu_Pvp.StartMatchmaking: Matchmaking response is null." : "menu_Pvp.StartMatchmaking: Matchmaking opponent data is null.");
			PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ArenaIssue, ScriptLocalization.TXT_SCRIPTS_Connection_NoOpponent, delegate ()
			{
				Singleton<LoadingManager>.Instance.HideSmallLoad();
			});
		}
		else
		{
			VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, delegate(menu_PvpVersusMenu menu)
			{
				menu.Setup(resp, closeToVillage: closeToVillage);
				deactivateMenu?.Invoke();
			});
		}
	}

	public static float GetSecondsTillChestReset()
	{
		// The result is in seconds, as a float, so UpdateChestTimer can subtract frame times from
		// it.
		return (float)DBTimeHelper.SecondsUntilTimestamp(BlitzHelper.currentUser.pvpChestResetTS);
	}

	/// <summary>
	/// Returns false and opens the max-kill tooltip only when stillMaxed holds and daily kills have
	/// reached targetKills. It then records the current DB timestamp and calls resetMatchmaking.
	/// The input blocker is released on both paths.
	/// </summary>
	public static bool CheckMax(Action resetMatchmaking = null)
	{
		bool stillMaxed = false;
		bool scheduableStillMaxed = false;
		int pvpMax = BlitzPlayerPrefs.GetInt("PVPKillsMax", 0);
		int scheduableMax = BlitzPlayerPrefs.GetInt("ScheduableKillsMax", 0);
		// The stored timestamp is compared against the chest reset timestamp, so a max recorded
		// before the coming reset still holds.
		if (pvpMax < BlitzHelper.currentUser.pvpChestResetTS)
		{
			stillMaxed = true;
		}
		if ((float)scheduableMax < menu_Pvp.GetSecondsTillChestReset())
		{
			scheduableStillMaxed = true;
		}
		
		int lastRequirement = 0;
		int targetKills = 0;
		// This loop follows the same target rule as ShowDailyChestProgress, but the chest count
		// comes from the property, not the gauntletChests array.
		for (int i = 0; i < GSProperties.ByIdAsInt(GAUNTLET_CHEST_COUNT_PROPERTY); i++)
		{
			int chestNumber = i + 1;
			int killRequirement = GSProperties.ByIdAsInt(string.Format(GAUNTLET_CHEST_REQUIREMENTS_PROPERY, chestNumber));
			lastRequirement = killRequirement;
			if (targetKills <= BlitzHelper.currentUser.pvpDailyKills)
			{
				targetKills = killRequirement;
			}
		}
		
		Singleton<LoadingManager>.Instance.DisableInputBlocker();
		// With thresholds 5, 15 and 30, targetKills ends at 30 for both 20 and 30 kills, so only
		// 30 or more kills block matchmaking.
		if (stillMaxed && BlitzHelper.currentUser.pvpDailyKills >= targetKills)
		{
			Tooltip.Get().OpenTooltip("ArenaMaxKill");
			BlitzPlayerPrefs.SetInt("PVPKillsMax", (int)DBTimeHelper.GetCurrentDBTimestamp());
			if (resetMatchmaking != null)
			{
				resetMatchmaking();
			}
			return false;
		}
		return true;
	}
	
	public void ShowBattleLogs()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// The small load is shown while the battle log menu opens; the menu's Setup runs once it
		// is open.
		Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
		VillageManager.Instance.OpenMenu<menu_PvpBattleLogs>(VillageManager.MenuType.Menu_PvpBattleLogs, delegate(menu_PvpBattleLogs menu)
		{
			menu.Setup();
		});
	}

	public void ShowTournamentRewards()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		this.submenuPvpTournyRewards.gameObject.SetActive(true);
	}

	public void ButtonGauntletInfo()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		this.submenuGauntletInfo.Open();
	}

	public void ShowLeaderboard()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// Season 0 is passed when there is no cached brawl or it has no season; this overload
		// always opens the "brawl" state.
		Brawl cachedBrawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
		int season = (cachedBrawl == null || cachedBrawl.season == null) ? 0 : cachedBrawl.season.ID;
		VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard, delegate(menu_PvpLeaderboard menu)
		{
			menu.Setup(null, "brawl", season);
		});
	}

	/// <summary>
	/// Same as the overload above, but the caller picks the leaderboard state.
	/// </summary>
	public void ShowLeaderboard(string state)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		Brawl cachedBrawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
		int season = (cachedBrawl == null || cachedBrawl.season == null) ? 0 : cachedBrawl.season.ID;
		VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard, delegate(menu_PvpLeaderboard menu)
		{
			menu.Setup(null, state, season);
		});
	}

	public void ShowSeasonRewards()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		ShowSeasonRewardsInternal();
	}

	public void ButtonOpenToolTipTrophy()
	{
		this.toolTipTrophies.gameObject.SetActive(true);
	}

	public void ButtonOpenToolTipTournament()
	{
		this.toolTipTourny.gameObject.SetActive(true);
	}

	public void ButtonOpenToolTipArenaChest()
	{
		this.toolTipArenaChest.gameObject.SetActive(true);
	}

	private void Update()
	{
		UpdateChestTimer(Time.deltaTime);

		// A fetch starts only while the tournament end submenu is hidden, no refresh is pending
		// and nextRefresh has passed. hasZoopedRewards is reset so the bonus banners are checked
		// again after the refresh.
		if (!this.subMenuTournamentEnd.gameObject.activeInHierarchy &&
		    !this.refreshing &&
		    DBTimeHelper.GetCurrentDBTimestamp() >= this.nextRefresh)
		{
			this.refreshing = true;
			Singleton<BrawlManager>.Instance.GetBrawl(delegate(Brawl brawl)
			{
				OnSetupWithBrawl(brawl);
			});
			this.hasZoopedRewards = false;
		}

		// Runs once per reset, when ZoopAnimation.CheckForZoop reports false for the main window.
		// Banners appear only during Big Brawl and only on reward items with m_RewardCategory 10.
		if (!this.hasZoopedRewards && !ZoopAnimation.CheckForZoop(this.mainWindow.gameObject))
		{
			this.hasZoopedRewards = true;
			if (this.CachedBrawl != null && this.CachedBrawl.season != null && this.CachedBrawl.season.BigBrawlIsActive())
			{
				foreach (listItem_PvpMainHorizontalReward rewardListItem in this.currentRewardsParent.GetComponentsInChildren<listItem_PvpMainHorizontalReward>())
				{
					if (rewardListItem.m_RewardCategory == 10)
					{
						if (this.needsToAnimate)
						{
							ZoopAnimation.StartZoop(rewardListItem.m_BonusRewardsBanner, true);
						}
						else
						{
							rewardListItem.m_BonusRewardsBanner.SetActive(true);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts the timer down by frame time while positive. At zero or below, it hides the timer,
	/// sets the local daily kill count to 0 and blanks the bar and texts on every frame.
	/// </summary>
	private void UpdateChestTimer(float deltaTime)
	{
		if (this.chestSecondsRemaining > 0f)
		{
			this.chestNextResetGo.gameObject.SetActive(true);
			this.chestSecondsRemaining -= deltaTime;
			var countdownText = TimeStringConverter.SecToString((int)this.chestSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			this.chestNextResetText.text = countdownText;
			this.submenuGauntletInfo.m_ResetTimerText.text = countdownText;
		}
		else
		{
			this.chestNextResetGo.gameObject.SetActive(false);
			BlitzHelper.currentUser.pvpDailyKills = 0;
			this.progressBarText.text = string.Format("{0}/{1}", 0, 1);
			this.progressBar.m_FillAmount = 0;
			this.chestNextResetText.text = Str.EMPTY;
			this.submenuGauntletInfo.m_ResetTimerText.text = Str.EMPTY;
		}
	}

	private bool CanShowSeasonRewardsForStartWeek()
	{
		if (this.CachedBrawl != null && this.CachedBrawl.season != null)
		{
			// Shown only in the season's start week and only while this season ID's pref is still
			// 0.
			return (this.CachedBrawl.week == this.CachedBrawl.season.StartWeek) && (BlitzPlayerPrefs.GetInt(SEASON_START_WEEK_REWARDS_PREF_KEY + this.CachedBrawl.season.ID, defaultValue: 0) == 0);
		}
		return false;
	}

	private bool CanShowSeasonRewardsForEndWeek()
	{
		if (this.CachedBrawl != null && this.CachedBrawl.season != null)
		{
			// Shown only while Big Brawl is active and this season ID's end-week pref is still 0.
			return this.CachedBrawl.season.BigBrawlIsActive() && (BlitzPlayerPrefs.GetInt(SEASON_END_WEEK_REWARDS_PREF_KEY + this.CachedBrawl.season.ID, defaultValue: 0) == 0);
		}
		return false;
	}

	private void MarkSeasonRewardsSeenForStartWeek()
	{
		if (this.CachedBrawl != null && this.CachedBrawl.season != null)
		{
			// The key carries the season ID, so a new season can show its popup again.
			BlitzPlayerPrefs.SetInt(SEASON_START_WEEK_REWARDS_PREF_KEY + this.CachedBrawl.season.ID, 1);
		}
	}

	private void MarkSeasonRewardsSeenForEndWeek()
	{
		if (this.CachedBrawl != null && this.CachedBrawl.season != null)
		{
			BlitzPlayerPrefs.SetInt(SEASON_END_WEEK_REWARDS_PREF_KEY + this.CachedBrawl.season.ID, 1);
		}
	}

	/// <summary>
	/// Skipped during the tutorial. The rewards menu is created from the prefab only once and set
	/// up with this menu; later calls just open it.
	/// </summary>
	private void ShowSeasonRewardsInternal()
	{
		if (IntroTutorialManager.isTutorial)
		{
			Debug.Log("Not showing season rewards menu because we are in the tutorial");
			return;
		}
		// A missing or already ended brawl hands off to the coroutine instead of opening the menu.
		if ((this.CachedBrawl != null) && (this.CachedBrawl.end > DBTimeHelper.GetCurrentDBTimestamp()))
		{
			if (this.m_PvpSeasonRewardsMenu == null)
			{
				GameObject seasonRewardMenuGo = UnityEngine.Object.Instantiate(this.m_PvpSeasonRewardMenuPrefab, this.m_PvpSeasonRewardMenuParent, false);
				this.m_PvpSeasonRewardsMenu = seasonRewardMenuGo.GetComponent<submenu_PvpSeasonRewards>();
				this.m_PvpSeasonRewardsMenu.Setup(this);
			}
			this.m_PvpSeasonRewardsMenu.OpenMenu();
		}
		else
		{
			StartCoroutine(ShowSeasonRewardsCoroutine());
		}
	}

	private IEnumerator ShowSeasonRewardsCoroutine()
	{
		// Waits one frame and calls ShowSeasonRewardsInternal again, which starts another wait if
		// the brawl is still missing or ended. This repeats each frame until CachedBrawl ends in
		// the future.
		if (this.CachedBrawl == null || this.CachedBrawl.end <= DBTimeHelper.GetCurrentDBTimestamp())
		{
			// wait for new brawl, which should be valid season
			yield return null;
		}
		
		this.ShowSeasonRewardsInternal();
	}
}
