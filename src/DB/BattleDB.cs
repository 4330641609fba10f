/*
 * Loads the battle, zone and reward tables from one JSON text asset into three static dictionaries
 * keyed by ID, and answers battle queries from them. The tables load lazily through init on first
 * access, and Reset drops them so the next access loads again. Lists per zone and difficulty are
 * built by scanning every battle and sorting by order. Answers about the player come from the
 * current user's keys and daily hero pieces.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class BattleDB
    {
        public enum BattleDifficulty
        {
            Normal = 0,
            Hard = 1,
            Doom = 2,
        }

        /// <summary>
        /// Matches the number of BattleDifficulty values.
        /// </summary>
        public const int DIFFICULTY_COUNT = 3;

        // The first battle of the first zone's hard difficulty.
        public static int HARD_BATTLE_ID_SKEIN_1
        {
            // Worked out on every read by scanning zones and battles; the result is 0 when there
            // is no zone or no hard battle in it.
            get { return GetFirstBattleID((int)BattleDifficulty.Hard); }
        }

        [System.Serializable]
        public class BattleDBItem
        {
            public int ID;
            public string name;
            public string displayName;
            public int zoneID;
            public int difficulty;
            public int order;
            public string mapID;
            /// <summary>
            /// A key of 0 or less means none: needKey then leaves the battle open, and winKey then
            /// never marks it beaten.
            /// </summary>
            public int needKey;
            public int winKey;
            public int staminaCost;
            public int quickLootCost;
            public int heroPieceID;

            public string description;

            public string localizedDisplayName
            {
                get { return LocUtil.Localize(displayName); }
            }

            public string localizedDesc
            {
                get { return LocUtil.Localize(description); }
            }
        }

        [System.Serializable]
        public class BattleZone
        {
            public int ID;
            public string name;
            public string chapterName;
            public string description;
            public string bgSprite;
            public int lvlReq;
            public int order;

            public string localizedName
            {
                get { return LocUtil.Localize(name); }
            }

            public string localizedChapterName
            {
                get { return LocUtil.Localize(chapterName); }
            }

            public string localizedDescription
            {
                get { return LocUtil.Localize(description); }
            }
        }

        [System.Serializable]
        public class BattleRewardObj
        {
            /// <summary>
            /// Rewards are keyed by this battle ID, not by an ID of their own.
            /// </summary>
            public int battleID;
            public int currencyType;
            public int minCurrency;
            public int maxCurrency;
            public int craftingID;
            public int firstWinCraftingID;
        }

        [System.Serializable]
        private class BattleData
        {
            public List<BattleDBItem> battles;
            public List<BattleZone> zones;
            public List<BattleRewardObj> rewards;
        }

        /// <summary>
        /// Null until loaded; these are public and can be read directly, but only the GetAll
        /// methods make sure they are loaded first.
        /// </summary>
        public static Dictionary<int, BattleDBItem> s_Battles = null;
        public static Dictionary<int, BattleZone> s_BattleZones = null;
        private static Dictionary<int, BattleRewardObj> s_BattleRewards = null;

        public static void Reset()
        {
            s_Battles = null;
            s_BattleZones = null;
            s_BattleRewards = null;
        }

        /// <summary>
        /// Builds all three tables at once, so any accessor that finds its own table null reloads
        /// the others too; a later row with an ID already seen replaces the earlier one.
        /// </summary>
        public static void init()
        {
            // The text asset is requested by the name "BattleDB"; the data and all three of its
            // lists must be present, or the loops below throw.
            TextAsset jsonData = DBFileHelper.TestLoadFromAB("BattleDB");
            ObjectSerializer<BattleData> serializer = new ObjectSerializer<BattleData>();
            BattleData data = serializer.GetSerializedObjectFromTextAsset(jsonData);

            s_Battles = new Dictionary<int, BattleDBItem>();
            s_BattleZones = new Dictionary<int, BattleZone>();
            s_BattleRewards = new Dictionary<int, BattleRewardObj>();
            foreach (BattleDBItem battle in data.battles)
            {
                s_Battles[battle.ID] = battle;
            }
            foreach (BattleZone zone in data.zones)
            {
                s_BattleZones[zone.ID] = zone;
            }
            foreach (BattleRewardObj reward in data.rewards)
            {
                s_BattleRewards[reward.battleID] = reward;
            }
        }

        public static Dictionary<int, BattleDBItem> GetAllBattles()
        {
            if (s_Battles == null)
                init();
            return s_Battles;
        }

        public static Dictionary<int, BattleZone> GetAllBattleZones()
        {
            if (s_BattleZones == null)
                init();
            return s_BattleZones;
        }

        public static BattleDBItem GetBattleByID(int battleID)
        {
            BattleDBItem battle = null;
            // TryGetValue leaves battle null on a miss, so an unknown ID gives null.
            GetAllBattles().TryGetValue(battleID, out battle);
            return battle;
        }

        public static BattleDBItem GetBattleByName(string name)
        {
            // A linear scan in dictionary order; when names repeat, which match is returned is not
            // fixed.
            foreach (BattleDBItem battle in GetAllBattles().Values)
            {
                if (battle.name == name)
                {
                    return battle;
                }
            }

            return null;
        }

        // The battles of a zone at every difficulty, in play order.
        public static List<BattleDBItem> GetBattlesInZone(int zoneID)
        {
            List<BattleDBItem> battles = new List<BattleDBItem>();
            foreach (BattleDBItem battle in GetAllBattles().Values)
            {
                if (battle.zoneID == zoneID)
                {
                    battles.Add(battle);
                }
            }

            // Sorts by order alone, so battles of different difficulties share one sequence, and
            // List.Sort does not keep the relative position of equal orders.
            battles.Sort((x, y) => x.order.CompareTo(y.order));
            return battles;
        }

        // The battles of a zone at one difficulty, in play order.
        public static List<BattleDBItem> GetBattlesInZone(int zoneID, int difficulty)
        {
            List<BattleDBItem> battles = new List<BattleDBItem>();
            foreach (BattleDBItem battle in GetAllBattles().Values)
            {
                if (battle.zoneID == zoneID && battle.difficulty == difficulty)
                {
                    battles.Add(battle);
                }
            }

            battles.Sort((x, y) => x.order.CompareTo(y.order));
            return battles;
        }

        private static int GetFirstBattleID(int difficulty)
        {
            BattleZone first = null;
            // The first zone is the one with the lowest order; on a tie, the zone met first is
            // kept, since only a strictly lower order replaces it.
            foreach (BattleZone zone in GetAllBattleZones().Values)
            {
                if (first == null || zone.order < first.order)
                {
                    first = zone;
                }
            }

            if (first == null)
            {
                return 0;
            }

            List<BattleDBItem> battles = GetBattlesInZone(first.ID, difficulty);
            // Picks the lowest-ordered battle of that zone at the difficulty, or 0 when there is
            // none.
            return battles.Count > 0 ? battles[0].ID : 0;
        }

        public static bool BattleIsLastInZone(int battleID)
        {
            BattleDBItem battle = GetBattleByID(battleID);
            if (battle == null)
            {
                return false;
            }

            List<BattleDBItem> battles = GetBattlesInZone(battle.zoneID, battle.difficulty);
            // Last means highest order among the battles of the same zone and difficulty; an
            // unknown ID gives false.
            return battles.Count > 0 && battles[battles.Count - 1].ID == battleID;
        }

        // A battle is beaten once the player holds its win key, open once he holds its need key.
        public static bool BattleIsBeaten(int battleID)
        {
            BattleDBItem battle = GetBattleByID(battleID);
            // A winKey of 0 or less never counts as beaten, whatever keys are held;
            // BlitzHelper.currentUser must be set.
            return battle != null && battle.winKey > 0 && BlitzHelper.currentUser.HasKey(battle.winKey);
        }

        public static bool BattleIsUnlocked(int battleID)
        {
            BattleDBItem battle = GetBattleByID(battleID);
            // A needKey of 0 or less leaves the battle open, and an unknown battle is always
            // locked.
            return battle != null && (battle.needKey <= 0 || BlitzHelper.currentUser.HasKey(battle.needKey));
        }

        public static bool BattleQuickLootUnlocked(int battleID)
        {
            // Quick loot unlocks on the same condition as beating the battle.
            return BattleIsBeaten(battleID);
        }

        public static int GetBattleStaminaCost(int battleID)
        {
            BattleDBItem battle = GetBattleByID(battleID);
            // An unknown battle costs 0, and the two getters below also give 0 for one.
            return battle != null ? battle.staminaCost : 0;
        }

        public static int GetQuickLootCost(int battleID)
        {
            BattleDBItem battle = GetBattleByID(battleID);
            return battle != null ? battle.quickLootCost : 0;
        }

        public static int GetBattleHeroPieceID(int battleID)
        {
            BattleDBItem battle = GetBattleByID(battleID);
            return battle != null ? battle.heroPieceID : 0;
        }

        // When the daily hero piece of the battle comes back; 0 when the battle offers none today.
        public static int GetBattlePieceResetTime(int battleID)
        {
            LocalUser user = BlitzHelper.currentUser;
            // The newer per-battle list takes precedence, and its first entry for the battle gives
            // the time; only after that is the older list checked, whose single resetTS covers
            // every battle in bIDs.
            if (user.dailyHeroPiecesNew != null)
            {
                foreach (DailyHeroPieceNew piece in user.dailyHeroPiecesNew)
                {
                    if (piece.bID == battleID)
                    {
                        return piece.resetTS;
                    }
                }
            }

            if (user.dailyHeroPieces != null && user.dailyHeroPieces.bIDs != null && System.Array.IndexOf(user.dailyHeroPieces.bIDs, battleID) >= 0)
            {
                return user.dailyHeroPieces.resetTS;
            }

            return 0;
        }

        public static BattleRewardObj GetBattleRewards(int battleID)
        {
            // Loads all the tables when rewards are not loaded yet; a battle with no reward row
            // gives null.
            if (s_BattleRewards == null)
                init();
            BattleRewardObj reward = null;
            s_BattleRewards.TryGetValue(battleID, out reward);
            return reward;
        }

        // What the battle can drop: its first-win drops until it is beaten, its usual drops after.
        public static List<CraftingDB.QuantityChanceItem> FlattenBattleRewardsIntoQCI(int battleID, bool firstWin)
        {
            BattleRewardObj reward = GetBattleRewards(battleID);
            if (reward == null)
            {
                // A missing reward row gives an empty list rather than null, so callers can
                // iterate over the result directly.
                return new List<CraftingDB.QuantityChanceItem>();
            }

            // The first-win table is used only when firstWin is true and one is set (ID above 0);
            // otherwise the usual table is used. E.g. firstWin true with firstWinCraftingID 0 and
            // craftingID 12 flattens table 12.
            int craftingID = firstWin && reward.firstWinCraftingID > 0 ? reward.firstWinCraftingID : reward.craftingID;
            return CraftingDB.FlattenCraftQC(craftingID);
        }
    }
}
