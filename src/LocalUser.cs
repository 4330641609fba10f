/*
 * Holds the signed-in player's account state: currencies, items, heroes, stamina, PvP, quests,
 * guild and event progress. The long constructor takes the login data and keeps most collections
 * by reference. It also pushes the stamina figures into the stamina managers, so those managers
 * must be available when it runs. The query methods read these collections: resources come from
 * currency or from the stamina managers, and UserHasResources opens a village menu when the player
 * falls short. Guild gifts and per-event progress live in a list and dictionaries that the update
 * methods replace or merge.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ServerObjects;

// The signed-in player: what the server sent at login (userData), then kept up to date by the
// game while it runs.
public class LocalUser
{
	// Currency ids of the currency dictionary.
	public enum CurrencyEnum
	{
		none = 0,
		crowns = 1,
		coins = 2,
		Cup = 3,
		BlitzPoint = 4,
		/// <summary>
		/// COUNT follows BlitzPoint and so is 5; the names after it are aliases of ids already
		/// listed.
		/// </summary>
		COUNT,
		Crown = crowns,
		Gems = crowns,
		Coins = coins,
	}

	// 1 and 2 are the currency ids of crowns (gold) and coins.
	public enum UserResoureType
	{
		none = 0,
		gold = 1,
		coins = 2,
		/// <summary>
		/// staminaPVE and kitsune are 3 and 4 and are read from the stamina managers, not from
		/// currency.
		/// </summary>
		staminaPVE,
		kitsune,
		coin = coins,
		crown = gold,
		crowns = gold,
	}

	public enum ItemCategory
	{
		HERO_EXP_ITEM = 5,
	}

	public int userID;
	public string username;
	[JsonProperty("hasElogs")]
	public bool hasElogs;
	public long exp;
	/// <summary>
	/// Amounts by currency id; a missing id reads as 0 in GetResourceAmount.
	/// </summary>
	public Dictionary<int, long> currency = new Dictionary<int, long>();
	public Dictionary<int, int> items = new Dictionary<int, int>();
	/// <summary>
	/// Lookups by class id scan the values and do not use the keys.
	/// </summary>
	public Dictionary<int, Character> units = new Dictionary<int, Character>();
	public Dictionary<int, int> keys = new Dictionary<int, int>();
	public Dictionary<int, DataUsedStamina> stamina = new Dictionary<int, DataUsedStamina>();
	public Dictionary<int, Pet> pets = new Dictionary<int, Pet>();
	public int[] pvpDefenders = new int[0];
	public int numTrophies;
	public int pvpDailyKills;
	public long pvpChestResetTS;
	public ActiveQuest[] activeQuests = new ActiveQuest[0];
	public DailyShopHero dailyShopHero;
	public DailyHeroPiece dailyHeroPieces;
	public DailyHeroPieceNew[] dailyHeroPiecesNew;
	public int[] ABGroups = new int[0];
	public long creationTimestamp;
	public Dictionary<string, TieredGachaProgress> tiered_gacahs;

	/// <summary>
	/// The fields from here on are left out of JSON and are filled by the constructor or later by
	/// the game.
	/// </summary>
	[JsonIgnore]
	public string countryCode;
	[JsonIgnore]
	public Guild guild;
	[JsonIgnore]
	public int guildId;
	[JsonIgnore]
	public float guildChatUpdateTime;
	[JsonIgnore]
	public float guildActivityLogUpdateTime;
	[JsonIgnore]
	public profileStatsObj Stats = new profileStatsObj();
	/// <summary>
	/// Friendship exp by one class id and then the other; lookups follow the order given, so (a, b)
	/// and (b, a) are separate entries.
	/// </summary>
	[JsonIgnore]
	public Dictionary<int, Dictionary<int, int>> classFriendships = new Dictionary<int, Dictionary<int, int>>();
	[JsonIgnore]
	public Dictionary<string, int> gMailAmounts = new Dictionary<string, int>();
	[JsonIgnore]
	public Dictionary<string, BountyEventProgress> bountyEventProgress = new Dictionary<string, BountyEventProgress>();
	[JsonIgnore]
	public Dictionary<string, ChallengeEventProgress> challengeEventProgress = new Dictionary<string, ChallengeEventProgress>();
	[JsonIgnore]
	public Dictionary<string, ProgressionEventProgress> progressionEventProgress = new Dictionary<string, ProgressionEventProgress>();
	[JsonIgnore]
	public Dictionary<string, TieredGachaProgress> m_TieredGachaProgress = new Dictionary<string, TieredGachaProgress>();

	private string m_Password;
	private List<GuildGift> m_GuildGifts = new List<GuildGift>();

	/// <summary>
	/// Leaves every field at its default above and touches no manager.
	/// </summary>
	public LocalUser()
	{
	}

	public LocalUser(int userID, string username, string password, bool hasElogs, long exp,
		Dictionary<int, long> currency, Dictionary<int, int> items, Dictionary<int, Character> units,
		Dictionary<int, int> keys, Dictionary<int, DataUsedStamina> stamina, Dictionary<int, Pet> pets,
		int[] pvpDefenders, int numTrophies, int pvpDailyKills, long pvpChestResetTS, ActiveQuest[] activeQuests,
		DailyShopHero dailyShopHero, DailyHeroPiece dailyHeroPieces, DailyHeroPieceNew[] dailyHeroPiecesNew,
		int[] abGroups, long creationTimestamp, ProgressionEvents allProgressionEventProgress, GuildInfo guildInfo,
		long guildChatUpdateTime, long guildActivityLogUpdateTime, profileStatsObj stats,
		Dictionary<string, TieredGachaProgress> tieredGachaProgress, GGifts guildGifts)
	{
		this.userID = userID;
		this.username = username;
		m_Password = password;
		this.hasElogs = hasElogs;
		this.exp = exp;
		// Held by reference, not copied, so later changes to the caller's collections show here
		// too.
		this.currency = currency;
		this.items = items;
		this.units = units;
		this.keys = keys;
		this.stamina = stamina;
		// What the server counts as used of each stamina (1: PvE, 2: quick loot) and the seconds since:
		// the managers regenerate from there.
		DB.AccountLevelObj level = DB.AccountLevelDB.GetAccountLevelData(GetLevel());
		DataUsedStamina used;
		if (stamina != null && level != null && stamina.TryGetValue(1, out used))
		{
			// With a max PvE stamina of 60 and 20 used, the manager gets 40, and a start time of
			// now minus elapsed, e.g. 10000 minus 300 gives 9700.
			Singleton<StaminaManager>.Instance.UpdateStamina(level.maxStamPVE - used.amountUsed, DBTimeHelper.GetCurrentDBTimestamp() - used.elapsedTime, "login");
		}
		if (stamina != null && level != null && stamina.TryGetValue(2, out used))
		{
			Singleton<QuickLootStaminaManager>.Instance.UpdateQuickLootStamina(level.maxStamQuickLoot - used.amountUsed, DBTimeHelper.GetCurrentDBTimestamp() - used.elapsedTime, "login");
		}
		this.pets = pets;
		this.pvpDefenders = pvpDefenders;
		this.numTrophies = numTrophies;
		this.pvpDailyKills = pvpDailyKills;
		this.pvpChestResetTS = pvpChestResetTS;
		this.activeQuests = activeQuests;
		this.dailyShopHero = dailyShopHero;
		this.dailyHeroPieces = dailyHeroPieces;
		this.dailyHeroPiecesNew = dailyHeroPiecesNew;
		ABGroups = abGroups;
		this.creationTimestamp = creationTimestamp;
		if (allProgressionEventProgress != null)
		{
			// Copied into a new dictionary, so later updates here leave the login object
			// unchanged.
			progressionEventProgress = new Dictionary<string, ProgressionEventProgress>(allProgressionEventProgress);
		}

		// A guild id of 0 or less means no guild: guild stays null and guildId stays 0.
		if (guildInfo != null && guildInfo.guildID > 0)
		{
			guild = new Guild();
			guild.PopulateFromGuildInfo(guildInfo);
			guildId = guildInfo.guildID;
		}

		this.guildChatUpdateTime = guildChatUpdateTime;
		this.guildActivityLogUpdateTime = guildActivityLogUpdateTime;
		// A null stats or tiered gacha progress keeps the empty default.
		if (stats != null)
		{
			Stats = stats;
		}

		if (tieredGachaProgress != null)
		{
			m_TieredGachaProgress = tieredGachaProgress;
		}

		if (guildGifts != null)
		{
			// A copy of the gift list, which the remove methods change without touching
			// guildGifts.
			m_GuildGifts = new List<GuildGift>(guildGifts);
		}
	}

	[JsonIgnore]
	public int ID
	{
		get { return userID; }
		set { userID = value; }
	}

	[JsonIgnore]
	public bool HasElogs
	{
		get { return hasElogs; }
	}

	[JsonIgnore]
	public int pvpTrophies
	{
		get { return numTrophies; }
		set { numTrophies = value; }
	}

	[JsonIgnore]
	public List<GuildGift> GuildGifts
	{
		get { return m_GuildGifts; }
	}

	public string GetUsername()
	{
		return username;
	}

	public void SetUsername(string newName)
	{
		username = newName;
	}

	public int GetLevel()
	{
		// Level is derived from exp through the account level table on every call.
		return DB.AccountLevelDB.GetAccountLevel(exp);
	}

	public bool HasKey(int key)
	{
		// Only presence counts; the value stored for the key is not read.
		return keys != null && keys.ContainsKey(key);
	}

	// True when the player holds at least the given count of every item.
	public bool HasItems(Dictionary<int, int> required)
	{
		// A missing item counts as 0, and an empty requirement gives true; owning 3 of item 7
		// while needing 5 gives false.
		foreach (KeyValuePair<int, int> item in required)
		{
			int owned = 0;
			items.TryGetValue(item.Key, out owned);
			if (owned < item.Value)
			{
				return false;
			}
		}

		return true;
	}

	public int GetItemCategoryCount(int category)
	{
		int count = 0;
		foreach (KeyValuePair<int, int> item in items)
		{
			// Rows are looked up by the item id as a string, and a null result is skipped.
			GSItem itemData = GSItem.ByID(item.Key.ToString());
			if (itemData != null && itemData.category == category)
			{
				// Quantities add up, not distinct items: 2 of one and 3 of another give 5.
				count += item.Value;
			}
		}

		return count;
	}

	public int GetItemCategoryCount(global::ItemCategory category)
	{
		return GetItemCategoryCount((int)category);
	}

	public Character GetUnitByClassID(int classID)
	{
		foreach (Character unit in units.Values)
		{
			// The first unit with that class id, in dictionary order.
			if (unit.classID == classID)
			{
				return unit;
			}
		}

		return null;
	}

	public bool UserHasUnitWithClassID(int classID)
	{
		return GetUnitByClassID(classID) != null;
	}

	public bool UserHasUnitWithRarity(int rarity)
	{
		foreach (Character unit in units.Values)
		{
			// Compares the rarity by its int value.
			if ((int)unit.rarity == rarity)
			{
				return true;
			}
		}

		return false;
	}

	public bool UserHasUnitWithRace(string race)
	{
		foreach (Character unit in units.Values)
		{
			// Heroes with no static character row are skipped.
			GSCharacter character = GSCharacter.ByClassID(unit.classID);
			if (character != null && character.race == race)
			{
				return true;
			}
		}

		return false;
	}

	public bool UserHasUnitWithAffinity(string affinity)
	{
		foreach (Character unit in units.Values)
		{
			GSCharacter character = GSCharacter.ByClassID(unit.classID);
			if (character != null && character.affinity == affinity)
			{
				return true;
			}
		}

		return false;
	}

	private long GetResourceAmount(UserResoureType type)
	{
		long amount = 0;
		switch (type)
		{
		case UserResoureType.coins:
			// A missing currency entry leaves amount at 0.
			currency.TryGetValue((int)CurrencyEnum.coins, out amount);
			return amount;
		case UserResoureType.gold:
			currency.TryGetValue((int)CurrencyEnum.crowns, out amount);
			return amount;
		case UserResoureType.staminaPVE:
			// Stamina regenerates in fractions; only whole points can be spent.
			return (long)Singleton<StaminaManager>.Instance.GetStamina();
		case UserResoureType.kitsune:
			// The quick-loot stamina (the loot tokens), in whole points likewise.
			return (long)Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina();
		default:
			return 0;
		}
	}

	// With doMsg, a player short of the resource is told so by that resource's out-of menu (one of
	// the village's overlay menus), which offers the missing amount or the shop.
	public bool UserHasResources(UserResoureType type, int amount, bool doMsg = true)
	{
		// The type none always reads 0, so it passes only for amounts of 0 or less.
		if (GetResourceAmount(type) >= amount)
		{
			return true;
		}

		if (doMsg)
		{
			// Any type without a case here opens nothing but still returns false.
			switch (type)
			{
			case UserResoureType.coins:
				VillageManager.Instance.OpenMenu<menu_OutOfCoins>(VillageManager.MenuType.Menu_OutOfCoins, menu => menu.Setup(amount));
				break;
			case UserResoureType.gold:
				VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns, menu => menu.Setup(amount));
				break;
			case UserResoureType.kitsune:
				VillageManager.Instance.OpenMenu<menu_OutOfKitsuneChips>(VillageManager.MenuType.Menu_OutOfKitsuneChips, menu => menu.Setup(amount));
				break;
			case UserResoureType.staminaPVE:
				// The stamina menu is set up without the missing amount.
				VillageManager.Instance.OpenMenu<menu_OutOfPVEStamina>(VillageManager.MenuType.Menu_OutOfPVEStamina, menu => menu.Setup());
				break;
			}
		}

		return false;
	}

	public bool UserHasResources(int type, int amount, bool doMsg = true)
	{
		// An int with no named member falls to the default case: it reads 0 and opens no menu.
		return UserHasResources((UserResoureType)type, amount, doMsg);
	}

	private int GetFriendshipExp(int classID1, int classID2)
	{
		Dictionary<int, int> friends = null;
		int friendshipExp = 0;
		// A missing pair reads as 0 exp.
		if (classFriendships.TryGetValue(classID1, out friends))
		{
			friends.TryGetValue(classID2, out friendshipExp);
		}

		return friendshipExp;
	}

	public int GetFriendshipLevel(int classID1, int classID2)
	{
		return DB.FriendshipDB.GetLevel(GetFriendshipExp(classID1, classID2));
	}

	// How far the pair is from its current friendship level to the next, 0 to 1.
	public float GetFriendshipPctToNext(int classID1, int classID2)
	{
		int friendshipExp = GetFriendshipExp(classID1, classID2);
		int level = DB.FriendshipDB.GetLevel(friendshipExp);
		int levelExp = DB.FriendshipDB.GetExpForLevel(level);
		int nextExp = DB.FriendshipDB.GetExpForLevel(level + 1);
		// When the next level needs no more exp than this one, the bar is full rather than
		// dividing by zero or less.
		if (nextExp <= levelExp)
		{
			return 1f;
		}

		// With this level at 100 exp, the next at 200 and 150 held, the result is 0.5.
		return (float)(friendshipExp - levelExp) / (nextExp - levelExp);
	}

	public GuildRank GetGuildRank()
	{
		GuildMember member = guild != null ? guild.GetGuildMemberByID(ID) : null;
		// Without a guild, or without this player among its members, the rank falls back to
		// Goblin.
		return member != null ? member.MemberRank : GuildRank.Goblin;
	}

	public void SetGuildGifts(List<GuildGift> gifts)
	{
		// Null becomes an empty list, so the gift methods never meet null here.
		m_GuildGifts = gifts ?? new List<GuildGift>();
	}

	// The gifts that this version of the game knows.
	public int AvailableGuildGiftsCount()
	{
		// Gifts whose id has no GSGuildGifts row are not counted but stay in the list.
		return m_GuildGifts.FindAll(gift => GSGuildGifts.ByNameId(gift.giftId) != null).Count;
	}

	public void RemoveGift(GuildGift gift)
	{
		// Removes the first equal gift only.
		m_GuildGifts.Remove(gift);
	}

	public void RemoveGifts(string giftID)
	{
		// Removes every gift with that id.
		m_GuildGifts.RemoveAll(gift => gift.giftId == giftID);
	}

	public ChallengeEventProgress GetChallengeEventProgress(string eventID)
	{
		ChallengeEventProgress progress = null;
		// Null when the event has no progress.
		challengeEventProgress.TryGetValue(eventID, out progress);
		return progress;
	}

	public void UpdateProgressionEventProgress(ProgressionEventProgress progress)
	{
		// Replaces any progress stored for the same event id.
		progressionEventProgress[progress.eventID] = progress;
	}

	// The server's progress in each bounty it names: the goals' lookup is built from its items.
	public void UpdateBountyEventProgress(Dictionary<string, BountyEventProgress> progress)
	{
		if (progress == null)
		{
			return;
		}
		// Events named here are replaced whole; events the server leaves out keep what they had.
		foreach (KeyValuePair<string, BountyEventProgress> eventProgress in progress)
		{
			eventProgress.Value.Initialize();
			bountyEventProgress[eventProgress.Key] = eventProgress.Value;
		}
	}

	public BountyEventGoalProgress GetBountyEventGoalProgress(string eventID, string goalID)
	{
		BountyEventProgress progress = null;
		BountyEventGoalProgress goalProgress = null;
		if (bountyEventProgress.TryGetValue(eventID, out progress))
		{
			// Null when either the event or the goal is missing.
			progress.goalProgressByGoalID.TryGetValue(goalID, out goalProgress);
		}

		return goalProgress;
	}
}
