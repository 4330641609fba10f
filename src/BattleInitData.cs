using System.Collections.Generic;
using DB;
using ServerObjects;

/// <summary>
/// What the next (or current) battle is set up with: the mode, the teams, the map and its
/// modifiers, the event or opponent it belongs to, and what the battle scene reports back.
/// </summary>
public static class BattleInitData
{
	private static int s_BattleID = -1;

	public static GameMode gameMode = GameMode.None;

	// The teams
	public static List<Character> heroes = new List<Character>();
	public static List<Character[]> enemies = new List<Character[]>();
	public static List<Character[]> enemyReinforcements = new List<Character[]>();
	public static Character boss;

	// Where the battle is fought
	public static GSMap map;
	public static int mapID = -1;
	public static int zoneID;
	public static int difficulty;
	public static string areaName = string.Empty;
	public static string levelName = string.Empty;
	public static List<GSBattleModifier> passiveModifiers = new List<GSBattleModifier>();
	public static List<GSBattleModifier> weatherModifiers = new List<GSBattleModifier>();

	// The event it belongs to
	public static string eventID;
	public static RaidEvent raidEvent;
	public static GSRaidEventBoostTier rageBoostTier;
	public static ChallengeEvent challangeEvent;
	public static Dictionary<int, InvasionStoryPoint> eventStories = new Dictionary<int, InvasionStoryPoint>();
	public static List<int> eventBannerWaves = new List<int>();

	// The sides' guild titans
	public static GuildInfo playerGuildTitanInfo;
	public static pvpGuildTitanInfo opponentGuildTitanInfo;

	// Against another player
	public static int pvpID;
	public static pvpOppData pvpOpponentData;
	public static List<pvpOppData> potentialOpponentsData;
	public static bool pvpFaked;
	public static int[] stealTokenCounts;
	public static int playerTrophies;
	public static int playerBrawlRank;
	public static int opponentBrawlRank;

	// Handed to the server when the battle is over
	public static string battleOverKey;

	// Flags
	public static bool battleHasBeenBeatenBefore;
	public static bool lastBattleWon;
	public static bool battleCanceled;
	public static bool returnToVillageHome;
	public static bool isBattleTest;
	public static bool fullAIOverride;
	public static int friendshipCombosDone;

	public static bool isPvP
	{
		get { return gameMode == GameMode.Arena || gameMode == GameMode.Tournament; }
	}

	public static bool isPvE
	{
		get { return gameMode != GameMode.None && !isPvP; }
	}

	public static bool isTournament
	{
		get { return gameMode == GameMode.Tournament; }
	}

	public static bool isRaidEvent
	{
		get { return gameMode == GameMode.RaidEvent; }
	}

	public static bool isDraftDungeon
	{
		get { return gameMode == GameMode.DraftDungeon; }
	}

	public static int GetBattleID()
	{
		return s_BattleID;
	}

	public static void SetBattleID(int battleID)
	{
		s_BattleID = battleID;
		BattleDB.BattleDBItem battle = BattleDB.GetBattleByID(battleID);
		if (battle != null)
		{
			zoneID = battle.zoneID;
		}
	}

	/// <summary>
	/// Sets the map by its id and sorts its battle modifiers into those applied once as the battle
	/// starts and the weather played each round.
	/// </summary>
	public static void SetMap(string id)
	{
		map = GSMap.GetMap(id);
		int parsedID;
		mapID = int.TryParse(id, out parsedID) ? parsedID : -1;

		passiveModifiers = new List<GSBattleModifier>();
		weatherModifiers = new List<GSBattleModifier>();
		if (map == null)
		{
			return;
		}

		for (int i = 0; i < map.m_BattleModifierIDs.Length; i++)
		{
			if (!GSBattleModifier.IDExists(map.m_BattleModifierIDs[i]))
			{
				continue;
			}

			GSBattleModifier modifier = GSBattleModifier.ByID(map.m_BattleModifierIDs[i]);
			if (modifier.m_ModifierType == ModifierType.Weather)
			{
				weatherModifiers.Add(modifier);
			}
			else
			{
				passiveModifiers.Add(modifier);
			}
		}
	}

	public static void Reset()
	{
		s_BattleID = -1;
		gameMode = GameMode.None;
		heroes = new List<Character>();
		enemies = new List<Character[]>();
		enemyReinforcements = new List<Character[]>();
		boss = null;
		map = null;
		mapID = -1;
		zoneID = 0;
		difficulty = 0;
		areaName = string.Empty;
		levelName = string.Empty;
		passiveModifiers = new List<GSBattleModifier>();
		weatherModifiers = new List<GSBattleModifier>();
		eventID = null;
		raidEvent = null;
		rageBoostTier = null;
		challangeEvent = null;
		eventStories = new Dictionary<int, InvasionStoryPoint>();
		eventBannerWaves = new List<int>();
		playerGuildTitanInfo = null;
		opponentGuildTitanInfo = null;
		pvpID = 0;
		pvpOpponentData = null;
		potentialOpponentsData = null;
		pvpFaked = false;
		stealTokenCounts = null;
		playerTrophies = 0;
		playerBrawlRank = 0;
		opponentBrawlRank = 0;
		battleOverKey = null;
		battleHasBeenBeatenBefore = false;
		lastBattleWon = false;
		battleCanceled = false;
		returnToVillageHome = false;
		isBattleTest = false;
		fullAIOverride = false;
		friendshipCombosDone = 0;
	}
}
