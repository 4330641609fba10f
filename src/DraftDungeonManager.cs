/*
 * Keeps the client-side state of a weekly draft dungeon: the week's floors, the units drafted,
 * discarded or killed in the current run, the enemies for each battle of the current floor,
 * leaderboard ranks, and floor and weekly rewards. Full state comes from the server through
 * Initialize, both when the feature is enabled and when a new week starts. Ranking refreshes and
 * battle results come back through OnGetInfo. StartBattle, CompleteBattle, StartOver and the claim
 * methods update local state at once and send matching messages to ServerManager. UpdateTime
 * counts down two server-derived timestamps to lock the week and then request the next one, and it
 * invokes the registered listeners when the dungeon data or the week state changes.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Core;
using DB;
using static DB.CraftingDB;
using PlayFab.ClientModels;
using ServerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DraftDungeonManager : Singleton<DraftDungeonManager>
{
	/// <summary>
	/// One leaderboard row holding every player with the same score; m_Rank is the 1-based position
	/// of the row's first player, so tied players share a rank and the next row skips ahead by the
	/// size of the tie.
	/// </summary>
	public class RankList
	{
		public int m_FloorIndex;

		public int m_BattleIndex;

		public int m_Score;

		public int m_Rank;

		public global::GSDraftDungeonWeeklyReward m_Reward;

		public List<global::ServerObjects.DungeonPlayer> m_Players;
	}

	public static int DRAFT_COUNT = 8;

	/// <summary>
	/// Also the multiplier that turns a floor and battle index into one score, e.g. floor 2, battle
	/// 3 gives 2 * 5 + 3 = 13.
	/// </summary>
	public static int MAX_BATTLES_PER_FLOOR = 5;

	/// <summary>
	/// Static floor definitions for the week, in server order; positions in this list are the floor
	/// indices used everywhere else in the class.
	/// </summary>
	private List<GSDraftDungeonFloor> m_Floors;

	/// <summary>
	/// Copies of m_UsedCharacters taken before a battle, which FleeBattle restores.
	/// </summary>
	private Dictionary<int, DungeonUnit> m_LastUsedCharacters;

	/// <summary>
	/// Units used in this run keyed by unit ID, with HP fraction, death, discard flag and skill
	/// cooldowns; any unit present here is left out of the draft lists.
	/// </summary>
	private Dictionary<int, DungeonUnit> m_UsedCharacters;

	private List<DungeonPlayer> m_Players;

	private List<RankList> m_Ranks;

	private List<RankList> m_LastRanks;

	private GSDraftDungeonFloor m_Difficulty;

	/// <summary>
	/// One enemy list per battle of the current floor, padded to MAX_BATTLES_PER_FLOOR lists by
	/// FindEnemiesForFloor.
	/// </summary>
	private List<List<Character>> m_Enemies;

	/// <summary>
	/// DB timestamp at which play for the week stops; m_Timer counts down to it.
	/// </summary>
	private long m_TimeStamp;

	/// <summary>
	/// DB timestamp at which the lock period ends and a new week is requested; m_LockedTimer counts
	/// down to it.
	/// </summary>
	private long m_LockTimestamp;

	/// <summary>
	/// Remaining seconds, holding the last positive value until it is reset to 0 once, so each
	/// transition in UpdateTime fires a single time.
	/// </summary>
	private long m_Timer;

	private long m_LockedTimer;

	/// <summary>
	/// True while a new-week request is outstanding, which keeps IsLocked true.
	/// </summary>
	private bool m_WeekSwitching;

	/// <summary>
	/// Stops Enable from sending a second info request before the first one has answered.
	/// </summary>
	private bool m_TryingToEnable;

	private int m_Week;

	/// <summary>
	/// Week recorded by StartBattle; CompleteBattle drops results if the week has changed since
	/// then.
	/// </summary>
	private int m_WeekInProgress;

	private int m_FloorIndex;

	private int m_BattleIndex;

	private bool m_Stuck;

	/// <summary>
	/// Floor whose completion reward has not been claimed yet, or -1 when none is pending.
	/// </summary>
	private int m_FloorRewardsIndex;

	private int m_BestFloorIndex;

	private int m_BestBattleIndex;

	private int m_Rank;

	private int m_PvpTier;

	private int m_LastWeek;

	private int m_LastFloorIndex;

	private int m_LastBattleIndex;

	private int m_LastWeeksRank;

	private int m_LastPvpTier;

	private bool m_LastWeeksReward;

	/// <summary>
	/// Stays true until Initialize receives valid dungeon and week info.
	/// </summary>
	private bool m_Disabled;

	private Action m_DungeonChangedAction;

	private Action m_WeekStateChangedAction;

	/// <summary>
	/// The -1 values mean "none yet", and tier 1 is used until the server supplies a tier.
	/// </summary>
	public DraftDungeonManager()
	{
		m_Floors = new List<GSDraftDungeonFloor>(20);
		m_LastUsedCharacters = new Dictionary<int, DungeonUnit>();
		m_UsedCharacters = new Dictionary<int, DungeonUnit>();
		m_Players = new List<DungeonPlayer>();
		m_Ranks = new List<RankList>();
		m_LastRanks = new List<RankList>();
		m_Enemies = new List<List<Character>>(MAX_BATTLES_PER_FLOOR);
		m_LockTimestamp = 10L;
		m_FloorRewardsIndex = -1;
		m_BestFloorIndex = -1;
		m_BestBattleIndex = -1;
		m_PvpTier = 1;
		m_LastWeek = -1;
		m_LastFloorIndex = -1;
		m_LastBattleIndex = -1;
		m_LastWeeksRank = -1;
		m_LastPvpTier = 1;
		m_Disabled = true;
	}

	public List<GSDraftDungeonFloor> GetFloors()
	{
		return m_Floors;
	}

	public bool IsInitialDraftDone()
	{
		return m_UsedCharacters.Count > 0;
	}

	public List<DungeonPlayer> GetPlayers()
	{
		return m_Players;
	}

	public List<RankList> GetRanks()
	{
		return m_Ranks;
	}

	public List<RankList> GetLastWeeksRanks()
	{
		return m_LastRanks;
	}

	public GSDraftDungeonFloor GetDifficulty()
	{
		return m_Difficulty;
	}

	public long GetTimer()
	{
		return m_Timer;
	}

	public bool IsLocked()
	{
		// Locked after the play countdown has reached zero while the lock countdown is still
		// running, e.g. m_Timer 0 and m_LockedTimer 300, or while a new week is being fetched.
		if (m_Timer == 0L && m_LockedTimer > 0L)
		{
			return true;
		}
		return m_WeekSwitching;
	}

	public float GetLockedTimer()
	{
		return m_LockedTimer;
	}

	public int GetFloorIndex()
	{
		return m_FloorIndex;
	}

	public int GetBattleIndex()
	{
		return m_BattleIndex;
	}

	public bool IsRewardAvailable()
	{
		return m_FloorRewardsIndex >= 0;
	}

	public int GetFloorRewardsIndex()
	{
		return m_FloorRewardsIndex;
	}

	public int GetBestFloorIndex()
	{
		return m_BestFloorIndex;
	}

	public int GetCurrentRank()
	{
		return m_Rank;
	}

	public int GetPvPTier()
	{
		return m_PvpTier;
	}

	public int GetLastWeeksRank()
	{
		return m_LastWeeksRank;
	}

	public bool IsLastWeeksRewardAvailable()
	{
		return m_LastWeeksReward;
	}

	public int GetLastWeeksPvPTier()
	{
		return m_LastPvpTier;
	}

	public bool IsStuck()
	{
		return m_Stuck;
	}

	public bool IsDisabled()
	{
		return m_Disabled;
	}

	public void AddDungeonChangedAction(Action action)
	{
		// Delegate.Combine appends, so adding the same action twice makes it run twice;
		// Delegate.Remove takes off its last occurrence.
		m_DungeonChangedAction = (Action)Delegate.Combine(m_DungeonChangedAction, action);
	}

	public void RemoveDungeonChangedAction(Action action)
	{
		m_DungeonChangedAction = (Action)Delegate.Remove(m_DungeonChangedAction, action);
	}

	public void AddWeekStateChangedAction(Action action)
	{
		m_WeekStateChangedAction = (Action)Delegate.Combine(m_WeekStateChangedAction, action);
	}

	public void RemoveWeekStateChangedAction(Action action)
	{
		m_WeekStateChangedAction = (Action)Delegate.Remove(m_WeekStateChangedAction, action);
	}

	public GSDraftDungeonFloor GetCurrentFloor()
	{
		// Past the last floor this returns null, matching IsDungeonComplete.
		if (m_FloorIndex >= m_Floors.Count)
		{
			return null;
		}
		return m_Floors[m_FloorIndex];
	}

	public GSDraftDungeonFloor GetRewardsFloor()
	{
		if (m_FloorRewardsIndex < 0 || m_FloorRewardsIndex >= m_Floors.Count)
		{
			return null;
		}
		return m_Floors[m_FloorRewardsIndex];
	}

	public GSDraftDungeonFloor GetFloor(int index)
	{
		if (index < 0 || index >= m_Floors.Count)
		{
			return null;
		}
		return m_Floors[index];
	}

	public List<DungeonUnit> UsedCharactersToList()
	{
		// A new list holding the same unit objects: later additions to the dictionary don't change
		// it, but edits to the units show through.
		return new List<DungeonUnit>(m_UsedCharacters.Values);
	}

	public IEnumerable<DungeonUnit> GetUsedCharacters()
	{
		// Live view of the dictionary values, which changes as units are drafted or cleared.
		return m_UsedCharacters.Values;
	}

	public ServerObjects.DungeonUnit GetCharacter(int id)
	{
		ServerObjects.DungeonUnit dungeonUnit = null;
		m_UsedCharacters.TryGetValue(id, out dungeonUnit);
		return dungeonUnit;
	}

	private void Awake()
	{
	}

	private void OnEnable()
	{
		// Subscribing here lets a level-up turn the dungeon on once the player reaches the unlock
		// level.
		LevelManager.OnLevelUpdate += OnLevelUpdate;
	}

	private void OnDisable()
	{
		LevelManager.OnLevelUpdate -= OnLevelUpdate;
	}

	private void OnLevelUpdate(bool newLvl)
	{
		if (newLvl)
		{
			Enable();
		}
	}

	public void Enable()
	{
		// Runs only when disabled, with no request pending, and at or above the feature's unlock
		// level; week 0 is sent and the reply goes to EnterDungeon.
		if (m_Disabled && !m_TryingToEnable)
		{
			int level = BlitzHelper.currentUser.GetLevel();
			if (level >= GSLevelUnlock.ByFeature("draft dungeon"))
			{
				m_TryingToEnable = true;
				Debug.Log($"<color=blue>[DRAFT DUNGEON MANAGER]</color> Dungeon ENABLED player level {level}");
				ServerManager.Instance.SendMSG_draftDungeonGetInfo(0, EnterDungeon);
			}
		}
	}

	private void EnterDungeon(ServerObj_Response response)
	{
		// The flag is cleared even if Initialize disables the dungeon again, so a later level-up
		// can retry; week-state listeners run only when enabling succeeded.
		m_TryingToEnable = false;
		Initialize(response.dungeonInfo);
		if (!IsDisabled() && m_WeekStateChangedAction != null)
		{
			m_WeekStateChangedAction();
		}
	}

	private void OnSetEndTime(ServerObj_Response response)
	{
		// Only the timestamps are refreshed here; floors, units and ranks are left as they are.
		if (response.dungeonInfo != null)
		{
			Debug.Log("<color=blue>[DRAFT DUNGEON MANAGER]</color> Set week " + m_Week + " time " + response.dungeonInfo.weekInfo.leftSecs);
			UpdateServerTime(response.dungeonInfo);
		}
	}

	public void SetEndTime(int seconds)
	{
	}

	/// <summary>
	/// Replaces all run state with a server snapshot; with null dungeon or week info it only sets
	/// m_Disabled and leaves the other fields unchanged. A pending reward maps to the floor before
	/// the current one, e.g. floor index 3 with rewardAvailable gives m_FloorRewardsIndex 2.
	/// </summary>
	public void Initialize(DungeonInfo dungeonInfo)
	{
		if (dungeonInfo == null)
		{
			int level = BlitzHelper.currentUser.GetLevel();
			if (level < GSLevelUnlock.ByFeature("draft dungeon"))
			{
				Debug.Log($"<color=blue>[DRAFT DUNGEON MANAGER]</color> Dungeon DISABLED player level {level}");
			}
			else
			{
				Debug.LogError("DraftDungeonManager.Initialize() Dungeon info should never be null");
			}
			m_Disabled = true;
			return;
		}
		if (dungeonInfo.weekInfo == null)
		{
			m_Disabled = true;
			Debug.LogError("DraftDungeonManager.Initialize() Week info should never be null");
			return;
		}
		m_Disabled = false;
		m_Week = dungeonInfo.week;
		m_FloorIndex = dungeonInfo.floorIndex;
		m_BattleIndex = dungeonInfo.battleIndex;
		if (dungeonInfo.rewardAvailable)
		{
			m_FloorRewardsIndex = m_FloorIndex - 1;
		}
		else
		{
			m_FloorRewardsIndex = -1;
		}
		m_BestFloorIndex = dungeonInfo.deepestFloorIndex;
		m_BestBattleIndex = dungeonInfo.deepestBattleIndex;
		m_PvpTier = dungeonInfo.tier;
		m_Stuck = dungeonInfo.stuck;
		m_UsedCharacters.Clear();
		if (dungeonInfo.usingUnits != null)
		{
			foreach (DungeonUnit dungeonUnit in dungeonInfo.usingUnits)
			{
				// Dictionary.Add throws if the server sends the same unitID twice.
				m_UsedCharacters.Add(dungeonUnit.unitID, dungeonUnit);
			}
		}
		// The snapshot matches the server state, so fleeing the next battle returns to it.
		SaveCurrentUsedCharacters();
		m_Floors.Clear();
		if (dungeonInfo.floors != null)
		{
			foreach (DungeonFloor dungeonFloor in dungeonInfo.floors)
			{
				GSDraftDungeonFloor staticFloor = null;
				// Floors with no static entry are skipped, which moves every later floor down one
				// index.
				if (GSStaticData<GSDraftDungeonFloor>.data.TryGetValue(dungeonFloor.floorID, out staticFloor))
				{
					m_Floors.Add(staticFloor);
				}
			}
		}
		// Enemies are built only after m_Floors and m_PvpTier are loaded, because
		// FindEnemiesForFloor reads both.
		UpdateEnemies();
		UpdateServerTime(dungeonInfo);
		UpdateLastWeek(dungeonInfo);
		SortPlayers(dungeonInfo);
		Debug.Log($"<color=blue>[DRAFT DUNGEON MANAGER]</color> Initialized week {m_Week}, time {m_Timer}, weekly reward {m_LastWeeksReward}");
	}

	private void UpdateServerTime(DungeonInfo dungeonInfo)
	{
		if (dungeonInfo != null && dungeonInfo.weekInfo != null)
		{
			// Both timestamps are anchored at the current DB time: with leftSecs 3600,
			// timeOffsetSecs 60 and lockWeekSecs 600, play ends at now + 3540 and the lock ends at
			// now + 4200; UpdateTime then refreshes the countdowns at once.
			m_TimeStamp = DBTimeHelper.GetCurrentDBTimestamp() + Mathf.FloorToInt((float)dungeonInfo.weekInfo.leftSecs - dungeonInfo.weekInfo.timeOffsetSecs);
			m_LockTimestamp = DBTimeHelper.GetCurrentDBTimestamp() + Mathf.CeilToInt((float)dungeonInfo.weekInfo.leftSecs + dungeonInfo.weekInfo.lockWeekSecs);
			UpdateTime();
		}
	}

	private void UpdateLastWeek(DungeonInfo dungeonInfo)
	{
		// Last week's fields change only when the server sends them; otherwise the earlier values
		// are kept.
		if (dungeonInfo.lastWeekUserInfo != null)
		{
			m_LastWeek = dungeonInfo.lastWeekUserInfo.week;
			m_LastFloorIndex = dungeonInfo.lastWeekUserInfo.deepestFloorIndex;
			m_LastBattleIndex = dungeonInfo.lastWeekUserInfo.deepestBattleIndex;
			m_LastWeeksReward = dungeonInfo.lastWeekUserInfo.weeklyRewardAvailable;
			if (m_LastWeeksReward)
			{
				// A pending weekly reward marks the dungeon alerts for refresh.
				AlertManager.SetDirtyDraftDungeonNotifications();
			}
			m_LastPvpTier = dungeonInfo.lastWeekUserInfo.tier;
		}
	}

	/// <summary>
	/// The reset is applied locally without waiting for a reply; both the current units and the
	/// snapshot are cleared, so FleeBattle afterwards restores an empty set.
	/// </summary>
	public void StartOver()
	{
		ServerManager.Instance.SendMSG_draftDungeonStartOver(m_Week, null);
		m_FloorIndex = 0;
		m_BattleIndex = 0;
		m_FloorRewardsIndex = -1;
		m_Stuck = false;
		m_LastUsedCharacters.Clear();
		m_UsedCharacters.Clear();
		UpdateEnemies();
	}

	private void UpdateEnemies()
	{
		FindEnemiesForFloor(m_FloorIndex, m_Enemies);
	}

	/// <summary>
	/// Fills floorEnemies in place with one list per battle group, clearing and reusing the
	/// existing lists and adding lists up to MAX_BATTLES_PER_FLOOR. An out-of-range floor leaves
	/// them all empty. Group j uses the difficulty row for this instance's m_PvpTier, floor number
	/// floorIndex + 1 and group j + 1, even when the caller passes its own list.
	/// </summary>
	public void FindEnemiesForFloor(int floorIndex, List<List<Character>> floorEnemies)
	{
		foreach (List<Character> floorEnemy in floorEnemies)
		{
			floorEnemy.Clear();
		}
		// Only adds lists; a list that already holds more than five groups is not shortened.
		for (int i = floorEnemies.Count; i < MAX_BATTLES_PER_FLOOR; i++)
		{
			floorEnemies.Add(new List<Character>(5));
		}
		if (floorIndex < 0 || floorIndex >= m_Floors.Count)
		{
			Debug.LogError($"DraftDungeonManager.FindEnemiesForFloor() No floor for index {floorIndex}");
			return;
		}
		GSDraftDungeonFloor gSDraftDungeonFloor = m_Floors[floorIndex];
		for (int j = 0; j < floorEnemies.Count; j++)
		{
			GSDraftDungeonDifficulty gSDraftDungeonDifficulty = null;
			// Takes the first matching row in the dictionary's enumeration order.
			foreach (GSDraftDungeonDifficulty difficulty in GSStaticData<GSDraftDungeonDifficulty>.data.Values)
			{
				if (difficulty.pvpTier == m_PvpTier && difficulty.floorNumber == floorIndex + 1 && difficulty.group == j + 1)
				{
					gSDraftDungeonDifficulty = difficulty;
					break;
				}
			}
			if (gSDraftDungeonDifficulty == null)
			{
				Debug.LogError($"DraftDungeonManager.FindEnemiesForFloor() Not valid difficulty, pvp tier: {m_PvpTier} floor: {floorIndex} group: {j}");
				continue;
			}
			List<Character> groupEnemies = floorEnemies[j];
			float totalWeight = 0f;
			// Each enemy row for this floor ID and group becomes a new character with the
			// difficulty's AI override, defense scaled by hpPercent and full HP; awakenLevel 3,
			// for example, adds the keys at indices 1 and 2.
			foreach (GSDraftDungeonEnemy staticEnemy in GSStaticData<GSDraftDungeonEnemy>.data.Values)
			{
				if (Str.Equals(staticEnemy.floorID, gSDraftDungeonFloor.id) && staticEnemy.group == j + 1)
				{
					GSCharacter gSCharacter = GSCharacter.ByClassID(staticEnemy.classID);
					Character character = Character.FromCharacter(gSCharacter, 0, 0, Character.TEMP_UNIT_ID, null, null, -1f, BattleInitChar.BossType.NotBoss, 0);
					character.useSkillsInSequence = false;
					character.aiOverride = gSDraftDungeonDifficulty.aiOverride;
					character.AdjustDefense(gSDraftDungeonDifficulty.hpPercent);
					character.hp = character.maxHP;
					for (int k = 1; k <= gSDraftDungeonDifficulty.awakenLevel - 1; k++)
					{
						character.AddUnitKey(AwakenDB.s_AwakenKeys[k], 1);
					}
					groupEnemies.Add(character);
					// Weight grows with rarity: rarity 1 gives 1.0 and rarity 3 gives 2.0. After
					// the loop each weight is divided by the group total so they sum to 1, e.g.
					// 1/3 and 2/3.
					float weight = 0.5f + 0.5f * character.rarity;
					character.multiplier = weight;
					totalWeight += weight;
				}
			}
			// Empty groups are skipped, which also avoids dividing by a zero total.
			if (groupEnemies.Count <= 0)
			{
				continue;
			}
			foreach (Character enemy in groupEnemies)
			{
				enemy.multiplier /= totalWeight;
				enemy.powerOverride = gSDraftDungeonDifficulty.power;
			}
		}
	}

	public void UpdateRankings()
	{
		// Not sent while locked or disabled; the reply goes to OnGetInfo.
		if (!IsLocked() && !IsDisabled())
		{
			Debug.Log($"<color=blue>[DRAFT DUNGEON MANAGER]</color> Request update week {m_Week}, time {m_Timer}");
			ServerManager.Instance.SendMSG_draftDungeonGetInfo(m_Week, OnGetInfo);
		}
	}

	/// <summary>
	/// Receives both ranking refreshes and battle-end replies. Only timers and ranks are refreshed,
	/// not floors or units; a different week is logged but still applied.
	/// </summary>
	private void OnGetInfo(ServerObj_Response response)
	{
		if (response.dungeonInfo != null)
		{
			if (response.dungeonInfo.week != m_Week)
			{
				Debug.LogError($"DraftDungeonManager.OnGetNewWeek() Week {response.dungeonInfo.week} is the same as current {m_Week}");
			}
			UpdateServerTime(response.dungeonInfo);
			SortPlayers(response.dungeonInfo);
			if (m_DungeonChangedAction != null)
			{
				m_DungeonChangedAction();
			}
		}
		else
		{
			Debug.LogError("DraftDungeonManager.OnGetInfo() No dungeon info");
		}
	}

	private void SortPlayers(DungeonInfo dungeonInfo)
	{
		// This week's rank is always recomputed; last week's rank only when both last-week players
		// and user info are present.
		m_Rank = FillRanks(m_Ranks, dungeonInfo.players, dungeonInfo.tier);
		if (dungeonInfo.lastWeekPlayers != null && dungeonInfo.lastWeekUserInfo != null)
		{
			m_LastWeeksRank = FillRanks(m_LastRanks, dungeonInfo.lastWeekPlayers, dungeonInfo.lastWeekUserInfo.tier);
		}
	}

	/// <summary>
	/// Builds rows in descending score order by insertion, then gives them competition ranks: rows
	/// of 2 and 1 players get ranks 1 and 3. Returns the current user's rank, or 0 when the user is
	/// not listed.
	/// </summary>
	private static int FillRanks(List<RankList> ranks, DungeonPlayer[] players, int pvpTier)
	{
		ranks.Clear();
		foreach (DungeonPlayer dungeonPlayer in players)
		{
			int playerScore = GetPlayerScore(dungeonPlayer);
			// Counts the rows passed; -1 means the player joined an existing row. Example: rows
			// scored [20, 12] and a player with 15 give insertIndex 1, so the new row goes between
			// them. Passing every row leaves it at ranks.Count, which appends.
			int insertIndex = 0;
			for (int j = 0; j < ranks.Count; j++)
			{
				RankList rankList = ranks[j];
				if (playerScore == rankList.m_Score)
				{
					rankList.m_Players.Add(dungeonPlayer);
					insertIndex = -1;
					break;
				}
				if (playerScore > rankList.m_Score)
				{
					insertIndex = j;
					break;
				}
				insertIndex++;
			}
			if (insertIndex >= 0)
			{
				RankList newRankList = new RankList();
				newRankList.m_FloorIndex = dungeonPlayer.deepestFloorIndex;
				newRankList.m_BattleIndex = dungeonPlayer.deepestBattleIndex;
				newRankList.m_Score = playerScore;
				newRankList.m_Players = new List<DungeonPlayer>();
				newRankList.m_Players.Add(dungeonPlayer);
				if (insertIndex < ranks.Count)
				{
					ranks.Insert(insertIndex, newRankList);
				}
				else
				{
					ranks.Add(newRankList);
				}
			}
		}
		int userRank = 0;
		// A row's rank is 1 plus the number of players in all earlier rows.
		int rank = 1;
		for (int k = 0; k < ranks.Count; k++)
		{
			RankList rankList = ranks[k];
			rankList.m_Rank = rank;
			rankList.m_Reward = GetWeeklyRewards(rank, pvpTier);
			if (userRank == 0)
			{
				for (int l = 0; l < rankList.m_Players.Count; l++)
				{
					if (rankList.m_Players[l].userID == BlitzHelper.currentUser.ID)
					{
						userRank = rank;
						break;
					}
				}
			}
			rank += rankList.m_Players.Count;
		}
		return userRank;
	}

	public static int GetPlayerScore(DungeonPlayer player)
	{
		return player.deepestFloorIndex * MAX_BATTLES_PER_FLOOR + player.deepestBattleIndex;
	}

	/// <summary>
	/// The players score of how far they've gotten through their current dungeon run
	/// </summary>
	public int GetCurrentScore()
	{
		return m_FloorIndex * MAX_BATTLES_PER_FLOOR + m_BattleIndex;
	}

	/// <summary>
	/// The players score of how far they've gotten through all of their dungeon runs
	/// </summary>
	public int GetHighScore()
	{
		// With the initial -1 indices this gives -6, so CompleteBattle records any first progress
		// as a new best.
		return m_BestFloorIndex * MAX_BATTLES_PER_FLOOR + m_BestBattleIndex;
	}

	public int GetLastWeeksScore()
	{
		// Gives -6 when no last-week info has been received.
		return m_LastFloorIndex * MAX_BATTLES_PER_FLOOR + m_LastBattleIndex;
	}

	/// <summary>
	/// Looks only in this week's ranks; a player who is not listed gets one past the total count,
	/// e.g. 8 when 7 players are ranked.
	/// </summary>
	public int GetRank(int playerID)
	{
		int playerCount = 0;
		for (int i = 0; i < m_Ranks.Count; i++)
		{
			RankList rankList = m_Ranks[i];
			playerCount += rankList.m_Players.Count;
			for (int j = 0; j < rankList.m_Players.Count; j++)
			{
				if (rankList.m_Players[j].userID == playerID)
				{
					return rankList.m_Rank;
				}
			}
		}
		Debug.LogWarning("DraftDungeonManager.GetRank() Could not find player in ranks");
		return playerCount + 1;
	}

	public Dictionary<int, List<Character>> GetEnemyGroups()
	{
		// Holds only the battles not yet fought, renumbered from 1: at battle index 2, keys 1 to 3
		// map to battles 2 to 4. The lists are the ones in m_Enemies and are cleared by the next
		// UpdateEnemies.
		Dictionary<int, List<Character>> enemyGroups = new Dictionary<int, List<Character>>(MAX_BATTLES_PER_FLOOR);
		int groupKey = 1;
		for (int i = m_BattleIndex; i < m_Enemies.Count; i++)
		{
			enemyGroups.Add(groupKey, m_Enemies[i]);
			groupKey++;
		}
		return enemyGroups;
	}

	public List<Character> GetEnemyList()
	{
		// The same remaining battles flattened into one list; the capacity assumes five enemies
		// per group.
		List<Character> enemies = new List<Character>(MAX_BATTLES_PER_FLOOR * 5);
		for (int i = m_BattleIndex; i < m_Enemies.Count; i++)
		{
			enemies.AddRange(m_Enemies[i]);
		}
		return enemies;
	}

	/// <summary>
	/// Results are dropped when stuck, locked, or when the week changed after StartBattle. A loss
	/// sets stuck and leaves the indices unchanged until StartOver or Initialize. A win advances
	/// the battle index: a win in battle 4 of floor 1 makes floor 1's reward claimable and moves to
	/// floor 2, battle 0.
	/// </summary>
	public void CompleteBattle(Dictionary<int, BattleCharacter> heroes, bool win)
	{
		if (m_Stuck)
		{
			Debug.LogError("DungeonManager.CompleteBattle() Player is stuck, dungeon needs to be reset before a battle can be completed");
			return;
		}
		if (IsLocked() || m_Week != m_WeekInProgress)
		{
			return;
		}
		foreach (BattleCharacter battleCharacter in heroes.Values)
		{
			UpdateBattleCharacter(battleCharacter);
		}
		// The snapshot is taken before the report, so a later flee returns to the state after this
		// battle.
		SaveCurrentUsedCharacters();
		ServerManager.Instance.SendMSG_draftDungeonBattleEnd(m_Week, m_FloorIndex, m_BattleIndex, win, UsedCharactersToList(), OnGetInfo);
		if (!win)
		{
			m_Stuck = true;
			return;
		}
		m_BattleIndex++;
		if (m_BattleIndex >= MAX_BATTLES_PER_FLOOR)
		{
			m_FloorRewardsIndex = m_FloorIndex;
			m_FloorIndex++;
			m_BattleIndex = 0;
		}
		// The best position is updated only on a strictly higher score.
		if (GetCurrentScore() > GetHighScore())
		{
			m_BestFloorIndex = m_FloorIndex;
			m_BestBattleIndex = m_BattleIndex;
		}
		UpdateEnemies();
	}

	public bool IsDungeonComplete()
	{
		return m_FloorIndex >= m_Floors.Count;
	}

	/// <summary>
	/// Clears the pending reward locally before the server answers and returns its static row for
	/// display; returns null when nothing is pending.
	/// </summary>
	public GSDraftDungeonReward ClaimFloorReward(Action<ServerObj_Response> onRewardClaimed = null)
	{
		if (m_FloorRewardsIndex < 0)
		{
			return null;
		}
		ServerManager.Instance.SendMSG_draftDungeonClaimReward(m_Week, onRewardClaimed);
		GSDraftDungeonReward floorRewards = GetFloorRewards(m_FloorRewardsIndex);
		m_FloorRewardsIndex = -1;
		if (m_DungeonChangedAction != null)
		{
			m_DungeonChangedAction();
		}
		return floorRewards;
	}

	public GSDraftDungeonWeeklyReward ClaimWeeklyReward(Action<ServerObj_Response> onRewardClaimed = null)
	{
		if (!m_LastWeeksReward)
		{
			Debug.LogError("DungeonManager.ClaimWeeklyReward() Reward not available");
			return null;
		}
		Debug.Log($"<color=blue>[DRAFT DUNGEON MANAGER]</color> Claim weekly reward week {m_Week}, reward from week {m_LastWeek}");
		// The flag is cleared before sending, so repeated calls after this one return null.
		m_LastWeeksReward = false;
		ServerManager.Instance.SendMSG_draftDungeonClaimWeeklyReward(m_Week, onRewardClaimed);
		// The reward is looked up from last week's rank and tier, not this week's.
		GSDraftDungeonWeeklyReward gSDraftDungeonWeeklyReward = GetWeeklyRewards(m_LastWeeksRank, m_LastPvpTier);
		if (gSDraftDungeonWeeklyReward == null)
		{
			Debug.LogError($"DungeonManager.ClaimWeeklyReward() Couldn't find reward for rank {m_LastWeeksRank} and tier {m_LastPvpTier}");
		}
		AlertManager.SetDirtyDraftDungeonNotifications();
		return gSDraftDungeonWeeklyReward;
	}

	/// <summary>
	/// Creates an entry if the unit was not drafted yet, then stores its HP fraction, death state
	/// and the cooldowns of its active skills. Passive skills are skipped, and saved skills missing
	/// from the character keep their old values.
	/// </summary>
	public void UpdateBattleCharacter(BattleCharacter bc)
	{
		DungeonUnit dungeonUnit = null;
		if (!m_UsedCharacters.TryGetValue(bc.character.unitID, out dungeonUnit))
		{
			dungeonUnit = new DungeonUnit();
			dungeonUnit.unitID = bc.character.unitID;
			dungeonUnit.died = false;
			dungeonUnit.discarded = false;
			m_UsedCharacters.Add(dungeonUnit.unitID, dungeonUnit);
		}
		dungeonUnit.hpPct = bc.character.hp / bc.character.maxHP;
		dungeonUnit.died = bc.character.isDead;
		if (dungeonUnit.skills == null)
		{
			dungeonUnit.skills = new Dictionary<string, int>(5);
		}
		foreach (Skill skill in bc.character.skills)
		{
			if (!skill.isPassive)
			{
				if (dungeonUnit.skills.ContainsKey(skill.skillID))
				{
					dungeonUnit.skills[skill.skillID] = skill.currentCooldown;
				}
				else
				{
					dungeonUnit.skills.Add(skill.skillID, skill.currentCooldown);
				}
			}
		}
	}

	/// <summary>
	/// Adds the unit at full health; a unit that is already present is left unchanged, so drafting
	/// it again does not reset its state.
	/// </summary>
	public void DraftCharacter(Character character)
	{
		DungeonUnit dungeonUnit = null;
		if (!m_UsedCharacters.TryGetValue(character.unitID, out dungeonUnit))
		{
			dungeonUnit = new DungeonUnit();
			dungeonUnit.unitID = character.unitID;
			dungeonUnit.died = false;
			dungeonUnit.discarded = false;
			dungeonUnit.hpPct = 1f;
			m_UsedCharacters.Add(dungeonUnit.unitID, dungeonUnit);
		}
	}

	/// <summary>
	/// Discarded units stay in m_UsedCharacters, so they never reappear in the draft lists; a
	/// missing unit is added at full health first.
	/// </summary>
	public void DiscardCharacter(Character c)
	{
		DungeonUnit dungeonUnit = null;
		if (!m_UsedCharacters.TryGetValue(c.unitID, out dungeonUnit))
		{
			dungeonUnit = new DungeonUnit();
			dungeonUnit.unitID = c.unitID;
			dungeonUnit.hpPct = 1f;
			dungeonUnit.died = false;
			m_UsedCharacters.Add(dungeonUnit.unitID, dungeonUnit);
		}
		dungeonUnit.discarded = true;
	}

	/// <summary>
	/// Owned units not used in this run, minus those already picked: BattleInitData.heroes for the
	/// initial draft, otherwise units in the current battle, matched by unit ID. The result is
	/// sorted by ascending displayPower.
	/// </summary>
	public List<Character> GenerateAvailableDraftList(bool initialDraft)
	{
		List<Character> draftList = new List<Character>(BlitzHelper.currentUser.units.Count);
		foreach (Character unit in BlitzHelper.currentUser.units.Values)
		{
			if (!m_UsedCharacters.ContainsKey(unit.unitID))
			{
				draftList.Add(unit);
			}
		}
		if (initialDraft)
		{
			for (int i = 0; i < BattleInitData.heroes.Count; i++)
			{
				if (draftList.Contains(BattleInitData.heroes[i]))
				{
					draftList.Remove(BattleInitData.heroes[i]);
				}
			}
		}
		else
		{
			draftList.RemoveAll((Character x) => BattleManager.Instance().characterManager.heroes.ContainsKey(x.unitID));
		}
		draftList = draftList.OrderBy((Character x) => x.displayPower).ToList();
		return draftList;
	}

	/// <summary>
	/// Same filter and ordering as GenerateAvailableDraftList, without removing battle heroes.
	/// </summary>
	public List<Character> GetDraftList()
	{
		List<Character> draftList = new List<Character>(BlitzHelper.currentUser.units.Count);
		foreach (Character unit in BlitzHelper.currentUser.units.Values)
		{
			if (!m_UsedCharacters.ContainsKey(unit.unitID))
			{
				draftList.Add(unit);
			}
		}
		draftList = draftList.OrderBy((Character x) => x.displayPower).ToList();
		return draftList;
	}

	/// <summary>
	/// Drafted units that are alive still count; e.g. 30 owned units with one dead and one
	/// discarded give 28.
	/// </summary>
	public int GetAvailableHeroCount()
	{
		int availableCount = BlitzHelper.currentUser.units.Count;
		foreach (DungeonUnit usedUnit in m_UsedCharacters.Values)
		{
			if (usedUnit.died || usedUnit.discarded)
			{
				availableCount--;
			}
		}
		return availableCount;
	}

	public GSDraftDungeonReward GetCurrentFloorRewards()
	{
		return GetFloorRewards(m_FloorIndex);
	}

	/// <summary>
	/// Matches the reward row by 1-based floor number and tier, not by floor ID; the floor's
	/// rewardType appears only in the log.
	/// </summary>
	public GSDraftDungeonReward GetFloorRewards(int floorIndex)
	{
		if (floorIndex >= m_Floors.Count)
		{
			return null;
		}
		GSDraftDungeonFloor gSDraftDungeonFloor = m_Floors[floorIndex];
		GSDraftDungeonReward floorReward = null;
		foreach (GSDraftDungeonReward reward in GSStaticData<GSDraftDungeonReward>.data.Values)
		{
			if (reward.floorNumber == floorIndex + 1 && reward.pvpTier == m_PvpTier)
			{
				floorReward = reward;
				break;
			}
		}
		if (floorReward == null)
		{
			Debug.LogError($"DraftDungeonManager.GetFloorRewards() Cannot find reward for floor index {floorIndex}, reward type {gSDraftDungeonFloor.rewardType}, and pvp tier {m_PvpTier}");
		}
		return floorReward;
	}

	public GSDraftDungeonWeeklyReward GetCurrentWeeklyRewards()
	{
		return GetWeeklyRewards(m_Rank, m_PvpTier);
	}

	public GSDraftDungeonWeeklyReward GetPlayersWeeklyRewards(int playerID)
	{
		return GetWeeklyRewards(GetRank(playerID), m_PvpTier);
	}

	public GSDraftDungeonWeeklyReward GetWeeklyRewards(int rank)
	{
		return GetWeeklyRewards(rank, m_PvpTier);
	}

	/// <summary>
	/// Returns the first row in the static data's enumeration order whose tier matches and whose
	/// rank is not below the requested rank. For rank 5, a rank-3 row is skipped and a rank-10 row
	/// may be returned. Rank 0, given when the user is unranked, accepts any row of the tier.
	/// </summary>
	public static GSDraftDungeonWeeklyReward GetWeeklyRewards(int rank, int pvpTier)
	{
		GSDraftDungeonWeeklyReward weeklyReward = null;
		foreach (GSDraftDungeonWeeklyReward reward in GSStaticData<GSDraftDungeonWeeklyReward>.data.Values)
		{
			if (reward.pvpTier != pvpTier || reward.rank < rank)
			{
				continue;
			}
			if (weeklyReward == null || weeklyReward.rank < reward.rank)
			{
				weeklyReward = reward;
				break;
			}
		}
		if (weeklyReward == null)
		{
			Debug.LogError($"DraftDungeonManager.GetWeeklyRewards() Cannot find reward for rank {rank} and tier {pvpTier}");
		}
		return weeklyReward;
	}

	public void StartBattle()
	{
		// The snapshot lets FleeBattle undo changes made during this battle, and the recorded week
		// lets CompleteBattle reject results from an earlier week.
		SaveCurrentUsedCharacters();
		m_WeekInProgress = m_Week;
		ServerManager.Instance.SendMSG_draftDungeonBattleStart(m_Week, m_FloorIndex, m_BattleIndex, UsedCharactersToList(), null);
	}

	/// <summary>
	/// Purely local: units are restored as clones, so the snapshot stays intact and the player can
	/// flee more than once.
	/// </summary>
	public void FleeBattle()
	{
		m_UsedCharacters.Clear();
		foreach (KeyValuePair<int, DungeonUnit> lastUsedCharacter in m_LastUsedCharacters)
		{
			m_UsedCharacters.Add(lastUsedCharacter.Key, DungeonUnit.Clone(lastUsedCharacter.Value));
		}
	}

	private void SaveCurrentUsedCharacters()
	{
		m_LastUsedCharacters.Clear();
		foreach (KeyValuePair<int, DungeonUnit> usedCharacter in m_UsedCharacters)
		{
			m_LastUsedCharacters.Add(usedCharacter.Key, DungeonUnit.Clone(usedCharacter.Value));
		}
	}

	private void OnFocusUpdateServerTime(ServerObj_Response response)
	{
		if (response.dungeonInfo != null)
		{
			UpdateServerTime(response.dungeonInfo);
		}
	}

	private void Update()
	{
		UpdateTime();
	}

	private void UpdateTime()
	{
		// Skipped while disabled or while DBTimeHelper reports dirty. When the play countdown
		// first runs out, the week locks and week-state listeners run; when the lock countdown
		// runs out, m_WeekSwitching is set and the next week is requested.
		if (!m_Disabled && !DBTimeHelper.IsDirty())
		{
			long currentDBTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
			long timer = m_TimeStamp - currentDBTimestamp;
			long lockedTimer = m_LockTimestamp - currentDBTimestamp;
			if (timer > 0)
			{
				m_Timer = timer;
			}
			else if (m_Timer != 0L)
			{
				Debug.Log("<color=blue>[DRAFT DUNGEON MANAGER]</color> Locking week " + m_Week);
				m_Timer = 0L;
				if (m_WeekStateChangedAction != null)
				{
					m_WeekStateChangedAction();
				}
			}
			if (lockedTimer > 0)
			{
				m_LockedTimer = lockedTimer;
			}
			else if (m_LockedTimer != 0L)
			{
				Debug.Log("<color=blue>[DRAFT DUNGEON MANAGER]</color> Week over " + m_Week + ", try to start new week...");
				m_LockedTimer = 0L;
				m_WeekSwitching = true;
				ServerManager.Instance.SendMSG_draftDungeonNewWeek(m_Week, OnGetNewWeek);
			}
		}
	}

	private void OnGetNewWeek(ServerObj_Response response)
	{
		// Switching ends even on failure; a missing or unchanged week leaves state as it was.
		// m_LockedTimer is already 0, so another request is sent only after a timestamp refresh
		// makes the lock countdown positive and it runs out again.
		m_WeekSwitching = false;
		if (response.dungeonInfo == null)
		{
			Debug.LogError("DraftDungeonManager.OnGetNewWeek() No dungeon info");
		}
		else if (response.dungeonInfo.week == m_Week)
		{
			Debug.LogError("DraftDungeonManager.OnGetNewWeek() Week " + m_Week + " is the same as current");
		}
		else
		{
			Debug.Log("<color=blue>[DRAFT DUNGEON MANAGER]</color> Week " + m_Week + " ending, starting new week " + response.dungeonInfo.week + "!");
			Initialize(response.dungeonInfo);
			if (m_WeekStateChangedAction != null)
			{
				m_WeekStateChangedAction();
			}
		}
	}

	/// <summary>
	/// Copies the saved cooldowns onto the battle skills of units already in the run; skills with
	/// no saved entry keep their current cooldown.
	/// </summary>
	public void ApplyCooldowns(Dictionary<int, BattleCharacter> chars)
	{
		foreach (BattleCharacter battleCharacter in chars.Values)
		{
			DungeonUnit dungeonUnit = null;
			if (m_UsedCharacters.TryGetValue(battleCharacter.character.unitID, out dungeonUnit) && dungeonUnit.skills != null)
			{
				foreach (Skill skill in battleCharacter.character.skills)
				{
					if (dungeonUnit.skills.ContainsKey(skill.skillID))
					{
						skill.currentCooldown = dungeonUnit.skills[skill.skillID];
					}
				}
			}
		}
	}

	public List<QuantityChanceItem> GetFloorItems(int floorIndex, bool showReplayRewards = true)
	{
		List<QuantityChanceItem> floorItems = new List<QuantityChanceItem>();
		GSDraftDungeonReward floorRewards = GetFloorRewards(floorIndex);
		if (floorRewards == null)
		{
			return floorItems;
		}
		// Coins are always the first item whenever a reward row exists.
		QuantityChanceItem coinsItem = new QuantityChanceItem(GSItem.GetCurrency(LocalUser.CurrencyEnum.coins, floorRewards.coins), 1f, floorRewards.coins, floorRewards.coins, LocalUser.CurrencyEnum.none);
		floorItems.Add(coinsItem);
		GSDraftDungeonFloor floor = Instance.GetFloor(floorIndex);
		// Extra items and tokens are shown when showReplayRewards is false, or when this floor is
		// at or beyond the best floor reached.
		if (floor != null && (!showReplayRewards || floorIndex >= Instance.GetBestFloorIndex()))
		{
			floorItems.AddRange(DB.CraftingDB.FlattenItemQC(floorRewards.itemID));
			for (int i = 0; i < floorRewards.tokenChances.Length; i++)
			{
				float tokenChance = floorRewards.tokenChances[i];
				if (!(tokenChance < Util.EPSILON))
				{
					// Each index of tokenChances is a rarity. Values below EPSILON are skipped,
					// and 1.3 is shown as 1 to 2 tokens for every token of the floor's reward type
					// and that rarity whose character exists.
					int maxTokens = Mathf.CeilToInt(tokenChance);
					GSDraftDungeonToken.Rarity rarity = (GSDraftDungeonToken.Rarity)i;
					foreach (GSDraftDungeonToken token in GSStaticData<GSDraftDungeonToken>.data.Values)
					{
						if (token.rewardType != floor.rewardType || token.rarity != rarity)
						{
							continue;
						}
						GSStaticData<GSCharacter>.data.TryGetValue(token.characterID, out var tokenCharacter);
						if (tokenCharacter != null)
						{
							QuantityChanceItem tokenItem = new QuantityChanceItem(ItemDB.GetItem(tokenCharacter.tokenItemID), 1f, maxTokens - 1, maxTokens, LocalUser.CurrencyEnum.none);
							floorItems.Add(tokenItem);
						}
					}
				}
			}
		}
		return floorItems;
	}

	public static void NotifyActionAvailable()
	{
		// The alert is cleared first and raised again only when last week's reward is pending,
		// outside the tutorial, and at the unlock level.
		AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.DraftDungeon);
		if (Singleton<DraftDungeonManager>.Instance != null && Singleton<DraftDungeonManager>.Instance.IsLastWeeksRewardAvailable() && !IntroTutorialManager.isTutorial && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("draft dungeon"))
		{
			AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.DraftDungeon);
		}
	}
}
