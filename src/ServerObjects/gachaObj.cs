/*
 * Plain data holders for server payloads covering gacha, bounties, items, currency, pets, units,
 * PvP opponents, profiles, guilds, donations, titans and dungeons. Almost all are classes of
 * public fields with no behaviour, so a field's name is also its serialized name. LifetimeAward is
 * the exception: it keeps its values in private fields marked with JsonProperty, exposes them
 * read-only, converts its raw timestamp to a DateTime, and looks up its award definition on each
 * request. The types nest into one another: pvpOppData holds pvpUnitObj entries that carry a
 * UnitUpgrade, and GuildInfo and DonationData both carry DonationBonus and TitanListData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServerObjects
{
  public class gachaObj
  {
    /// <summary>
    /// Starts as Core.Str.EMPTY rather than null, so it keeps that value when nothing assigns it;
    /// the same holds for the string IDs of the next two classes.
    /// </summary>
    public string listItemID = Core.Str.EMPTY;
    public int quantity;
  }
  /// <summary>
  /// Reports a gacha box change: the box ID, the item list ID and the count of items left.
  /// </summary>
  public class gachaAddedObj
  {
    public string gachaBoxID = Core.Str.EMPTY;
    public string gachaItemListID = Core.Str.EMPTY;
    public int gachaItemsLeft;
  }
  public class bountyAddedObj
  {
    public string event_id = Core.Str.EMPTY;
    /// <summary>
    /// Unlike event_id, goals has no initializer and stays null until assigned.
    /// </summary>
    public Dictionary<string, int> goals;
    public int worldKills;
  }
  public class itemsAddedObj
  {
    public int itemID;
    public int quantity;
    /// <summary>
    /// This is the only constructor, so every instance must be given both an item ID and a quantity
    /// when created.
    /// </summary>
    public itemsAddedObj(int itemID, int quantity)
    {
      this.itemID = itemID;
      this.quantity = quantity;
    }
  }
  public class keyObj
  {
    public int keyID;
    public int quantity;
  }
  public class itemsRemovedObj
  {
    public int itemID;
    public int quantity;
  }
  public class unitDataObj
  {
    public int unitID;
    public int classID;
    public int exp;
    public int rank;
    public string name;
    public Dictionary<int, int> unitKeys;
  }
  public class unitexpResponseObj
  {
    public int unitID;
    public int exp;
    public int level;
    /// <summary>
    /// An explicit empty constructor keeps parameterless creation available; the other fields start
    /// at zero.
    /// </summary>
    public unitexpResponseObj()
    {
    }
  }
  public class currAddedObj
  {
    public int amount;
    public int currencyType;
    /// <summary>
    /// Copies the amount and currency type as given; neither value is checked here.
    /// </summary>
    public currAddedObj(int iAmount, int iCurrencyType)
    {
      amount = iAmount;
      currencyType = iCurrencyType;
    }
  }
  /// <summary>
  /// Describes another account tied to a platform identity: its user ID, level, platform, platform
  /// ID, username and password.
  /// </summary>
  public class AccountConflictObj
  {
    public int userID;
    public int level;
    public string platform;
    public string platformID;
    public string username;
    public string password;
  }
  /// <summary>
  /// Links a key ID and quantity to the unit that receives them.
  /// </summary>
  public class unitKeyAddObj
  {
    public int keyID;
    public int quantity;
    public int unitID;
  }

  public class UnitExp
  {
    public int id;
    public int exp;
  }
  public class UnitSurviveObj
  {
    public int classID;
    public bool survived;
  }
  public class PetAddedObj
  {
    public int petID;
    public int typeID;
    public int petAttribID;
  }
  /// <summary>
  /// sellValue records what removing the pet yields, alongside the unit it was attached to.
  /// </summary>
  public class PetRemovedObj
  {
    public int petID;
    public int unitID;
    public int sellValue;
  }
  public class PetUpgradedObj
  {
    public int petID;
    public int petAttribID;
    public int stars;
  }
  /// <summary>
  /// cost records what unequipping the pet from the given unit takes.
  /// </summary>
  public class PetUnequippedObj
  {
    public int petID;
    public int unitID;
    public int cost;
  }
  public class PetEquipped
  {
    public int petID;
    public int unitID;
  }
  /// <summary>
  /// Bundles everything shown about a PvP opponent: level, keys, items, units, pets, defenders,
  /// trophies, guild and titan details.
  /// </summary>
  public class pvpOppData
  {
    public int userID;
    public int level;
    public int[] keys;
    public int[] items;
    public Dictionary<int, pvpUnitObj> units;
    public int avatarClassID;
    public pvpGuildTitanInfo guildCurrentTitanInfo;
    public int[] pvpDefenders;
    public int numTrophies;
    public string username;
    public List<Pet> pets;
    public int guildID;
    public string guildName;
    /// <summary>
    /// Starts at -1 instead of 0, so an opponent whose data never sets a flag is told apart from
    /// flag 0.
    /// </summary>
    public int guildFlag = -1;
    public int vipPoints;
  }

  public class pvpGuildTitanInfo
  {
    public int titanID;
    public int level;
  }
  
  public class pvpUnitObj
  {
    public int unitID;
    public int classID;
    public int level;
    public int rank;
    public int exp;
    public Dictionary<int, int> unitKeys;
    public UnitUpgrade upgrades;
    public string name;

    /// <summary>
    /// Sets every field except name, which stays null until assigned separately.
    /// </summary>
    public pvpUnitObj(int unitID, int classID, int level, int rank, int exp, Dictionary<int, int> unitKeys, UnitUpgrade upgrades)
    {
      this.unitID = unitID;
      this.classID = classID;
      this.level = level;
      this.rank = rank;
      this.exp = exp;
      this.unitKeys = unitKeys;
      this.upgrades = upgrades;
    }
  }

  public class profileHeroObj
  {
    public int unitID;
    public int classID;
    public int rank;
    public int exp;
    /// <summary>
    /// Starts as an empty string so the name is not null when the data omits it.
    /// </summary>
    public string name = string.Empty;
    public Dictionary<int, int> unitKeys;
  }

  public class profileStatsObj
  {
    /// <summary>
    /// Each string field in this class starts empty for the same reason; lifetimeAwards has no
    /// initializer and may be null.
    /// </summary>
    public string name = string.Empty;
    public string guildName = string.Empty;
    public int trophies;
    public int level;
    public int guildId;
    public int guildFlag;
    public int guildFlagColor;
    public int avatarClassID;
    public int guildTotalDonations;
    public int highestTrophies;
    public int farthestBattleZoneID;
    public bool isOnline;
    public int pvpWins;
    public int pvpLosses;
    public int highestBrawlRank;
    public int pvpTier;
    public string strongestHeroName = string.Empty;
    public int strongestHeroUnitID;
    public int strongestHeroClassID;
    public int strongestHeroExp;
    public LifetimeAward [] lifetimeAwards;
    public int vipPoints;
  }

  [Serializable]
  public class LifetimeAward
  {
    /// <summary>
    /// Json.NET reads and writes private members marked with JsonProperty; since no setters exist,
    /// only serialization or reflection fills these fields.
    /// </summary>
    [JsonProperty("rank")]
    private int m_Rank;
    [JsonProperty("timestamp")]
    private long m_Timestamp;
    /// <summary>
    /// Defaults to an empty string, so GetAwardData passes an empty ID rather than null when none
    /// is supplied.
    /// </summary>
    [JsonProperty("linkingID")]
    private string m_LinkingID = string.Empty;

    public string LinkingID
    {
      get { return m_LinkingID; }
    }

    public int Rank
    {
      get { return m_Rank; }
    }

    public DateTime Timestamp
    {
      // Converts the stored raw value through DBTimeHelper on every read; the result is not
      // cached.
      get { return DBTimeHelper.ConvertToDateTime(m_Timestamp); }
    }

    public GSLifetimeAward GetAwardData()
    {
      // Looks up the award definition by linking ID and rank on each call, so repeated calls
      // repeat the lookup.
      return GSLifetimeAward.GetAwardForRank(m_LinkingID, m_Rank);
    }
  }
  
  [Serializable]
  public class EventData
  {
    /// <summary>
    /// Schedules keyed by string; null until assigned.
    /// </summary>
    public Dictionary<string, GSSchedule> schedule;
  }
  public class UserSideQuest
  {
    public int ID;
    public int sideQuestID;
    public int endTS;
    public int complete;
    public int won;
    public int collected;
    public int slot;
    public int[] units;
  }

  /// <summary>
  /// Combines guild data with result fields (success, error, errorCode), so a single object can
  /// report either a guild or a failure.
  /// </summary>
  public class GuildInfo
  {
    public int guildID;
    public int numMembers;
    public int guildType;
    public string name;
    public int guildTitanID;
    public int currentTitanDBID;
    public int currentTitanExp;
    public int currentTitanLvl;
    public int currentTitanExpAtLastChest;
    public string description;
    public int minPlayerLevel;
    public int language;
    public int flag;
    public int flagColour;
    public int points;
    public bool success;
    public string error;
    public int errorCode;
    public DonationBonus donationBonus;
    /// <summary>
    /// Titan entries keyed by int; each TitanListData also carries its own id and titanID.
    /// </summary>
    public Dictionary<int, TitanListData> titanList;
    public int level;
    public List<GuildMemberEntry> guildMembers;
  }

  public class UserRankUpdate
  {
    public int userID;
    public int rank;
  }

  /// <summary>
  /// Reports a donation's effects: points, coins, experience, any item gained, the updated titan
  /// and whether a chest was added.
  /// </summary>
  public class DonationData
  {
    public int points;
    public int coins;
    public int exp; 
    public DonationBonus donationBonus;
    public int itemID;
    public int quantity;
    public int rarity;
    public TitanListData titan;
    public bool chestAdded;
    public int chestTitanID;
    public int chestTitanExp;
  }

  public class DonationBonus
  {
    /// <summary>
    /// Both fields start at -1 rather than 0, so an unset bonus is told apart from item 0 or zero
    /// time remaining.
    /// </summary>
    public int itemID = -1;
    public long timeRemaining = -1;
  }

  public class TitanListData
  {
    public int guildID;
    public int id;
    public int titanID;
    public int exp;
    public int level;
    public int expAtLastChest;

    /// <summary>
    /// The only constructor, so each entry must be built with all six values.
    /// </summary>
    public TitanListData(int guildID, int id, int titanID, int exp, int level, int expAtLastChest)
    {
      this.guildID = guildID;
      this.id = id;
      this.titanID = titanID;
      this.exp = exp;
      this.level = level;
      this.expAtLastChest = expAtLastChest;
    }
  }

  public class GuildActivityLog
  {
    public int activityType;
    public long id;
    public int userID;
    public string userName;
    public string[] vals;
    public Character.StrippedDownCharacter[] chars;
    public long elapsedTime;
    public long ts;
    public string messageId;
    public Action action;
  }

  public class JoinRequest
  {
    public long requestID;
    public int userID;
    public string username;
    public long elapsedTime;
  }

  public class DeveloperMessages
  {
    public long id;
    public string message;
    public long ts;
  }

  public class GuildMemberEntry
  {
    public int userID;
    public string username;
    public int guildID;
    public int rank;
    public int level;
    public int vipPoints;
    public int exp;
    public long elapsedTimeSinceJoined;
    public long timeSinceActive;
    public long joinedTimestamp;
    public int avatarClassID;
    public int guildPointsDonated;
    public int lifetimePointsDonated;
    public int trophies;
    public int eventScore;
    /// <summary>
    /// An explicit empty constructor leaves every field at its default of zero or null.
    /// </summary>
    public GuildMemberEntry()
    {
    }
  }

  public class GuildUnopenedChest
  {
    public int titanID;
    public int titanExp;
  }

  /// <summary>
  /// Holds one user's dungeon week: current and deepest floor and battle positions, tier, rank,
  /// floors, units in use, players and last week's results.
  /// </summary>
  [Serializable]
  public class DungeonInfo
  {
    public DungeonInfo()
    {
    }
    public int week;
    public int floorIndex;
    public int battleIndex;
    public bool rewardAvailable;
    public int deepestFloorIndex;
    public int deepestBattleIndex;
    public int tier;
    public int rank;
    public bool stuck;
    public DungeonWeek weekInfo;
    public DungeonFloor[] floors;
    public DungeonUnit[] usingUnits;
    public DungeonPlayer[] players;
    public DungeonLastWeek lastWeekUserInfo;
    public DungeonPlayer[] lastWeekPlayers;
  }

  [Serializable]
  public class DungeonFloor
  {
    /// <summary>
    /// Both index and ID are stored as strings.
    /// </summary>
    public DungeonFloor()
    {
    }

    public string foorIndex;
    public string floorID;
  }
}
