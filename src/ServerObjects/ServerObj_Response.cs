using System.Collections.Generic;

namespace ServerObjects
{
  public class ServerObj_Response
  {
    public bool success;
    public string error;
    public int errorCode;
    public string rawJson;
    public string msgID;
    public long pushTime;

    public AccountConflictObj accountConflicts;
    public Dictionary<string, AdUnitData> adUnits;
    public Dictionary<int, long> currency;
    public currAddedObj[] curAdded;
    public itemsAddedObj[] itemsAdded;
    public keyObj[] keysAdded;
    public Dictionary<int, unitDataObj> unitsAdded;
    // The player's heroes that the message changed (experience, rank, talents, gear), as the login's user data holds them.
    public Dictionary<int, Unit> units;
    public int[] userExpAdded;
    public Dictionary<int, float> xpMultipliersApplied;
    public Dictionary<int, float> vipXpMultipliersApplied;
    public int lootTokensAdded;
    // The stamina and the quick-loot stamina the player has now; -1 when the response doesn't tell.
    public int stamina = -1;
    public int quickLootStamina = -1;
    public int unitID;

    public gachaAddedObj gacha;
    public Dictionary<string, gachaObj> gachaItems;
    public GiftPackageData giftPackageData;
    public VipData vipData;
    public PortalGacha portalGacha;
    public PortalGacha portalGachaVM;
    public PortalGacha portalGachaSummon;
    public PortalGacha portalGachaSummonVM;
    public List<int> positions;
    public int num_completed;
    public bool event_reset;

    public List<Pet> petAdded;
    public Pet petUpgraded;
    public Dictionary<int, Pet> pets;
    public PetRemovedObj[] petsRemoved;
    public int equips;

    public List<DailyRewardProgress> dailyLoginRewards;
    public DailyShopHero dailyShopHero;
    public Dictionary<string, FeatureShopData> shopData;
    public int shouldConsumeIAP;
    public int shouldDOIAPAnalytics;

    public DailyDungeonInfo dailyDungeonInfo;
    public DungeonInfo dungeonInfo;
    public TowerProgress towerInfo;
    // The player's daily goals (quest.getDailyQuests, quest.claimRewards, an answer that moved them).
    public ActiveQuest[] activeQuests;
    public List<UserSideQuest> sideQuests;
    public long sideQuestLastRefresh;

    public Dictionary<string, ProgressionEventProgress> allProgressionEventProgress;
    public ProgressionEventProgress progressionEventProgress;
    // The player's progress in the bounties the answer changed (the login's: every bounty begun).
    public Dictionary<string, BountyEventProgress> allBountyEventProgress;
    public EventProgress eventProgress;
    public Dictionary<string, RaidEventData> raidEventData;
    public Dictionary<string, GSSchedule> personalEventSchedule;
    public LeaderboardRanking userRanking;
    public LeaderboardRanking guildRanking;
    public LeaderboardRanking rank_info;
    public List<LeaderboardUser> users;
    public List<LeaderboardGuild> guilds;
    public List<LeaderboardUserDataFull> leaderboardUsers;
    public int guild_points;
    public int guild_rank;

    public PostLoginPvpData postLoginPvpData;
    public DB.PvpDB.BattleLog[] PVPLogs;
    public pvpOppData[] oppData;
    public int refreshCount;
    public int pvpID;
    public int pvpDayKills;
    // The player's trophies after a pvp match; -1 when the reply doesn't say.
    public int numTrophies = -1;
    public int[] stealTokenCounts;
    public bool stealTokenResult;
    // The key the server gives a battle it opens; the battle's end is sent with it.
    public string battleOverKey;
    public Brawl brawl;
    // The player's pvp league when the reply was made (the skin of a pvp reward chest).
    public int pvpTier;
    public Brawl endedBrawl;
    public bool hasEndedBrawl;
    public BrawlSeason season;
    public int week;
    public TournamentEventData tournamentEvent;
    public Dictionary<int, string> weekHeroRewardIDs;

    public List<Friend> friends;
    public List<Friend> friendSearchResults;
    public List<Friend> newFriendsList;
    public List<FriendRequest> friendRequests;
    public int[] friendsToRemove;
    public News[] news;
    public Mail[] mail;
    public profileStatsObj stats;
    public List<profileHeroObj> favoriteHeroes;
    public List<profileHeroObj> heroes;
    public int totalHeroes;
    public long DBTime;

    public int guildID;
    public int joinedGuildID;
    public GuildInfo guildInfo;
    public GuildInfo[] guildList;
    public List<GuildMemberEntry> guildMembers;
    public GuildActivityLog[] guildActivityLog;
    public JoinRequest[] joinRequests;
    // Each chat message as its own JSON text (GuildManager.SetChatMessages).
    public string[] msgs;
    public DeveloperMessages[] developerMessages;
    public GuildUnopenedChest[] guildChests;
    public List<GuildGift> gGifts;
    public DonationData donationData;
    public List<UserRankUpdate> updatedUsers;
    public bool leadershipTransferAvailable;
    public bool transfered;

    public UnitBorrowingData unitBorrowing;
  }

  public class EventProgress
  {
    public List<InvasionEventProgress> invasionEventProgress;
  }

  public class UnitBorrowingData
  {
    public int maxSharedUnits;
    public List<BorrowedUnitData> borrowedUnitData;
    public List<RequestedUnit> requestedUnits;
    public Dictionary<int, SharedUnit[]> sharedUnits;
  }
}
