// The game server's dungeons, not rebuilt: the draft dungeon (dungeon.*), the tower (tower.*) and
// the daily dungeon (daily_dungeon.*), answered from the kept players and the data sets the game
// reads (gsbindata DraftDungeon*, TowerFloor, DailyDungeon*, ItemMultipurpose, Properties,
// LevelUnlock; bindata AccountLevelDB) and the server's own schedule rules (data/server/dungeons.json).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    // A player's run of the draft dungeon this week and the best of the week before.
    public class DraftDungeonRecord
    {
        public int week = -1;
        public int tier = 1;
        public int floorIndex;
        public int battleIndex;
        // The floor whose reward waits to be claimed (-1: none).
        public int rewardFloorIndex = -1;
        public int deepestFloorIndex;
        public int deepestBattleIndex;
        public bool stuck;
        public JArray usingUnits = new JArray();
        // The battle started and not yet over (-1: none).
        public int battleFloorIndex = -1;
        public int battleBattleIndex = -1;
        public int lastWeek = -1;
        public int lastTier = 1;
        public int lastDeepestFloorIndex;
        public int lastDeepestBattleIndex;
        public bool weeklyRewardAvailable;
    }

    // A player's climb of the tower this month.
    public class TowerRecord
    {
        public int monthID = -1;
        public int floorIndex;
        public long strikeCooldownTS;
        // The floor of the battle started and not yet over (-1: none).
        public int battleFloorIndex = -1;
    }

    // A player's progress in one daily dungeon on the day it last ran.
    public class DailyDungeonRecord
    {
        public long startTime;
        public int floorIndex;
        public int battleIndex;
        public bool floorRewardAvailable;
        public int battleFloorIndex = -1;
        public int battleBattleIndex = -1;
    }

    public partial class Player
    {
        public DraftDungeonRecord draftDungeon = new DraftDungeonRecord();
        public TowerRecord tower = new TowerRecord();
        public Dictionary<string, DailyDungeonRecord> dailyDungeons = new Dictionary<string, DailyDungeonRecord>();
        // Tokens stolen today in dungeon and tower battles, by the target's rarity.
        public long stealTokenDay;
        public int[] stealTokenCounts = new int[0];
        // The day the daily dungeon's tickets were last topped up.
        public long dailyTicketDay;
        // The teams shared from the tower, by the floor they climbed.
        public Dictionary<int, JArray> towerTeams = new Dictionary<int, JArray>();
    }

    public partial class GameMessages
    {
        const string GS = Bundles + "gsbindata/";
        const long Day = 86400;

        JObject Data(string name)
        {
            return (Store.ReadData(GS + name + ".json") as JObject) ?? new JObject();
        }

        // The server's rules of the schedule and the token steals.
        JObject Rules => (Store.ReadData("server/dungeons.json") as JObject) ?? new JObject();

        int UnlockLevel(string feature)
        {
            return Data("LevelUnlock").Properties().Select(r => r.Value).Where(r => (string)r["feature"] == feature).Select(r => (int)r["level"]).DefaultIfEmpty(0).First();
        }

        // ---- rewards: currencies added are told in curAdded, items in itemsAdded

        void GiveCurrency(int type, int amount, JArray curAdded)
        {
            if (amount <= 0 || !IsCurrency(type))
            {
                return;
            }
            P.currency[type] = (P.currency.TryGetValue(type, out long have) ? have : 0) + amount;
            curAdded.Add(new JObject { ["amount"] = amount, ["currencyType"] = type });
        }

        static int ItemByNameId(JObject items, string nameId)
        {
            JToken row = items.Properties().Select(p => p.Value).FirstOrDefault(i => (string)i["name_id"] == nameId);
            return row == null ? 0 : (int)row["id"];
        }

        // A multipurpose item's give rows, and one row by weight of each chance group.
        void GiveMultipurpose(string nameId, JArray curAdded, Dictionary<int, int> itemsAdded)
        {
            var rows = Data("ItemMultipurpose").Properties().Select(p => p.Value).Where(r => (string)r["name_id"] == nameId).ToList();
            var given = rows.Where(r => (int?)r["action_type"] == 2).ToList();
            foreach (var group in rows.Where(r => (int?)r["action_type"] == 3).GroupBy(r => (int?)r["chance_group"] ?? 0))
            {
                double roll = random.NextDouble() * group.Sum(r => (int?)r["weight"] ?? 0);
                JToken pick = group.FirstOrDefault(r => (roll -= (int?)r["weight"] ?? 0) < 0);
                if (pick != null)
                {
                    given.Add(pick);
                }
            }
            JObject items = Data("Item");
            foreach (JToken r in given)
            {
                int min = (int?)r["min"] ?? 1;
                int count = random.Next(min, Math.Max(min, (int?)r["max"] ?? min) + 1);
                if (r["currency_type"] != null && r["currency_type"].Type != JTokenType.Null)
                {
                    GiveCurrency((int)r["currency_type"], count, curAdded);
                }
                else if (!string.IsNullOrEmpty((string)r["item_nameid"]))
                {
                    GiveItem(ItemByNameId(items, (string)r["item_nameid"]), count, curAdded, itemsAdded);
                }
                if (r["user_key"] != null && r["user_key"].Type != JTokenType.Null)
                {
                    P.keys[(int)r["user_key"]] = (P.keys.TryGetValue((int)r["user_key"], out int k) ? k : 0) + count;
                }
            }
        }

        // An item as the game lists it (CraftingDB.FlattenItemQC): a multipurpose item gives its
        // rows, a pack its recipe, any other item itself.
        void GiveItem(int itemID, int count, JArray curAdded, Dictionary<int, int> itemsAdded)
        {
            JToken item = Data("Item")[itemID.ToString()];
            if (item == null || count <= 0)
            {
                return;
            }
            int category = (int?)item["category"] ?? 0;
            for (int n = 0; n < count && (category == MultipurposeCategory || category == PackCategory); n++)
            {
                if (category == MultipurposeCategory)
                {
                    GiveMultipurpose((string)item["name_id"], curAdded, itemsAdded);
                }
                else
                {
                    GiveCraftResults(CraftResults(itemID), itemsAdded, new JObject());
                }
            }
            if (category != MultipurposeCategory && category != PackCategory)
            {
                ChangeItem(itemID, count, itemsAdded);
            }
        }

        const int MultipurposeCategory = 26;
        const int PackCategory = 62;

        // A multipurpose cost (its consume rows' max of a currency, an item or a key), checked then taken.
        bool TakeMultipurposeCost(string nameId, Dictionary<int, int> itemsAdded, out string why)
        {
            why = null;
            var rows = Data("ItemMultipurpose").Properties().Select(p => p.Value)
                .Where(r => (string)r["name_id"] == nameId && (int?)r["action_type"] == 1 && r["max"] != null).ToList();
            JObject items = Data("Item");
            foreach (JToken r in rows)
            {
                int need = (int)r["max"];
                int type = (int?)r["currency_type"] ?? 0;
                int item = string.IsNullOrEmpty((string)r["item_nameid"]) ? 0 : ItemByNameId(items, (string)r["item_nameid"]);
                if ((type > 0 && (P.currency.TryGetValue(type, out long c) ? c : 0) < need) ||
                    (item > 0 && (P.items.TryGetValue(item, out int i) ? i : 0) < need))
                {
                    why = "not enough for " + nameId;
                    return false;
                }
            }
            foreach (JToken r in rows)
            {
                int need = (int)r["max"];
                int type = (int?)r["currency_type"] ?? 0;
                if (type > 0)
                {
                    P.currency[type] -= need;
                }
                if (!string.IsNullOrEmpty((string)r["item_nameid"]))
                {
                    ChangeItem(ItemByNameId(items, (string)r["item_nameid"]), -need, itemsAdded);
                }
            }
            return true;
        }

        JObject Rewarded(JObject answer, JArray curAdded, Dictionary<int, int> itemsAdded)
        {
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            return WithRewards(answer, itemsAdded, new JObject());
        }

        // ================= the draft dungeon =================
        // A week runs from a multiple of weekSecs (from the epoch) and is locked lockWeekSecs before
        // its end. The week's floors are the rows of DraftDungeonFloor in id order; a floor is
        // MAX_BATTLES_PER_FLOOR battles (the game's own count), each battle of DraftDungeonEnemy's
        // group of the floor. A player's league (tier) is the first until pvp keeps leagues.

        const int BattlesPerFloor = 5;

        long WeekSecs => (long?)Rules["draftDungeon"]?["weekSecs"] ?? 7 * Day;

        int CurrentWeek => (int)(PlayerStore.Now() / WeekSecs);

        static int Score(int floor, int battle)
        {
            return floor * BattlesPerFloor + battle;
        }

        List<JProperty> DraftFloors()
        {
            return Data("DraftDungeonFloor").Properties().OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
        }

        // The player's record, moved on to this week (the old week's best kept as last week's).
        DraftDungeonRecord DraftRun(Player p)
        {
            DraftDungeonRecord d = p.draftDungeon;
            int week = CurrentWeek;
            if (d.week != week)
            {
                if (d.week >= 0)
                {
                    d.lastWeek = d.week;
                    d.lastTier = d.tier;
                    d.lastDeepestFloorIndex = d.deepestFloorIndex;
                    d.lastDeepestBattleIndex = d.deepestBattleIndex;
                    d.weeklyRewardAvailable = Score(d.deepestFloorIndex, d.deepestBattleIndex) > 0;
                }
                p.draftDungeon = d = new DraftDungeonRecord
                {
                    week = week,
                    lastWeek = d.lastWeek,
                    lastTier = d.lastTier,
                    lastDeepestFloorIndex = d.lastDeepestFloorIndex,
                    lastDeepestBattleIndex = d.lastDeepestBattleIndex,
                    weeklyRewardAvailable = d.weeklyRewardAvailable,
                };
            }
            return d;
        }

        JObject DungeonPlayer(Player p, int floor, int battle)
        {
            return new JObject
            {
                ["userID"] = p.userID,
                ["username"] = p.username,
                ["avatarClassID"] = p.avatarClassID,
                ["vipPoints"] = p.vipPoints,
                ["guildname"] = GuildOf(p)?.name ?? string.Empty,
                ["guildFlag"] = GuildOf(p)?.flag ?? -1,
                ["deepestFloorIndex"] = floor,
                ["deepestBattleIndex"] = battle,
            };
        }

        // The kept players' best of a week in a league: (player, floor, battle).
        List<Tuple<Player, int, int>> WeekBests(int week, int tier)
        {
            var bests = new List<Tuple<Player, int, int>>();
            foreach (Player p in Store.Players)
            {
                DraftDungeonRecord d = p.draftDungeon;
                if (d.week == week && d.tier == tier)
                {
                    bests.Add(Tuple.Create(p, d.deepestFloorIndex, d.deepestBattleIndex));
                }
                else if (d.lastWeek == week && d.lastTier == tier)
                {
                    bests.Add(Tuple.Create(p, d.lastDeepestFloorIndex, d.lastDeepestBattleIndex));
                }
            }
            return bests;
        }

        JObject DungeonInfo()
        {
            DraftDungeonRecord d = DraftRun(P);
            long now = PlayerStore.Now();
            long lockSecs = (long?)Rules["draftDungeon"]?["lockWeekSecs"] ?? 0;
            long weekEnd = (d.week + 1) * WeekSecs;
            var floors = new JArray();
            int index = 0;
            foreach (JProperty f in DraftFloors())
            {
                floors.Add(new JObject { ["foorIndex"] = (index++).ToString(), ["floorID"] = f.Name });
            }
            var info = new JObject
            {
                ["week"] = d.week,
                ["floorIndex"] = d.floorIndex,
                ["battleIndex"] = d.battleIndex,
                ["rewardAvailable"] = d.rewardFloorIndex >= 0,
                ["deepestFloorIndex"] = d.deepestFloorIndex,
                ["deepestBattleIndex"] = d.deepestBattleIndex,
                ["tier"] = d.tier,
                ["stuck"] = d.stuck,
                ["weekInfo"] = new JObject
                {
                    ["leftSecs"] = weekEnd - lockSecs - now,
                    ["lockWeekSecs"] = lockSecs,
                    ["timeOffsetSecs"] = (long?)Rules["draftDungeon"]?["timeOffsetSecs"] ?? 0,
                },
                ["floors"] = floors,
                ["usingUnits"] = d.usingUnits,
                ["players"] = new JArray(WeekBests(d.week, d.tier).Select(b => DungeonPlayer(b.Item1, b.Item2, b.Item3))),
            };
            if (d.lastWeek >= 0)
            {
                info["lastWeekUserInfo"] = new JObject
                {
                    ["week"] = d.lastWeek,
                    ["tier"] = d.lastTier,
                    ["deepestFloorIndex"] = d.lastDeepestFloorIndex,
                    ["deepestBattleIndex"] = d.lastDeepestBattleIndex,
                    ["weeklyRewardAvailable"] = d.weeklyRewardAvailable,
                };
                info["lastWeekPlayers"] = new JArray(WeekBests(d.lastWeek, d.lastTier).Select(b => DungeonPlayer(b.Item1, b.Item2, b.Item3)));
            }
            return info;
        }

        JObject WithDungeonInfo()
        {
            var answer = Ok();
            answer["dungeonInfo"] = DungeonInfo();
            return answer;
        }

        // Below the draft dungeon's unlock level the player has no dungeon (the game then keeps it disabled).
        [Message("dungeon.getPostLoginDungeonInfo")]
        JObject GetPostLoginDungeonInfo(JObject msg)
        {
            return AccountLevel(P) < UnlockLevel("draft dungeon") ? Ok() : WithDungeonInfo();
        }

        [Message("dungeon.getDungeonInfo")]
        JObject GetDungeonInfo(JObject msg)
        {
            if (AccountLevel(P) < UnlockLevel("draft dungeon"))
            {
                return Fail("draft dungeon locked below level " + UnlockLevel("draft dungeon"));
            }
            return WithDungeonInfo();
        }

        [Message("dungeon.getNewDungeonInfo")]
        JObject GetNewDungeonInfo(JObject msg)
        {
            return GetDungeonInfo(msg);
        }

        // A message of a week that is over or still locked is refused.
        string DraftWeekRefusal(JObject msg, DraftDungeonRecord d)
        {
            if ((int?)msg["week"] != d.week)
            {
                return "week " + (int?)msg["week"] + " is over";
            }
            long lockSecs = (long?)Rules["draftDungeon"]?["lockWeekSecs"] ?? 0;
            if (PlayerStore.Now() >= (d.week + 1) * WeekSecs - lockSecs)
            {
                return "week " + d.week + " is locked";
            }
            return null;
        }

        [Message("dungeon.battleStart")]
        JObject DraftBattleStart(JObject msg)
        {
            DraftDungeonRecord d = DraftRun(P);
            string refusal = DraftWeekRefusal(msg, d);
            if (refusal != null)
            {
                return Fail(refusal);
            }
            if (d.stuck)
            {
                return Fail("the run is lost: start over");
            }
            if ((int)msg["floorIndex"] != d.floorIndex || (int)msg["battleIndex"] != d.battleIndex || d.floorIndex >= DraftFloors().Count)
            {
                return Fail("no battle " + msg["floorIndex"] + "/" + msg["battleIndex"] + " in the run");
            }
            if (d.rewardFloorIndex >= 0)
            {
                return Fail("the floor reward waits to be claimed");
            }
            JArray units = msg["usingUnits"] as JArray ?? new JArray();
            if (units.Any(u => !P.units.ContainsKey((int)u["unitID"])))
            {
                return Fail("heroes not owned");
            }
            d.usingUnits = units;
            d.battleFloorIndex = d.floorIndex;
            d.battleBattleIndex = d.battleIndex;
            return Ok();
        }

        // A won battle moves the run on (a floor's last battle leaves its reward to claim); a lost
        // one leaves the run stuck until it starts over.
        [Message("dungeon.battleOver")]
        JObject DraftBattleOver(JObject msg)
        {
            DraftDungeonRecord d = DraftRun(P);
            string refusal = DraftWeekRefusal(msg, d);
            if (refusal != null)
            {
                return Fail(refusal);
            }
            int floor = (int)msg["floorIndex"];
            int battle = (int)msg["battleIndex"];
            // The game sends a floor's battles one by one from one battle start.
            bool started = d.battleFloorIndex == floor && d.battleFloorIndex == d.floorIndex && battle == d.battleIndex && battle >= d.battleBattleIndex;
            if (!started || d.stuck)
            {
                return Fail("no battle " + floor + "/" + battle + " started");
            }
            JArray units = msg["usingUnits"] as JArray ?? new JArray();
            if (units.Any(u => !P.units.ContainsKey((int)u["unitID"])))
            {
                return Fail("heroes not owned");
            }
            d.usingUnits = units;
            if (!(bool)msg["win"])
            {
                d.stuck = true;
                d.battleFloorIndex = -1;
                return WithDungeonInfo();
            }
            d.battleIndex++;
            if (d.battleIndex >= BattlesPerFloor)
            {
                d.rewardFloorIndex = d.floorIndex;
                d.floorIndex++;
                d.battleIndex = 0;
                d.battleFloorIndex = -1;
            }
            if (Score(d.floorIndex, d.battleIndex) > Score(d.deepestFloorIndex, d.deepestBattleIndex))
            {
                d.deepestFloorIndex = d.floorIndex;
                d.deepestBattleIndex = d.battleIndex;
            }
            return WithDungeonInfo();
        }

        // The cleared floor's reward (DraftDungeonReward by floor number and league): its coins, its
        // item, and per token rarity the chance's whole part of tokens plus one more at its
        // fraction, each a random hero of DraftDungeonToken for the floor's reward type.
        [Message("dungeon.claimFloorReward")]
        JObject DraftClaimFloorReward(JObject msg)
        {
            DraftDungeonRecord d = DraftRun(P);
            if ((int?)msg["week"] != d.week)
            {
                return Fail("week " + (int?)msg["week"] + " is over");
            }
            if (d.rewardFloorIndex < 0)
            {
                return Fail("no cleared floor to claim");
            }
            List<JProperty> floors = DraftFloors();
            JToken floor = d.rewardFloorIndex < floors.Count ? floors[d.rewardFloorIndex].Value : null;
            JToken reward = Data("DraftDungeonReward").Properties().Select(p => p.Value)
                .FirstOrDefault(r => (int)r["floorNumber"] == d.rewardFloorIndex + 1 && (int)r["pvpTier"] == d.tier);
            if (floor == null || reward == null)
            {
                return Fail("no reward for floor " + (d.rewardFloorIndex + 1));
            }
            d.rewardFloorIndex = -1;
            var curAdded = new JArray();
            var itemsAdded = new Dictionary<int, int>();
            GiveCurrency(2, (int?)reward["coins"] ?? 0, curAdded);
            GiveItem((int?)reward["itemID"] ?? 0, 1, curAdded, itemsAdded);
            double[] chances = reward["tokenChances"]?.ToObject<double[]>() ?? new double[0];
            JObject characters = Data("Character");
            for (int rarity = 0; rarity < chances.Length; rarity++)
            {
                var heroes = Data("DraftDungeonToken").Properties().Select(p => p.Value)
                    .Where(t => (string)t["rewardType"] == (string)floor["rewardType"] && (int)t["rarity"] == rarity)
                    .Select(t => characters[(string)t["characterID"]]).Where(c => c != null).ToList();
                int count = (int)Math.Floor(chances[rarity]) + (random.NextDouble() < chances[rarity] - Math.Floor(chances[rarity]) ? 1 : 0);
                for (int n = 0; n < count && heroes.Count > 0; n++)
                {
                    ChangeItem((int)heroes[random.Next(heroes.Count)]["tokenItemID"], 1, itemsAdded);
                }
            }
            return Rewarded(Ok(), curAdded, itemsAdded);
        }

        // Last week's reward for the player's rank among last week's players of the league: the
        // first DraftDungeonWeeklyReward row of the league whose rank reaches it (as the game reads them).
        [Message("dungeon.claimWeeklyReward")]
        JObject DraftClaimWeeklyReward(JObject msg)
        {
            DraftDungeonRecord d = DraftRun(P);
            if (!d.weeklyRewardAvailable)
            {
                return Fail("no weekly reward to claim");
            }
            int mine = Score(d.lastDeepestFloorIndex, d.lastDeepestBattleIndex);
            int rank = 1 + WeekBests(d.lastWeek, d.lastTier).Count(b => Score(b.Item2, b.Item3) > mine);
            JToken reward = Data("DraftDungeonWeeklyReward").Properties().Select(p => p.Value)
                .FirstOrDefault(r => (int)r["pvpTier"] == d.lastTier && (int)r["rank"] >= rank);
            if (reward == null)
            {
                return Fail("no weekly reward for rank " + rank);
            }
            d.weeklyRewardAvailable = false;
            var curAdded = new JArray();
            var itemsAdded = new Dictionary<int, int>();
            GiveCurrency(2, (int?)reward["coins"] ?? 0, curAdded);
            GiveCurrency(1, (int?)reward["crowns"] ?? 0, curAdded);
            GiveItem((int?)reward["itemID"] ?? 0, 1, curAdded, itemsAdded);
            return Rewarded(Ok(), curAdded, itemsAdded);
        }

        // Starting over (or resetting) drops the run: the first floor, no heroes used, nothing to claim.
        [Message("dungeon.startOver")]
        JObject DraftStartOver(JObject msg)
        {
            DraftDungeonRecord d = DraftRun(P);
            if ((int?)msg["week"] != d.week)
            {
                return Fail("week " + (int?)msg["week"] + " is over");
            }
            d.floorIndex = 0;
            d.battleIndex = 0;
            d.rewardFloorIndex = -1;
            d.stuck = false;
            d.usingUnits = new JArray();
            d.battleFloorIndex = -1;
            return WithDungeonInfo();
        }

        [Message("dungeon.resetDungeon")]
        JObject DraftReset(JObject msg)
        {
            return DraftStartOver(msg);
        }

        // ================= the tower =================
        // A month's climb: the floors of TowerFloor by index, from the first each month (or the VIP tier's skip). A lost
        // battle is a strike: strikes run off one per "tower strike decay period" (Properties), kept
        // as the time they are all gone; crowns ("tower strike crowns to skip cooldown") clear them.

        static int MonthID(DateTime t)
        {
            return t.Year * 12 + t.Month - 1;
        }

        TowerRecord Tower(Player p)
        {
            DateTime now = DateTimeOffset.FromUnixTimeSeconds(PlayerStore.Now()).UtcDateTime;
            if (p.tower.monthID != MonthID(now))
            {
                p.tower = new TowerRecord { monthID = MonthID(now) };
            }
            return p.tower;
        }

        JObject TowerInfo()
        {
            TowerRecord t = Tower(P);
            DateTime now = DateTimeOffset.FromUnixTimeSeconds(PlayerStore.Now()).UtcDateTime;
            var first = new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero);
            return new JObject
            {
                ["monthID"] = t.monthID,
                ["floorIndex"] = t.floorIndex,
                ["skipToFloorIndex"] = TowerSkipFloor(t),
                ["firstDayTs"] = first.ToUnixTimeSeconds(),
                ["endTS"] = first.AddMonths(1).ToUnixTimeSeconds(),
                ["strikeCooldownTS"] = t.strikeCooldownTS,
                ["locked"] = false,
            };
        }

        // The floor the player may skip to: the tier's VIP benefit MaxTowerFloorSkipCount (its intVariable, the
        // floors skipped from the first) while he is below it; else the floor reached (no skip).
        int TowerSkipFloor(TowerRecord t)
        {
            return Math.Max(t.floorIndex, (int?)VipBenefitOf("MaxTowerFloorSkipCount")?["intVariable"] ?? 0);
        }

        JObject WithTowerInfo(JObject answer)
        {
            answer["towerInfo"] = TowerInfo();
            return answer;
        }

        int TowerStrikes(TowerRecord t)
        {
            int period = Math.Max(1, (int)PropertyNumber("tower strike decay period"));
            return (int)Math.Ceiling(Math.Max(0, t.strikeCooldownTS - PlayerStore.Now()) / (double)period);
        }

        JToken TowerFloor(int index)
        {
            return Data("TowerFloor").Properties().Select(p => p.Value).FirstOrDefault(f => (int)f["index"] == index);
        }

        [Message("tower.getProgress")]
        JObject TowerGetProgress(JObject msg)
        {
            return WithTowerInfo(Ok());
        }

        [Message("tower.battleStart")]
        JObject TowerBattleStart(JObject msg)
        {
            TowerRecord t = Tower(P);
            int floor = (int)msg["floorIndex"];
            if ((int?)msg["monthID"] != t.monthID)
            {
                return Fail("month " + msg["monthID"] + " is over");
            }
            if ((floor != t.floorIndex && floor != TowerSkipFloor(t)) || TowerFloor(floor) == null)
            {
                return Fail("tower floor " + (floor + 1) + " is not the next");
            }
            if (TowerStrikes(t) >= 3)
            {
                return Fail("three strikes: wait or clear them");
            }
            int[] units = msg["unitIDs"]?.ToObject<int[]>() ?? new int[0];
            if (units.Length + ((msg["borrowedUnitIDs"] as JObject)?.Count ?? 0) == 0 || units.Any(u => !P.units.ContainsKey(u)))
            {
                return Fail("heroes not owned");
            }
            string notBorrowed = BorrowUnits(msg["borrowedUnitIDs"] as JObject, 1);
            if (notBorrowed != null)
            {
                return Fail(notBorrowed);
            }
            t.battleFloorIndex = floor;
            return WithTowerInfo(Ok());
        }

        // A won floor is climbed and gives its battleRewardItemMpNameID; a lost (or fled) one is a strike.
        [Message("tower.battleOver")]
        JObject TowerBattleOver(JObject msg)
        {
            TowerRecord t = Tower(P);
            int floor = (int)msg["floorIndex"];
            if (t.battleFloorIndex < 0 || floor != t.battleFloorIndex)
            {
                return Fail("no tower battle started on floor " + (floor + 1));
            }
            t.battleFloorIndex = -1;
            var curAdded = new JArray();
            var itemsAdded = new Dictionary<int, int>();
            if ((int?)msg["win"] == 1)
            {
                t.floorIndex = Math.Max(t.floorIndex, floor + 1);
                GiveMultipurpose((string)TowerFloor(floor)["battleRewardItemMpNameID"], curAdded, itemsAdded);
            }
            else
            {
                int period = Math.Max(1, (int)PropertyNumber("tower strike decay period"));
                t.strikeCooldownTS = Math.Max(t.strikeCooldownTS, PlayerStore.Now()) + period;
            }
            return WithTowerInfo(Rewarded(Ok(), curAdded, itemsAdded));
        }

        [Message("tower.clearStrikes")]
        JObject TowerClearStrikes(JObject msg)
        {
            TowerRecord t = Tower(P);
            if ((int?)msg["monthID"] != t.monthID)
            {
                return Fail("month " + msg["monthID"] + " is over");
            }
            if (TowerStrikes(t) <= 0)
            {
                return Fail("no strikes to clear");
            }
            int cost = (int)PropertyNumber("tower strike crowns to skip cooldown");
            if ((P.currency.TryGetValue(1, out long crowns) ? crowns : 0) < cost)
            {
                return Fail("not enough crowns");
            }
            P.currency[1] = crowns - cost;
            t.strikeCooldownTS = 0;
            var answer = WithTowerInfo(Ok());
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        // The team that climbed a floor is kept with the player, for other players to see.
        [Message("tower.shareTowerTeam")]
        JObject TowerShareTeam(JObject msg)
        {
            int floor = (int)msg["floorIndex"];
            if (floor < 1 || floor > Tower(P).floorIndex)
            {
                return Fail("tower floor " + floor + " not climbed");
            }
            P.towerTeams[floor] = msg["characters"] as JArray ?? new JArray();
            return Ok();
        }

        // ================= the daily dungeon =================
        // The dungeons of DailyDungeon take turns by day (in sortOrder, one a day from the epoch);
        // each day's run starts on the first floor. A floor's battles (DailyDungeonBattle) are
        // fought in turn, each costing the floor's battleCostItemMpNameID (a ticket) and giving the battle's
        // battleRewardItemMpNameID; the floor's last battle leaves its unlockRewardItemMpNameID to claim.

        List<JProperty> DailyDungeons()
        {
            return Data("DailyDungeon").Properties().OrderBy(p => (int?)p.Value["sortOrder"] ?? 0).ThenBy(p => p.Name, StringComparer.Ordinal).ToList();
        }

        // The start of the dungeon's current day, or of its next day when it is not today's.
        long DailyStart(int turn, int count)
        {
            long today = PlayerStore.Now() / Day;
            long offset = ((turn - today % count) % count + count) % count;
            return (today + offset) * Day;
        }

        DailyDungeonRecord DailyRun(string dungeonID)
        {
            var dungeons = DailyDungeons();
            int turn = dungeons.FindIndex(d => d.Name == dungeonID);
            if (turn < 0)
            {
                return null;
            }
            long start = DailyStart(turn, dungeons.Count);
            if (!P.dailyDungeons.TryGetValue(dungeonID, out DailyDungeonRecord run) || run.startTime != start)
            {
                // A reward left from the dungeon's last day stays to be claimed, with the floor reached above it
                // (the menu and the claim take the floor below floorIndex).
                bool reward = run != null && run.floorRewardAvailable;
                P.dailyDungeons[dungeonID] = run = new DailyDungeonRecord { startTime = start, floorRewardAvailable = reward, floorIndex = reward ? run.floorIndex : 0 };
            }
            return run;
        }

        List<JToken> DailyFloors(string dungeonID)
        {
            return Data("DailyDungeonFloor").Properties().Select(p => p.Value).Where(f => (string)f["dungeonID"] == dungeonID).OrderBy(f => (int)f["floorIndex"]).ToList();
        }

        List<JToken> DailyBattles(string floorID)
        {
            return Data("DailyDungeonBattle").Properties().Where(p => (string)p.Value["floorID"] == floorID).OrderBy(p => (int)p.Value["battleIndex"]).Select(p => p.Value).ToList();
        }

        // Each day the daily dungeon's tickets (the item its readout shows, ReadoutEvent) are topped up to the readout's cap.
        Dictionary<int, int> DailyTickets()
        {
            var itemsAdded = new Dictionary<int, int>();
            long today = PlayerStore.Now() / Day;
            if (P.dailyTicketDay == today)
            {
                return itemsAdded;
            }
            P.dailyTicketDay = today;
            foreach (JToken r in Data("ReadoutEvent").Properties().Select(p => p.Value).Where(r => (string)r["readoutCategory"] == "dailyDungeon"))
            {
                int item = (int)r["item_id"];
                int have = P.items.TryGetValue(item, out int h) ? h : 0;
                if (have < ((int?)r["cap"] ?? 0))
                {
                    ChangeItem(item, (int)r["cap"] - have, itemsAdded);
                }
            }
            return itemsAdded;
        }

        [Message("daily_dungeon.getProgress")]
        JObject DailyGetProgress(JObject msg)
        {
            var tickets = DailyTickets();
            var progress = new JObject();
            foreach (JProperty d in DailyDungeons())
            {
                DailyDungeonRecord run = DailyRun(d.Name);
                progress[d.Name] = new JObject
                {
                    ["floorIndex"] = run.floorIndex,
                    ["battleIndex"] = run.battleIndex,
                    ["floorRewardAvailable"] = run.floorRewardAvailable,
                    ["startTime"] = run.startTime,
                    ["endTime"] = run.startTime + Day,
                };
            }
            var answer = WithRewards(Ok(), tickets, new JObject());
            answer["dailyDungeonInfo"] = new JObject
            {
                ["weekday"] = (int)DateTimeOffset.FromUnixTimeSeconds(PlayerStore.Now()).UtcDateTime.DayOfWeek,
                ["progress"] = progress,
            };
            return answer;
        }

        // A battle of today's dungeon on a floor reached (an earlier floor may be fought again).
        [Message("daily_dungeon.battleStart")]
        JObject DailyBattleStart(JObject msg)
        {
            string dungeonID = (string)msg["dungeonID"];
            DailyDungeonRecord run = DailyRun(dungeonID);
            int floorIndex = (int)msg["floorIndex"];
            int battleIndex = (int)msg["battleIndex"];
            if (run == null || run.startTime > PlayerStore.Now())
            {
                return Fail("daily dungeon " + dungeonID + " is not open today");
            }
            var floors = DailyFloors(dungeonID);
            if (floorIndex < 0 || floorIndex >= floors.Count || floorIndex > run.floorIndex)
            {
                return Fail("floor " + (floorIndex + 1) + " not reached");
            }
            var battles = DailyBattles((string)floors[floorIndex]["id"]);
            if (battleIndex < 0 || battleIndex >= battles.Count || (floorIndex == run.floorIndex && battleIndex > run.battleIndex))
            {
                return Fail("battle " + (battleIndex + 1) + " not reached");
            }
            var itemsAdded = new Dictionary<int, int>();
            if (!TakeMultipurposeCost((string)floors[floorIndex]["battleCostItemMpNameID"], itemsAdded, out string why))
            {
                return Fail(why);
            }
            run.battleFloorIndex = floorIndex;
            run.battleBattleIndex = battleIndex;
            return WithRewards(Ok(), itemsAdded, new JObject());
        }

        [Message("daily_dungeon.battleOver")]
        JObject DailyBattleOver(JObject msg)
        {
            string dungeonID = (string)msg["dungeonID"];
            DailyDungeonRecord run = DailyRun(dungeonID);
            int floorIndex = (int)msg["floorIndex"];
            int battleIndex = (int)msg["battleIndex"];
            if (run == null || run.battleFloorIndex != floorIndex || run.battleBattleIndex != battleIndex)
            {
                return Fail("no daily dungeon battle started");
            }
            run.battleFloorIndex = -1;
            run.battleBattleIndex = -1;
            var curAdded = new JArray();
            var itemsAdded = new Dictionary<int, int>();
            if ((int?)msg["win"] == 1)
            {
                var floors = DailyFloors(dungeonID);
                var battles = DailyBattles((string)floors[floorIndex]["id"]);
                GiveMultipurpose((string)battles[battleIndex]["battleRewardItemMpNameID"], curAdded, itemsAdded);
                if (floorIndex == run.floorIndex && battleIndex == run.battleIndex)
                {
                    if (++run.battleIndex >= battles.Count)
                    {
                        run.floorRewardAvailable = true;
                        run.floorIndex++;
                        run.battleIndex = 0;
                    }
                }
            }
            return Rewarded(Ok(), curAdded, itemsAdded);
        }

        // The reward of the floor last cleared (the one below the floor reached).
        [Message("daily_dungeon.claimFloorReward")]
        JObject DailyClaimFloorReward(JObject msg)
        {
            string dungeonID = (string)msg["dungeonID"];
            DailyDungeonRecord run = DailyRun(dungeonID);
            if (run == null || !run.floorRewardAvailable)
            {
                return Fail("no cleared floor to claim");
            }
            var floors = DailyFloors(dungeonID);
            int cleared = Math.Min(run.floorIndex, floors.Count) - 1;
            run.floorRewardAvailable = false;
            var curAdded = new JArray();
            var itemsAdded = new Dictionary<int, int>();
            if (cleared >= 0)
            {
                GiveMultipurpose((string)floors[cleared]["unlockRewardItemMpNameID"], curAdded, itemsAdded);
            }
            return Rewarded(Ok(), curAdded, itemsAdded);
        }

        // ================= token steals =================
        // A hero's steal in a dungeon or tower battle takes one token of the targeted hero at the
        // rules' chance, up to the rules' daily limit by the target's rarity (errorCode 1: limit
        // reached, 2: a rarity that can't be stolen), as StealTokenEffect reads the answer.

        [Message("dungeon.stealTokenDraftDungeon")]
        [Message("tower.stealToken")]
        [Message("daily_dungeon.stealToken")]
        JObject StealToken(JObject msg)
        {
            if (!P.units.ContainsKey((int)msg["attackerUnitID"]))
            {
                return Fail("hero not owned");
            }
            JToken target = Data("Character")[(string)msg["targetCharacterID"]];
            if (target == null)
            {
                return Fail("unknown hero " + msg["targetCharacterID"]);
            }
            long today = PlayerStore.Now() / Day;
            if (P.stealTokenDay != today)
            {
                P.stealTokenDay = today;
                P.stealTokenCounts = new int[0];
            }
            int[] limits = Rules["stealToken"]?["dailyLimitByRarity"]?.ToObject<int[]>() ?? new int[0];
            int rarity = (int?)target["rarity"] ?? 0;
            if (rarity < 0 || rarity >= limits.Length || limits[rarity] <= 0)
            {
                return Fail("heroes of rarity " + rarity + " can't be stolen from", 2);
            }
            if (P.stealTokenCounts.Length < limits.Length)
            {
                Array.Resize(ref P.stealTokenCounts, limits.Length);
            }
            if (P.stealTokenCounts[rarity] >= limits[rarity])
            {
                var limited = Fail("steal limit reached", 1);
                limited["stealTokenCounts"] = JArray.FromObject(P.stealTokenCounts);
                return limited;
            }
            var answer = Ok();
            var itemsAdded = new Dictionary<int, int>();
            bool stolen = random.NextDouble() < ((double?)Rules["stealToken"]?["chance"] ?? 0);
            if (stolen)
            {
                P.stealTokenCounts[rarity]++;
                ChangeItem((int)target["tokenItemID"], 1, itemsAdded);
            }
            answer["stealTokenResult"] = stolen;
            answer["stealTokenCounts"] = JArray.FromObject(P.stealTokenCounts);
            return WithRewards(answer, itemsAdded, new JObject());
        }
    }
}
