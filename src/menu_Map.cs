/*
 * Builds and runs a world-map menu. On Awake it turns each battle zone from BattleDB into a
 * MapLocation, which holds one Difficulty per difficulty level, each with its Missions, and
 * creates one carousel list item per location. Every frame, Update syncs the selected location to
 * the carousel's current index, refreshes stamina, location text, difficulty buttons and the
 * progress bar, and fills the mission picker once the carousel stops. The selection is a location
 * index, the static s_SelectedDifficulty and a mission index, and getters such as GetBattleID
 * return -1 or empty until all three are settled. The selection is saved to player prefs and
 * restored by ReSetupOnEnabled, which OnEnable starts; opening the hero picker checks stamina and
 * passes ButtonStartBattle as the start callback.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public partial class menu_Map : GameMenu, IGameMenu
{
	[Serializable]
	public partial class MapLocation
	{
		public partial class Mission
		{
			/// <summary>
			/// Names start as empty strings rather than null; Awake overwrites them from the
			/// battle's database entry.
			/// </summary>
			public Mission()
			{
				m_MissionName = string.Empty;
				m_MissionDescription = string.Empty;
			}
		}

		public partial class Difficulty
		{
			public Difficulty()
			{
				// An empty array lets loops over m_Missions run zero times instead of failing on
				// null.
				m_Missions = new Mission[0];
			}
		}

		/// <summary>
		/// A value of -1 in m_ZoneID and m_Index marks a location that Awake and Setup have not yet
		/// filled.
		/// </summary>
		public MapLocation()
		{
			m_ZoneID = -1;
			m_LocationName = Core.Str.EMPTY;
			m_ChapterName = Core.Str.EMPTY;
			m_IslandPrefabName = Core.Str.EMPTY;
			m_LocationDescription = string.Empty;
			m_Difficulties = new Difficulty[0];
			m_Index = -1;
		}

		/// <summary>
		/// Creates this location's carousel entry and links it back to this location. Passing false
		/// to SetParent keeps the prefab's local layout instead of its world position.
		/// </summary>
		public void Setup(Transform menuTransform, int index, GameObject prefab)
		{
			m_Index = index;
			m_ListItem = UnityEngine.Object.Instantiate(prefab).GetComponent<ListItem_MapLocation>();
			m_ListItem.Setup(this);
			m_ListItem.GetComponent<RectTransform>().SetParent(menuTransform, false);
		}

		/// <summary>
		/// Returns the needKey of the first mission on difficulty 0. It logs an error and returns
		/// -1 if that mission does not exist or has no BattleDB entry. ScrollToLastSelectedBattle
		/// compares this key with the most recently won battle key to find a newly unlocked
		/// location.
		/// </summary>
		public int GetUnlockKey()
		{
			if (m_Difficulties.Length <= 0 || m_Difficulties[0].m_Missions.Length <= 0 || !DB.BattleDB.s_Battles.ContainsKey(m_Difficulties[0].m_Missions[0].m_BattleID))
			{
				Debug.LogError($"menu_Map.MapLocation.GetUnlockKey: Map location {m_LocationName} is not properly setup.");
				return -1;
			}
			return DB.BattleDB.s_Battles[m_Difficulties[0].m_Missions[0].m_BattleID].needKey;
		}

		/// <summary>
		/// The difficulty index is not range-checked, so it must lie in 0 to m_Difficulties.Length
		/// - 1; Awake creates DIFFICULTY_COUNT entries.
		/// </summary>
		public int GetUnLockedMissionCount(int difficulty)
		{
			int unlockedCount = 0;
			foreach (Mission mission in m_Difficulties[difficulty].m_Missions)
			{
				if (DB.BattleDB.BattleIsUnlocked(mission.m_BattleID))
				{
					unlockedCount++;
				}
			}
			return unlockedCount;
		}

		/// <summary>
		/// Adds up the missions on every difficulty; for example, 5 + 5 + 2 gives 12.
		/// UpdateProgress uses this as the progress bar's denominator.
		/// </summary>
		public int GetAllMissionCount()
		{
			int missionCount = 0;
			foreach (Difficulty difficulty in m_Difficulties)
			{
				missionCount += difficulty.m_Missions.Length;
			}
			return missionCount;
		}

		public int GetCompletedMissionCount(int difficulty)
		{
			int completedCount = 0;
			foreach (Mission mission in m_Difficulties[difficulty].m_Missions)
			{
				if (DB.BattleDB.BattleIsBeaten(mission.m_BattleID))
				{
					completedCount++;
				}
			}
			return completedCount;
		}

		/// <summary>
		/// Counts beaten missions across all difficulties, which gives UpdateProgress the numerator
		/// that pairs with GetAllMissionCount.
		/// </summary>
		public int GetAllCompletedMissionCount()
		{
			int completedCount = 0;
			foreach (Difficulty difficulty in m_Difficulties)
			{
				foreach (Mission mission in difficulty.m_Missions)
				{
					if (DB.BattleDB.BattleIsBeaten(mission.m_BattleID))
					{
						completedCount++;
					}
				}
			}
			return completedCount;
		}

		/// <summary>
		/// Collects missions that are unlocked but not yet beaten on every difficulty.
		/// GetNextLowestPowerBattleID gathers these from all locations.
		/// </summary>
		public List<Mission> GetAllUnlockedAndUnbeatenBattles()
		{
			List<Mission> unbeatenMissions = new List<Mission>();
			foreach (Difficulty difficulty in m_Difficulties)
			{
				foreach (Mission mission in difficulty.m_Missions)
				{
					if (DB.BattleDB.BattleIsUnlocked(mission.m_BattleID) && !DB.BattleDB.BattleIsBeaten(mission.m_BattleID))
					{
						unbeatenMissions.Add(mission);
					}
				}
			}
			return unbeatenMissions;
		}

		/// <summary>
		/// Darkens the list item while difficulty 0 of this location has no unlocked mission.
		/// </summary>
		public void Update(int difficulty)
		{
			m_ListItem.SetDarkened(GetUnLockedMissionCount(0) == 0);
		}
	}

	/// <summary>
	/// Player-prefs keys under which the chosen difficulty and location index are saved and
	/// restored.
	/// </summary>
	public static string LAST_SELECTED_DIFFICULTY_PREFKEY = "LastSelectedDifficulty";

	public static string LAST_SELECTED_LOCATION_PREFKEY = "LastSelectedLocationIndex";

	/// <summary>
	/// Time, in seconds, for the progress bar to move from its old fill to the new one.
	/// </summary>
	private static float PROGRESS_LERP_DURATION = 0.33f;

	public int QUICK_LOOT_UNLOCK_LEVEL = 5;

	public MapLocation[] m_Locations = new MapLocation[0];

	/// <summary>
	/// A value of -1 means no mission is chosen. GetBattleID, the hero-picker button and
	/// OnDisable's saving all read this field.
	/// </summary>
	private int m_SelectedMission = -1;

	/// <summary>
	/// True while the progress bar is moving from m_SrcProgress to m_DestProgress; m_Timer counts
	/// the seconds elapsed in that move.
	/// </summary>
	private bool m_LerpingProgress;

	private float m_DestProgress;

	private float m_SrcProgress;

	private float m_Timer;

	public subMenu_HeroPicker heroPicker => m_HeroPicker;

	/// <summary>
	/// Update hides the left arrow at index 0 and hides both arrows while the carousel is locked,
	/// so this normally runs only when a previous location exists.
	/// </summary>
	public void ButtonScrollLeft()
	{
		m_LocationCarousel.ScrollToIndex(m_LocationCarousel.GetCurrentIndex() - 1);
	}

	public void ButtonScrollRight()
	{
		m_LocationCarousel.ScrollToIndex(m_LocationCarousel.GetCurrentIndex() + 1);
	}

	/// <summary>
	/// Update calls this every frame, so the body runs only when the index changes.
	/// ValidateDifficulty may lower the difficulty for the new location. The animated clear empties
	/// the picker so UpdateMissionPicker rebuilds it once the carousel stops.
	/// </summary>
	public void SetLocation(int locationIndex)
	{
		if (m_SelectedLocation != locationIndex)
		{
			m_SelectedLocation = locationIndex;
			ValidateDifficulty();
			m_MissionPicker.AnimatedClear();
		}
	}

	public void SetMission(int missionIndex)
	{
		m_SelectedMission = missionIndex;
	}

	/// <summary>
	/// Runs at most once per startup. The flag is set before the search, so the check is not
	/// repeated even when no battle qualifies. A battle ID below 1 means nothing was found.
	/// </summary>
	public bool CheckForStartupBattle()
	{
		if (!VillageManager.s_HasOpenedMapSinceStartup)
		{
			VillageManager.s_HasOpenedMapSinceStartup = true;
			int nextLowestPowerBattleID = GetNextLowestPowerBattleID();
			if (nextLowestPowerBattleID < 1)
			{
				return false;
			}
			SelectBattle(nextLowestPowerBattleID);
			return true;
		}
		return false;
	}

	/// <summary>
	/// A battle's power is the sum of each enemy's rounded displayPower over all waves, times a
	/// multiplier looked up by wave count, with 0 treated as 1. For example, waves of 100 + 50 and
	/// 120 give 270, and a multiplier of 1.2 gives 324. Because the comparison is strict, a tie
	/// keeps the battle found first. Returns -1 when there are no candidates.
	/// </summary>
	public int GetNextLowestPowerBattleID()
	{
		List<MapLocation.Mission> unbeatenMissions = new List<MapLocation.Mission>();
		for (int i = 0; i < m_Locations.Length; i++)
		{
			unbeatenMissions.AddRange(m_Locations[i].GetAllUnlockedAndUnbeatenBattles());
		}
		MapLocation.Mission mission = null;
		int lowestPower = int.MaxValue;
		foreach (MapLocation.Mission item in unbeatenMissions)
		{
			Dictionary<int, List<Character>> battleEnemies = GSBattleEnemy.GetBattleEnemies(item.m_BattleID);
			float powerMultiplier = GSProperties.ByIdAsFloat("enemy team power multiplier waves " + battleEnemies.Count);
			powerMultiplier = ((powerMultiplier != 0f) ? powerMultiplier : 1f);
			int power = Mathf.RoundToInt(battleEnemies.Values.Sum((List<Character> wave) => wave.Sum((Character c) => Mathf.RoundToInt(c.displayPower))) * powerMultiplier);
			if (power < lowestPower)
			{
				mission = item;
				lowestPower = power;
			}
		}
		if (mission != null)
		{
			return mission.m_BattleID;
		}
		return -1;
	}

	/// <summary>
	/// Finds the battle's location, difficulty and mission indices. If the carousel is on another
	/// location, the target is written to prefs and the carousel scrolls there. If only the
	/// difficulty differs, SelectDifficulty clears the picker. Otherwise the mission is selected
	/// directly. Returns false and logs an error if the ID appears nowhere.
	/// </summary>
	public bool SelectBattle(int battleID)
	{
		int locationIndex = -1;
		int missionIndex = -1;
		int difficultyIndex = -1;
		for (int i = 0; i < m_Locations.Length; i++)
		{
			for (int j = 0; j < m_Locations[i].m_Difficulties.Length; j++)
			{
				for (int k = 0; k < m_Locations[i].m_Difficulties[j].m_Missions.Length; k++)
				{
					if (m_Locations[i].m_Difficulties[j].m_Missions[k].m_BattleID == battleID)
					{
						locationIndex = i;
						missionIndex = k;
						difficultyIndex = j;
						break;
					}
				}
			}
		}
		if (missionIndex < 0 || locationIndex < 0)
		{
			Debug.LogError(Core.Str.Build("menu_Map.SelectBattle: Could select battle with id ", battleID.ToString(), "."));
			return false;
		}
		if (m_LocationCarousel.GetCurrentIndex() != locationIndex)
		{
			BlitzPlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, locationIndex);
			BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, missionIndex);
			s_SelectedDifficulty = difficultyIndex;
			m_LocationCarousel.ScrollToIndex(locationIndex, true);
		}
		else if (s_SelectedDifficulty != difficultyIndex)
		{
			BlitzPlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, locationIndex);
			BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, missionIndex);
			SelectDifficulty(difficultyIndex);
		}
		else
		{
			TutorialSetMission(missionIndex);
		}
		return true;
	}

	/// <summary>
	/// Updates the menu's own mission index and the picker together, so GetBattleID and the
	/// picker's highlight agree.
	/// </summary>
	public void TutorialSetMission(int m)
	{
		m_SelectedMission = m;
		m_MissionPicker.SelectMission(m, true);
	}

	/// <summary>
	/// Like SelectBattle, but it searches and selects on difficulty 0 only. It then locks mission
	/// selection, so the player cannot pick another mission until TutorialUnlockMissionSelection is
	/// called.
	/// </summary>
	public bool TutorialSelectBattle(int battleID)
	{
		int locationIndex = -1;
		int missionIndex = -1;
		for (int i = 0; i < m_Locations.Length; i++)
		{
			for (int j = 0; j < m_Locations[i].m_Difficulties[0].m_Missions.Length; j++)
			{
				if (m_Locations[i].m_Difficulties[0].m_Missions[j].m_BattleID == battleID)
				{
					locationIndex = i;
					missionIndex = j;
					break;
				}
			}
		}
		if (missionIndex < 0 || locationIndex < 0)
		{
			Debug.LogError(Core.Str.Build("menu_Map.TutorialSelectBattle: Could select battle with id ", battleID.ToString(), "."));
			return false;
		}
		if (m_LocationCarousel.GetCurrentIndex() != locationIndex)
		{
			BlitzPlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, locationIndex);
			BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, missionIndex);
			s_SelectedDifficulty = 0;
			m_LocationCarousel.ScrollToIndex(locationIndex, true);
		}
		else if (s_SelectedDifficulty != 0)
		{
			BlitzPlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, locationIndex);
			BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, missionIndex);
			SelectDifficulty(0);
		}
		else
		{
			TutorialSetMission(missionIndex);
		}
		TutorialLockMissionSelection();
		return true;
	}

	public void TutorialLockMissionSelection()
	{
		m_MissionPicker.LockMissionSelection();
	}

	public void TutorialUnlockMissionSelection()
	{
		m_MissionPicker.UnlockMissionSelection();
	}

	/// <summary>
	/// Does nothing while GetBattleID reports no settled selection. The stamina check is called
	/// with doMsg true. On success, the hero picker opens with ButtonStartBattle as its start
	/// callback and a second callback that shows the map again. The map is hidden, the picker is
	/// cleared, and the selection is saved.
	/// </summary>
	public void ButtonOpenHeroPicker()
	{
		if (GetBattleID() <= 0)
		{
			return;
		}
		Background.SetActive(value: false);
		if (IntroTutorialManager.isTutorial)
		{
			IntroTutorialManager.missionSelected = true;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		int missionStaminaCost = 0;
		// Guards against indexing with -1; if any index is unset, the cost stays 0.
		if (s_SelectedDifficulty >= 0 && m_SelectedLocation >= 0 && m_SelectedMission >= 0)
		{
			missionStaminaCost = DB.BattleDB.GetBattleStaminaCost(m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID);
		}
		if (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, missionStaminaCost, doMsg: true))
		{
			m_HeroPicker.gameObject.SetActive(value: true);
			m_HeroPicker.SetUpPve(m_Locations[m_SelectedLocation], m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission], missionStaminaCost, ButtonStartBattle, delegate
			{
				m_Map.SetActive(value: true);
			});
			m_Map.SetActive(value: false);
			m_MissionPicker.Clear();
			BlitzPlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, m_SelectedLocation);
			BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, m_SelectedMission);
			// Outside the tutorial, choosing the battle with ID 203 forces the PRE_CAER_PROPERTY
			// conditional tutorial check.
			if (!IntroTutorialManager.isTutorial && m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID == 203)
			{
				IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.PRE_CAER_PROPERTY);
			}
		}
	}

	/// <summary>
	/// GetZoneID, GetBattleID and GetBattleName share the same guards. Each returns -1 or an empty
	/// string while the carousel moves, while the picker animates or is empty, or while no mission
	/// is chosen.
	/// </summary>
	public int GetZoneID()
	{
		if (!m_LocationCarousel.IsStopped())
		{
			return -1;
		}
		if (m_MissionPicker.IsAnimating() || m_MissionPicker.IsClear())
		{
			return -1;
		}
		if (m_SelectedMission < 0)
		{
			return -1;
		}
		return m_Locations[m_SelectedLocation].m_ZoneID;
	}

	public int GetBattleID()
	{
		if (!m_LocationCarousel.IsStopped())
		{
			return -1;
		}
		if (m_MissionPicker.IsAnimating() || m_MissionPicker.IsClear())
		{
			return -1;
		}
		if (m_SelectedMission < 0)
		{
			return -1;
		}
		return m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID;
	}

	public string GetBattleName()
	{
		if (!m_LocationCarousel.IsStopped())
		{
			return string.Empty;
		}
		if (m_MissionPicker.IsAnimating() || m_MissionPicker.IsClear())
		{
			return string.Empty;
		}
		if (m_SelectedMission < 0)
		{
			return string.Empty;
		}
		return m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_MissionName;
	}

	/// <summary>
	/// Turns the hero picker's slots into Character objects. Slots holding -1 are empty and
	/// skipped, and unknown unit IDs are logged and skipped, so the list can be shorter than the
	/// slot count. BattleInitData is filled before StartBattle. The event ID stays empty when no
	/// invasion event is current.
	/// </summary>
	public void ButtonStartBattle()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.START_BATTLE);
		if (DialogueManager.Get() != null)
		{
			DialogueManager.Get().Hide();
		}
		int[] selectedUnits = m_HeroPicker.GetSelectedUnits();
		List<Character> heroes = new List<Character>(selectedUnits.Length);
		foreach (int unitID in selectedUnits)
		{
			if (unitID != -1)
			{
				if (!BlitzHelper.currentUser.units.ContainsKey(unitID))
				{
					Debug.LogError("menu_Map.ButtonStartBattle() Invalid unit id " + unitID);
					continue;
				}
				heroes.Add(BlitzHelper.currentUser.units[unitID]);
			}
		}
		BattleInitData.areaName = m_Locations[m_SelectedLocation].m_LocationName;
		BattleInitData.levelName = m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_MissionName;
		BattleInitData.difficulty = s_SelectedDifficulty;
		string eventID = string.Empty;
		if (InvasionEvent.currentEvent != null)
		{
			eventID = InvasionEvent.currentEvent.id;
		}
		BattleStart.StartBattle(m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID, heroes, GameMode.Story, eventID);
	}

	public void ButtonSelectDifficulty(int difficulty)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
		SelectDifficulty(difficulty);
	}

	/// <summary>
	/// Rejects an index outside 0 to DIFFICULTY_COUNT - 1. If ValidateDifficulty had to lower the
	/// choice, a locked-difficulty tooltip opens and the picker is not cleared; otherwise the
	/// picker is cleared to be rebuilt for the new difficulty.
	/// </summary>
	public void SelectDifficulty(int difficulty)
	{
		if (difficulty < 0 || difficulty >= DB.BattleDB.DIFFICULTY_COUNT)
		{
			Debug.LogError(string.Format("menu_Map.ButtonSelectDifficulty: Trying to select invalid difficulty {0}.", difficulty));
			return;
		}
		s_SelectedDifficulty = difficulty;
		if (ValidateDifficulty())
		{
			m_MissionPicker.AnimatedClear();
		}
		else
		{
			Tooltip.Get().OpenTooltip("Map_LockedDifficulty");
		}
	}

	public void ButtonAddStam()
	{
		VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.staminaPVE);
	}

	public void ButtonQuickMenu()
	{
		if (GetBattleID() > 0)
		{
			ZoopAnimation.StartZoop(m_QuickLoot, true);
			m_QuickLoot.GetComponent<DB.SubMenu_QuickLoot>().Setup();
		}
	}

	/// <summary>
	/// Builds m_Locations in the order of the zone dictionary's keys. Each array index is also the
	/// carousel index, which SetLocation and SelectBattle rely on. Every location gets exactly
	/// DIFFICULTY_COUNT Difficulty entries, and a difficulty may hold zero missions.
	/// </summary>
	private void Awake()
	{
		canvas = GetComponentInParent<Canvas>();
		scaler = canvas.GetComponent<CanvasScaler>();
		m_Locations = null;
		Dictionary<int, DB.BattleDB.BattleZone> allBattleZones = DB.BattleDB.GetAllBattleZones();
		m_Locations = new MapLocation[allBattleZones.Keys.Count];
		int locationIndex = 0;
		foreach (int key in allBattleZones.Keys)
		{
			m_Locations[locationIndex] = new MapLocation();
			m_Locations[locationIndex].m_ZoneID = key;
			m_Locations[locationIndex].m_LocationName = allBattleZones[key].localizedName;
			m_Locations[locationIndex].m_ChapterName = allBattleZones[key].localizedChapterName;
			m_Locations[locationIndex].m_IslandPrefabName = allBattleZones[key].bgSprite;
			m_Locations[locationIndex].m_LocationDescription = allBattleZones[key].localizedDescription;
			m_Locations[locationIndex].m_BGSprite = allBattleZones[key].bgSprite;
			m_Locations[locationIndex].m_LevelRequirement = allBattleZones[key].lvlReq;
			m_Locations[locationIndex].m_Difficulties = new MapLocation.Difficulty[DB.BattleDB.DIFFICULTY_COUNT];
			for (int i = 0; i < DB.BattleDB.DIFFICULTY_COUNT; i++)
			{
				List<DB.BattleDB.BattleDBItem> battlesInZone = DB.BattleDB.GetBattlesInZone(key, i);
				m_Locations[locationIndex].m_Difficulties[i] = new MapLocation.Difficulty();
				m_Locations[locationIndex].m_Difficulties[i].m_Missions = new MapLocation.Mission[battlesInZone.Count];
				for (int j = 0; j < m_Locations[locationIndex].m_Difficulties[i].m_Missions.Length; j++)
				{
					m_Locations[locationIndex].m_Difficulties[i].m_Missions[j] = new MapLocation.Mission();
					m_Locations[locationIndex].m_Difficulties[i].m_Missions[j].m_BattleID = battlesInZone[j].ID;
					m_Locations[locationIndex].m_Difficulties[i].m_Missions[j].m_MissionDescription = battlesInZone[j].localizedDesc;
					m_Locations[locationIndex].m_Difficulties[i].m_Missions[j].m_MissionName = battlesInZone[j].localizedDisplayName;
				}
			}
			locationIndex++;
		}
		// List-item rects are passed to the carousel in the same order as m_Locations, so carousel
		// index i shows location i.
		RectTransform[] listItemRects = new RectTransform[m_Locations.Length];
		for (int k = 0; k < m_Locations.Length; k++)
		{
			int index = k;
			m_Locations[k].Setup(m_LocationCarousel.transform, index, m_ListItemPrefab);
			listItemRects[k] = m_Locations[k].m_ListItem.GetComponent<RectTransform>();
		}
		m_LocationCarousel.Setup(listItemRects);
		if (m_DifficultyButtons != null)
		{
			for (int l = 0; l < m_DifficultyButtons.Length; l++)
			{
				m_DifficultyButtons[l].glowImg.SetActive(l == s_SelectedDifficulty);
				m_DifficultyButtons[l].desaturator.SetGreyscaled(false);
			}
		}
		isReady = true;
		// Valid schedulables are sorted by ascending priority. The first invasion event with a
		// story whose hideKey the user lacks plays that story, and the break stops the search
		// after it.
		List<ISchedulable> schedulables = GSSchedule.GetSchedulablesForCurrentDate();
		IEnumerable<ISchedulable> validSchedulables = schedulables.Where(TrackingBadgeListController.SchedulableIsValid);
		schedulables = (from x in validSchedulables
			orderby x.schedule.priority
			select x).ToList();
		for (int m = 0; m < schedulables.Count; m++)
		{
			ISchedulable iSchedulable = schedulables[m];
			if (!(iSchedulable is InvasionEvent))
			{
				continue;
			}
			InvasionEvent invasionEvent = (InvasionEvent)iSchedulable;
			if (invasionEvent.storyId != -1)
			{
				DB.StoryDB.BattleStory battleStory = DB.StoryDB.ByID(invasionEvent.storyId);
				if (battleStory != null && !BlitzHelper.currentUser.HasKey(battleStory.hideKey))
				{
					VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
					StartCoroutine(PlayStory(battleStory));
					break;
				}
			}
		}
		// The banner appears only if the player meets the lowest minPlayerLevel among today's
		// events. Each event overwrites the banner state, so the last event in the list decides
		// whether it shows.
		if (m_FightButtonFXEvent != null && m_FightButtonEventText != null)
		{
			List<ExpEvent> schedulablesForCurrentDate = GSExpEvent.GetSchedulablesForCurrentDate();
			if (schedulablesForCurrentDate != null && schedulablesForCurrentDate.Count > 0)
			{
				int minLevel = schedulablesForCurrentDate.Min((ExpEvent x) => x.schedule.minPlayerLevel);
				if (BlitzHelper.currentUser.GetLevel() >= minLevel)
				{
					foreach (ExpEvent item in schedulablesForCurrentDate)
					{
						if (item.CurrentlyRunningPeriod() != null)
						{
							m_FightButtonFXEvent.SetActive(value: true);
							m_FightButtonEventText.gameObject.SetActive(value: true);
							m_FightButtonEventText.text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", item.BattleXP);
						}
						else
						{
							m_FightButtonFXEvent.SetActive(value: false);
							m_FightButtonEventText.gameObject.SetActive(value: false);
							m_FightButtonEventText.text = Core.Str.EMPTY;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Yields one frame at a time until the story popup's callback reports completion.
	/// </summary>
	private IEnumerator PlayStory(DB.StoryDB.BattleStory story)
	{
		bool storyComplete = false;
		PopupManager.Instance().NewStoryPopup(story, delegate
		{
			storyComplete = true;
		});
		while (!storyComplete)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Destroys each location's carousel item, drops the references, and detaches the children of
	/// the effects camera.
	/// </summary>
	public override void OnMenuClose()
	{
		foreach (MapLocation mapLocation in m_Locations)
		{
			UnityEngine.Object.Destroy(mapLocation.m_ListItem.gameObject);
			mapLocation.m_ListItem = null;
		}
		m_Locations = null;
		VillageManager.Instance.fxCamera.transform.DetachChildren();
	}

	/// <summary>
	/// Steps the difficulty down until the location has an unlocked mission on it or the difficulty
	/// reaches 0. Returns false if any step was taken. For example, with difficulty 2 empty and 3
	/// missions unlocked on difficulty 1, it settles on 1 and returns false. The result is saved,
	/// and only the matching button glows.
	/// </summary>
	private bool ValidateDifficulty()
	{
		bool result = true;
		while (s_SelectedDifficulty > 0 && m_Locations[m_SelectedLocation].GetUnLockedMissionCount(s_SelectedDifficulty) == 0)
		{
			s_SelectedDifficulty--;
			result = false;
		}
		BlitzPlayerPrefs.SetInt(LAST_SELECTED_DIFFICULTY_PREFKEY, s_SelectedDifficulty);
		if (m_DifficultyButtons != null)
		{
			for (int i = 0; i < m_DifficultyButtons.Length; i++)
			{
				m_DifficultyButtons[i].glowImg.SetActive(i == s_SelectedDifficulty);
				m_DifficultyButtons[i].desaturator.SetGreyscaled(false);
			}
		}
		return result;
	}

	/// <summary>
	/// The tutorial glows show only during the tutorial without free map control. Everything after
	/// that waits on isReady, which Awake sets.
	/// </summary>
	private IEnumerator ReSetupOnEnabled()
	{
		if (!IntroTutorialManager.isTutorial || (IntroTutorialManager.isTutorial && IntroTutorialManager.freeMapControl))
		{
			m_HeroPicker.m_TutorialFightGlow.gameObject.SetActive(value: false);
			m_TutorialGlowMap.SetActive(value: false);
		}
		else
		{
			m_HeroPicker.m_TutorialFightGlow.gameObject.SetActive(value: true);
			m_TutorialGlowMap.SetActive(value: true);
		}
		if (!isReady)
		{
			yield break;
		}
		Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE_MAP, string.Empty);
		// Restores the saved difficulty through SelectDifficulty, so it is validated against the
		// current location.
		SelectDifficulty(BlitzPlayerPrefs.GetInt(LAST_SELECTED_DIFFICULTY_PREFKEY, 0));
		m_HeroPicker.gameObject.SetActive(value: false);
		foreach (MapLocation mapLocation in m_Locations)
		{
			mapLocation.Update(s_SelectedDifficulty);
		}
		VillageManager.Instance.SetBottomVisible(false);
		// Snaps the bar to the last target without animating, so reopening the menu does not
		// replay the fill.
		m_ProgressBar.fillAmount = m_DestProgress;
		Singleton<LoadingManager>.Instance.HideSmallLoad();
		// Waits for a world-map story popup only when no tutorial story is shown, and switches the
		// audio state to "story" while it plays.
		bool showingFTUE = DB.StoryDB.DoTutorialStoryIfNotDone("Map");
		if (!showingFTUE)
		{
			DB.StoryDB.BattleStory bse = DB.StoryDB.CheckForVillageStory(DB.StoryDB.storyType.villageWorldMap);
			bool isShowingCutscene = false;
			if (bse != null)
			{
				isShowingCutscene = true;
				PopupManager.Instance().NewStoryPopup(bse, delegate
				{
					isShowingCutscene = false;
				});
				Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE_MAP, "story");
				while (isShowingCutscene)
				{
					yield return null;
				}
				Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE_MAP, string.Empty);
			}
		}
		// When a startup battle is selected, the carousel counts as ready at once. Otherwise
		// ScrollComplete sets readiness when the scroll ends.
		if (!CheckForStartupBattle())
		{
			ScrollToLastSelectedBattle();
		}
		else
		{
			m_CarouselReady = true;
		}
		UpdateProgress();
		UpdateLocationInfo();
		yield return null;
	}

	/// <summary>
	/// A fresh hero picker is created and hidden on each enable before the setup coroutine starts.
	/// </summary>
	private void OnEnable()
	{
		m_HeroPicker = UnityEngine.Object.Instantiate(m_HeroPickerPrefab);
		m_HeroPicker.transform.SetParent(base.transform, worldPositionStays: false);
		m_HeroPicker.gameObject.SetActive(value: false);
		StartCoroutine(ReSetupOnEnabled());
		base.OnEnable();
	}

	/// <summary>
	/// If the last won battle's key matches a location's unlock key, that location plays the unlock
	/// sequence. Difficulty resets to 0, the item is darkened, and the carousel scrolls there with
	/// UnlockLocation as the completion callback. Otherwise the carousel scrolls to the saved
	/// location. In both cases the carousel is locked if it is not already on the target index.
	/// </summary>
	public void ScrollToLastSelectedBattle()
	{
		int recentWinKey = PlayerPrefs.GetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1);
		if (recentWinKey >= 0)
		{
			for (int i = 0; i < m_Locations.Length; i++)
			{
				int unlockKey = m_Locations[i].GetUnlockKey();
				if (unlockKey == recentWinKey)
				{
					s_PlayingIslandUnlockSequence = true;
					s_SelectedDifficulty = 0;
					ValidateDifficulty();
					m_Locations[i].m_ListItem.SetDarkened(darkened: true);
					m_LocationCarousel.Unlock();
					m_LocationCarousel.ScrollToIndex(i, false, UnlockLocation);
					if (i != m_LocationCarousel.GetCurrentIndex())
					{
						m_LocationCarousel.Lock();
					}
					return;
				}
			}
		}
		int lastLocationIndex = BlitzPlayerPrefs.GetInt(LAST_SELECTED_LOCATION_PREFKEY);
		m_LocationCarousel.ScrollToIndex(lastLocationIndex, false, ScrollComplete);
		if (lastLocationIndex != m_LocationCarousel.GetCurrentIndex())
		{
			m_LocationCarousel.Lock();
		}
	}

	private void UnlockLocation(int i)
	{
		m_Locations[i].m_ListItem.PlayUnlockAnim();
		ScrollComplete(i);
	}

	/// <summary>
	/// Setting m_CarouselReady lets Update unlock the carousel and lets OnDisable save the
	/// selection.
	/// </summary>
	private void ScrollComplete(int i)
	{
		IntroTutorialManager.ConditionalTutorialsCheck();
		m_CarouselReady = true;
	}

	/// <summary>
	/// Saving waits for m_CarouselReady, so indices from before the restoring scroll has finished
	/// are not written.
	/// </summary>
	private void OnDisable()
	{
		if (m_CarouselReady)
		{
			BlitzPlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, m_SelectedLocation);
			BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, m_SelectedMission);
		}
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetBottomVisible(true);
		}
		base.OnDisable();
	}

	/// <summary>
	/// For example, 1024x768 gives an aspect of 1.3333, which passes the test and gives a scale of
	/// 1.15, while 1920x1080 gives 1.7778 and keeps 1. Any aspect below the constant also passes,
	/// because the difference is negative. Values always derive from the Original fields, so
	/// calling this every frame does not compound the scale.
	/// </summary>
	private void PerformScaleAdjustments()
	{
		float scale = 1f;
		float aspect = (float)Screen.width / (float)Screen.height;
		if (aspect - 1.3333334f < 0.01f)
		{
			scale = 1.15f;
		}
		m_LocationCarousel.m_MaxScale = m_LocationCarousel.m_OriginalMaxScale * scale;
		m_LocationCarousel.m_MinScale = m_LocationCarousel.m_OriginalMinScale * scale;
		m_LocationCarousel.m_Spacing = m_LocationCarousel.m_OriginalSpacing * scale;
		m_LocationCarousel.m_SpacingAdjustment = m_LocationCarousel.m_OriginalSpacingAdjustment * scale;
	}

	/// <summary>
	/// Difficulty 0 always counts as having unlocked missions. Difficulties 1 and 2 can also be
	/// locked by player level through GSLevelUnlock. Locked buttons lose their glow and turn grey,
	/// and level-locked ones become non-interactable and get a tooltip once, since it is added only
	/// if none exists.
	/// </summary>
	private void UpdateProgress()
	{
		for (int i = 0; i < DB.BattleDB.DIFFICULTY_COUNT; i++)
		{
			bool hasUnlockedMission = i == 0 || m_Locations[m_SelectedLocation].GetUnLockedMissionCount(i) > 0;
			bool isLevelLocked = false;
			if (i == 1)
			{
				isLevelLocked = (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("hard mode map"));
			}
			if (i == 2)
			{
				isLevelLocked = (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("doom mode map"));
			}
			// If the selected difficulty is both empty and level-locked, its button's onClick is
			// invoked.
			if (i == s_SelectedDifficulty && !hasUnlockedMission && isLevelLocked)
			{
				m_DifficultyButtons[i].button.onClick.Invoke();
			}
			if (IntroTutorialManager.isTutorial)
			{
				m_DifficultyButtons[i].button.interactable = (hasUnlockedMission && !isLevelLocked && UITutorialStateHandler.IsEnabled(m_DifficultyButtons[i].gameObject));
			}
			if (!hasUnlockedMission || isLevelLocked)
			{
				if (m_DifficultyButtons != null)
				{
					m_DifficultyButtons[i].glowImg.SetActive(value: false);
					m_DifficultyButtons[i].lockImg.SetActive(value: true);
					m_DifficultyButtons[i].desaturator.SetGreyscaled(true);
					if (isLevelLocked)
					{
						m_DifficultyButtons[i].button.interactable = false;
						if (m_DifficultyButtons[i].gameObject.GetComponent<TooltipButton>() == null)
						{
							TooltipButton tooltipButton = m_DifficultyButtons[i].gameObject.AddComponent<TooltipButton>();
							string header = Core.Str.EMPTY;
							string description = Core.Str.EMPTY;
							header = LocUtil.Localize("TXT_UI_Map_LockedDifficulty_HeaderTooltip");
							if (i == 1)
							{
								description = string.Format(LocUtil.Localize("TXT_UI_Map_LockedDifficulty_DescriptionTooltip"), GSLevelUnlock.ByFeature("hard mode map"));
							}
							else if (i == 2)
							{
								description = string.Format(LocUtil.Localize("TXT_UI_Map_LockedDifficulty_DescriptionTooltip"), GSLevelUnlock.ByFeature("doom mode map"));
							}
							tooltipButton.SetCustomTooltip(header, description);
						}
					}
					continue;
				}
			}
			if (hasUnlockedMission && !isLevelLocked && m_DifficultyButtons != null)
			{
				m_DifficultyButtons[i].lockImg.SetActive(value: false);
				m_DifficultyButtons[i].desaturator.SetGreyscaled(false);
			}
		}
		// Using a floor of 1 keeps a location with no missions at 0 / 1 = 0 instead of dividing by
		// zero. For example, 3 of 12 beaten gives 0.25.
		float missionCount = Mathf.Max(m_Locations[m_SelectedLocation].GetAllMissionCount(), 1f);
		float completedCount = m_Locations[m_SelectedLocation].GetAllCompletedMissionCount();
		float progress = completedCount / missionCount;
		if (!Core.Util.Approximately(m_DestProgress, progress))
		{
			// When the target changes mid-animation, the new start is the fill reached so far. For
			// example, going from 0.2 toward 0.5 and stopped halfway, it restarts from 0.35.
			m_SrcProgress = Mathf.Lerp(m_SrcProgress, m_DestProgress, m_Timer / PROGRESS_LERP_DURATION);
			m_DestProgress = progress;
			m_LerpingProgress = true;
			m_Timer = 0f;
		}
		if (m_LerpingProgress)
		{
			// Update calls this every frame, so Time.deltaTime advances the lerp by one frame per
			// call.
			m_Timer += Time.deltaTime;
			m_ProgressBar.fillAmount = Mathf.Lerp(m_SrcProgress, m_DestProgress, m_Timer / PROGRESS_LERP_DURATION);
			if (m_Timer > PROGRESS_LERP_DURATION)
			{
				m_LerpingProgress = false;
			}
		}
		// The "0" format rounds to a whole percentage; for example, 0.666 shows as "67".
		m_ProgressText.text = $"{progress * 100f:0}";
	}

	/// <summary>
	/// Rebuilds only when the picker is empty, which happens after an AnimatedClear. SetMission is
	/// the callback that records the player's choice.
	/// </summary>
	private void UpdateMissionPicker()
	{
		if (m_MissionPicker.IsClear())
		{
			Background.SetActive(value: true);
			m_MissionPicker.SetUp(m_Locations[m_SelectedLocation], s_SelectedDifficulty, SetMission);
		}
	}

	public void ResetMissionPicker()
	{
		Background.SetActive(value: true);
		m_MissionPicker.SetUp(m_Locations[m_SelectedLocation], s_SelectedDifficulty, SetMission);
	}

	private void UpdateLocationInfo()
	{
		MapLocation mapLocation = m_Locations[m_SelectedLocation];
		m_ChapterText.text = mapLocation.m_ChapterName.ToUpper();
		m_LocationNameText.text = mapLocation.m_LocationName.ToUpper();
		m_LocationDescriptionText.text = mapLocation.m_LocationDescription;
		// With a requirement of 10, this shows two spaces, the upper-cased localized level word,
		// then " 10+".
		m_LocationLevelText.text = "  " + ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + $" {mapLocation.m_LevelRequirement}+";
	}

	private void DoStopBloop()
	{
		BloopAnimation.StartBloop(m_LeftArrow.gameObject, 1.3f);
		BloopAnimation.StartBloop(m_RightArrow.gameObject, 1.3f);
	}

	/// <summary>
	/// Skipped while the carousel moves. The cost lookup checks every index against its array, so
	/// it stays 0 when no mission is chosen. doMsg is false here so the per-frame check shows no
	/// message, and the text turns to the out-of-resources colour when the player lacks stamina.
	/// </summary>
	private void UpdateStamina()
	{
		if (m_CarouselIsMoving)
		{
			return;
		}
		int missionStaminaCost = 0;
		if (s_SelectedDifficulty >= 0 && m_SelectedLocation >= 0 && m_SelectedMission >= 0 && m_SelectedLocation < m_Locations.Length && s_SelectedDifficulty < m_Locations[m_SelectedLocation].m_Difficulties.Length && m_SelectedMission < m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions.Length)
		{
			missionStaminaCost = DB.BattleDB.GetBattleStaminaCost(m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID);
		}
		float stamina = 0f;
		float staminaMax = 0f;
		if (BlitzHelper.currentUser != null)
		{
			stamina = (float)Singleton<StaminaManager>.Instance.GetStamina();
			staminaMax = Singleton<StaminaManager>.Instance.GetStaminaMax();
		}
		m_TxtStamCost2.text = missionStaminaCost.ToString("0");
		m_TxtStamCost2.color = ((!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, missionStaminaCost, doMsg: false)) ? ColorConstants.outOfResources : Color.white);
	}

	/// <summary>
	/// While the hero picker is open, the carousel stays locked and the rest of the frame is
	/// skipped. Popups, and the tutorial when it is not scrolling, also lock the carousel.
	/// Otherwise it unlocks only after m_CarouselReady is set.
	/// </summary>
	private void Update()
	{
		m_LeftArrow.SetActive(!m_LocationCarousel.IsLocked() && m_LocationCarousel.GetCurrentIndex() > 0);
		m_RightArrow.SetActive(!m_LocationCarousel.IsLocked() && m_LocationCarousel.GetCurrentIndex() < m_Locations.Length - 1);
		if (m_HeroPicker.gameObject.activeSelf)
		{
			m_LocationCarousel.Lock();
			return;
		}
		if (PopupManager.Instance().IsPopupActive() || (IntroTutorialManager.isTutorial && !isTutorialScrolling))
		{
			m_LocationCarousel.Lock();
		}
		else if (m_CarouselReady)
		{
			m_LocationCarousel.Unlock();
		}
		if (m_TutorialGlowMap.activeInHierarchy && !IntroTutorialManager.isTutorial)
		{
			m_TutorialGlowMap.SetActive(value: false);
			VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
		}
		m_OpenHeroPickerButton.interactable = (m_SelectedMission >= 0);
		if (IntroTutorialManager.isTutorial && !UITutorialStateHandler.IsEnabled(m_OpenHeroPickerButton.gameObject))
		{
			m_OpenHeroPickerButton.interactable = false;
		}
		PerformScaleAdjustments();
		// SetLocation acts only on a change. Moving the selected item to last sibling draws it
		// above the other list items.
		SetLocation(m_LocationCarousel.GetCurrentIndex());
		MapLocation mapLocation = m_Locations[m_SelectedLocation];
		mapLocation.m_ListItem.transform.SetAsLastSibling();
		UpdateStamina();
		UpdateLocationInfo();
		UpdateProgress();
		// The moving flag makes each transition act once. When the carousel starts moving the
		// picker is cleared, and when it stops the arrows bloop; the picker refills whenever it is
		// stopped and empty.
		if (m_LocationCarousel.IsStopped())
		{
			UpdateMissionPicker();
			if (m_CarouselIsMoving)
			{
				m_CarouselIsMoving = false;
				DoStopBloop();
			}
		}
		else if (!m_CarouselIsMoving)
		{
			m_CarouselIsMoving = true;
			m_MissionPicker.AnimatedClear();
		}
		// The quick-loot button is enabled only for a settled battle whose quick loot is unlocked.
		// The tooltip shows only when a battle is chosen but quick loot is still locked.
		if (GetBattleID() > 0)
		{
			if (DB.BattleDB.BattleQuickLootUnlocked(GetBattleID()))
			{
				m_QuickToolTip.SetActive(value: false);
				m_QuickButton.GetComponent<Button>().interactable = true;
				m_QuickButton.GetComponent<UIDesaturater>().SetGreyscaled(false);
			}
			else
			{
				m_QuickToolTip.SetActive(value: true);
				m_QuickButton.GetComponent<Button>().interactable = false;
				m_QuickButton.GetComponent<UIDesaturater>().SetGreyscaled(true);
			}
		}
		else
		{
			m_QuickToolTip.SetActive(value: false);
			m_QuickButton.GetComponent<Button>().interactable = false;
			m_QuickButton.GetComponent<UIDesaturater>().SetGreyscaled(true);
		}
	}

	/// <summary>
	/// Does not scroll by itself. It waits until the menu and carousel are ready, then until
	/// something else has moved the selection to index i.
	/// </summary>
	public IEnumerator TutorialScrollToIndex(int i)
	{
		while (!m_CarouselReady || !isReady)
		{
			yield return null;
		}
		while (m_SelectedLocation != i)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Hides the village's bottom bar and sets the top bar to show only its first element.
	/// </summary>
	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetBottomVisible(false);
			VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
		}
	}
}
