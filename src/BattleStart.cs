using System.Collections.Generic;
using System.Linq;
using DB;
using ServerObjects;
using UnityEngine;

/// <summary>
/// Starts a battle from the menus: fills BattleInitData with the mode, the teams, the map and what
/// the mode brings (the event, the opponent), has the server open the battle where the mode needs
/// it (the menus of the dungeons and the tower have their managers do it first), then has
/// PreBattleClearManager take the player into it.
/// </summary>
public static class BattleStart
{
	// Kept while an authenticated battle is under way; the battle screen clears it at the end.
	private const string AUTHENTICATION_SAVED_KEY = "BattleStartAuthenticationSaved";

	// A battle of the battle list (story, challenge event, raid event): the server opens it first.
	public static void StartBattle(int battleID, List<Character> heroes, GameMode gameMode, string eventID)
	{
		SetupBattle(battleID, heroes, gameMode, eventID);
		BattleStartAuthentication(battleID, heroes.Select(c => c.unitID).ToList(), response =>
		{
			if (response != null && response.success)
			{
				PreBattleClearManager.Instance.EnterBattle();
			}
		});
	}

	public static void StartDailyDungeonBattle(List<Character> heroes, int battleID)
	{
		SetupBattle(battleID, heroes, GameMode.DailyDungeon, null);
		PreBattleClearManager.Instance.EnterBattle();
	}

	public static void StartTowerBattle(List<Character> heroes, int battleID)
	{
		SetupBattle(battleID, heroes, GameMode.Tower, null);
		PreBattleClearManager.Instance.EnterBattle();
	}

	// The dungeon's enemies come by battle of the floor, one wave each. The manager makes them all with
	// the temporary unit id; each gets its own (TEMP_UNIT_ID, TEMP_UNIT_ID - 1 ...), as GSBattleEnemy's
	// do, since the battle keys its characters and their models by unit id.
	public static void StartDraftDungeonBattle(List<Character> heroes, Dictionary<int, List<Character>> enemyGroups, string mapID)
	{
		int unitID = Character.TEMP_UNIT_ID;
		foreach (Character enemy in enemyGroups.OrderBy(group => group.Key).SelectMany(group => group.Value))
		{
			enemy.unitID = unitID--;
		}
		SetupTeams(heroes, enemyGroups);
		BattleInitData.gameMode = GameMode.DraftDungeon;
		BattleInitData.SetMap(mapID);
		PreBattleClearManager.Instance.EnterBattle();
	}

	// Against another player's team (the server has already opened the match).
	public static void StartMultBattle(List<Character> heroes, List<Character> enemies, int[] stealTokenCounts, int pvpID, pvpOppData opponentData, bool pvpFaked = false)
	{
		SetupVersus(heroes, enemies, stealTokenCounts, opponentData);
		BattleInitData.gameMode = GameMode.Arena;
		BattleInitData.pvpID = pvpID;
		// The trophies before the match, to show what it won or lost.
		BattleInitData.playerTrophies = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.pvpTrophies : 0;
		// The ranks of both in the week's brawl before the match, to show how they moved.
		Brawl brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
		BrawlUser player = brawl != null && BlitzHelper.currentUser != null ? brawl.UserByID(BlitzHelper.currentUser.ID) : null;
		BrawlUser opponent = brawl != null && opponentData != null ? brawl.UserByID(opponentData.userID) : null;
		BattleInitData.playerBrawlRank = player != null ? player.rank : 0;
		BattleInitData.opponentBrawlRank = opponent != null ? opponent.rank : 0;
		BattleInitData.pvpFaked = pvpFaked;
		// The arena's matches are fought on the map the game data names for them.
		BattleInitData.SetMap(GSProperties.ByIdAsString("pvp map"));
		PreBattleClearManager.Instance.EnterBattle();
	}

	public static void StartTournamentBattle(List<Character> heroes, List<Character> enemies, int[] stealTokenCounts, pvpOppData opponentData, string mapID)
	{
		SetupVersus(heroes, enemies, stealTokenCounts, opponentData);
		BattleInitData.gameMode = GameMode.Tournament;
		// The tournament's trophies and rank before the match, to show how they moved.
		BattleInitData.playerTrophies = TournamentEvent.currentState != null ? TournamentEvent.currentState.personalTrophies : 0;
		BattleInitData.playerBrawlRank = TournamentEvent.currentState != null ? TournamentEvent.currentState.personalRank : 0;
		BattleInitData.SetMap(mapID);
		PreBattleClearManager.Instance.EnterBattle();
	}

	/// <summary>
	/// Has the server open the battle for these heroes; its answer carries the key the battle's end
	/// is sent with.
	/// </summary>
	public static void BattleStartAuthentication(int battleID, List<int> unitIDs, System.Action<ServerObj_Response> callback = null)
	{
		ServerManager.Instance.SendMSG_battleStart(battleID, unitIDs, response =>
		{
			if (response != null && response.success)
			{
				BattleInitData.battleOverKey = response.battleOverKey;
				PlayerPrefs.SetInt(AUTHENTICATION_SAVED_KEY, battleID);
			}
			if (callback != null)
			{
				callback(response);
			}
		});
	}

	private static void SetupBattle(int battleID, List<Character> heroes, GameMode gameMode, string eventID)
	{
		SetupTeams(heroes, GSBattleEnemy.GetBattleEnemies(battleID));
		BattleInitData.gameMode = gameMode;
		BattleInitData.eventID = eventID;
		// A battle of the list is no match against another player (the last one's id is not kept).
		BattleInitData.pvpID = 0;
		BattleInitData.SetBattleID(battleID);
		BattleInitData.battleHasBeenBeatenBefore = BattleDB.BattleIsBeaten(battleID);

		BattleDB.BattleDBItem battle = BattleDB.GetBattleByID(battleID);
		if (battle != null)
		{
			BattleInitData.SetMap(battle.mapID);
		}

		if (gameMode == GameMode.ChallengeEvent && ChallengeEvent.currentEvents != null)
		{
			BattleInitData.challangeEvent = ChallengeEvent.currentEvents.Find(e => e.id == eventID);
		}
		else if (gameMode == GameMode.RaidEvent)
		{
			BattleInitData.raidEvent = RaidEvent.currentEvent;
			RaidEventBoostData boost = Singleton<RaidEventManager>.Instance.GetCachedBoost(eventID);
			BattleInitData.rageBoostTier = boost != null ? GSRaidEventBoostTier.GetTierForLevel(eventID, boost.GetCurrentLevel()) : null;
		}
	}

	// The heroes, and the enemies as waves in the order of their wave number.
	private static void SetupTeams(List<Character> heroes, Dictionary<int, List<Character>> enemyWaves)
	{
		BattleInitData.heroes = new List<Character>(heroes);
		BattleInitData.enemies = enemyWaves == null
			? new List<Character[]>()
			: enemyWaves.OrderBy(wave => wave.Key).Select(wave => wave.Value.ToArray()).ToList();
		BattleInitData.enemyReinforcements = new List<Character[]>();
		BattleInitData.battleCanceled = false;
		// No match of an earlier arena battle: StartMultBattle sets its own after this.
		BattleInitData.pvpID = 0;
		BattleInitData.opponentGuildTitanInfo = null;
		BattleInitData.friendshipCombosDone = 0;

		LocalUser user = BlitzHelper.currentUser;
		BattleInitData.playerGuildTitanInfo = user != null && user.guild != null && user.guild.guildInfo != null && user.guild.guildInfo.guildTitanID != 0
			? user.guild.guildInfo
			: null;
	}

	private static void SetupVersus(List<Character> heroes, List<Character> enemies, int[] stealTokenCounts, pvpOppData opponentData)
	{
		SetupTeams(heroes, new Dictionary<int, List<Character>> { { 0, enemies } });
		BattleInitData.stealTokenCounts = stealTokenCounts;
		BattleInitData.pvpOpponentData = opponentData;
		BattleInitData.opponentGuildTitanInfo = opponentData != null ? opponentData.guildCurrentTitanInfo : null;
	}
}
