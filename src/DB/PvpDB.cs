/*
 * Holds the pvp league tiers, tournament rewards, placement-match keys and prepared placement
 * opponents. All of these are read together from the PvpDB asset into one PvpData the first time
 * the Data property is touched, and Reset drops them. Every lookup goes through Data, so any of
 * them may trigger the load. The file also declares the serializable shapes of battle-log entries,
 * which record each side's units and pets.
 */
using System.Collections.Generic;
using UnityEngine;
using ServerObjects;

namespace DB
{
    public class PvpDB
    {
        [System.Serializable]
        public class pvpTier
        {
            public int ID;
            public string name;
            public int minTrophy;
            public int maxTrophy;
            public string badge;
            public string banner;
            public string icon;
            public string chest;
            public string smallChest;

            public string localizedName
            {
                get { return LocUtil.Localize(name); }
            }

            public string localizedNameToLower
            {
                get { return localizedName.ToLower(); }
            }
        }

        [System.Serializable]
        public class pvpTournyRewardItem
        {
            public int itemID;
            public int quantity;
        }

        public class Tournament
        {
        }

        public class TournamentUser
        {
            public int ID;
        }

        /// <summary>
        /// Rewards for finishing a tournament of this tier with a rank in the band from rankMin to
        /// rankMax.
        /// </summary>
        [System.Serializable]
        public class pvpTournyReward
        {
            public int tier;
            public int rankMin;
            public int rankMax;
            public List<pvpTournyRewardItem> rewards;
        }

        [System.Serializable]
        public class savedPet
        {
            public int attachedUnit;
            public int itemID;
            public int unitID;
            public int level;
            public int primaryStat;
            public int secondaryStat;
            public int tertiaryStat;
        }

        [System.Serializable]
        public class savedUnit
        {
            public int unitNumber;
            public int classID;
            public int lvl;
            public int rank;
            public int awakenedLevel;
            public int power;
            // What the unit had left (0 to 1) and what it dealt by the battle's end.
            public float hpPct;
            public float damageDealt;
        }

        // One side of a pvp battle in the log: its guild, team and trophies. The battle stats panel
        // shows either side through the same fields.
        [System.Serializable]
        public class savedOpponent
        {
            public string enemyGuildName;
            public int enemyGuildFlag;
            public List<savedUnit> units;
            public List<savedPet> pets;
            public int trophies;
            public int trophyChange;
        }

        /// <summary>
        /// The player's side, with exactly the fields of savedOpponent.
        /// </summary>
        [System.Serializable]
        public class savedPlayer : savedOpponent
        {
        }

        // One pvp battle in the player's log.
        [System.Serializable]
        public class BattleLog
        {
            public enum STATUS
            {
                LOST = 0,
                WON = 1,
            }

            /// <summary>
            /// Holds a STATUS value as an int.
            /// </summary>
            public int status;
            public int oppID;
            public string username;
            public int userlevel;
            public int avatarId;
            public int vipPoints;
            public int endTime;
            public savedOpponent opponent;
            public savedPlayer player;
        }

        /// <summary>
        /// Everything in the PvpDB asset, loaded as one object.
        /// </summary>
        [System.Serializable]
        private class PvpData
        {
            public List<pvpTier> tiers;
            public List<pvpTournyReward> tournamentRewards;
            public int[] placementMatchKeys;
            public List<pvpOppData> fakeOpponents;
        }

        private static PvpData s_Data = null;

        public static void Reset()
        {
            s_Data = null;
        }

        public static void init()
        {
            TextAsset jsonData = DBFileHelper.TestLoadFromAB("PvpDB");
            ObjectSerializer<PvpData> serializer = new ObjectSerializer<PvpData>();
            s_Data = serializer.GetSerializedObjectFromTextAsset(jsonData);
        }

        /// <summary>
        /// Lazy loader used by every lookup below; Reset followed by any lookup reloads the asset.
        /// </summary>
        private static PvpData Data
        {
            get
            {
                if (s_Data == null)
                    init();
                return s_Data;
            }
        }

        // The keys a player earns, one a placement match, before his first real opponents.
        public static int[] s_PlacementMatchkeys
        {
            // An empty array when the asset has no placement keys, so callers can read Length
            // without a null check.
            get { return Data.placementMatchKeys ?? new int[0]; }
        }

        public static pvpTier GetPVPTier(int tier)
        {
            // The first tier with that ID, or null. The string getters below turn null into an
            // empty string.
            return Data.tiers.Find(t => t.ID == tier);
        }

        public static pvpTier GetPVPTierByTrophyCount(int trophies)
        {
            // Both bounds are inclusive. When ranges overlap, the first tier in asset order wins;
            // a count outside every range gives null.
            foreach (pvpTier tier in Data.tiers)
            {
                if (trophies >= tier.minTrophy && trophies <= tier.maxTrophy)
                {
                    return tier;
                }
            }

            return null;
        }

        public static string GetLeagueAccountBadge(int tier)
        {
            pvpTier data = GetPVPTier(tier);
            return data != null ? data.badge : string.Empty;
        }

        public static string GetLeagueAccountBanner(int tier)
        {
            pvpTier data = GetPVPTier(tier);
            return data != null ? data.banner : string.Empty;
        }

        public static string GetLeagueAccountIcon(int tier)
        {
            pvpTier data = GetPVPTier(tier);
            return data != null ? data.icon : string.Empty;
        }

        public static string GetLeagueChest(int tier)
        {
            pvpTier data = GetPVPTier(tier);
            return data != null ? data.chest : string.Empty;
        }

        public static string GetSmallLeagueChest(int tier)
        {
            pvpTier data = GetPVPTier(tier);
            return data != null ? data.smallChest : string.Empty;
        }

        public static List<pvpTournyReward> GetTournamentRewards(int tier)
        {
            // FindAll returns a new list, so the sort below leaves the stored rewards in their
            // order; the result runs by ascending rankMin.
            List<pvpTournyReward> rewards = Data.tournamentRewards.FindAll(reward => reward.tier == tier);
            rewards.Sort((x, y) => x.rankMin.CompareTo(y.rankMin));
            return rewards;
        }

        // Progress towards the next kills chest of the league: the kills made since the last
        // chest (Key) out of the kills between the two chests (Value).
        public static KeyValuePair<int, int> GetNextWinsRewardsValues(int kills, int tier)
        {
            // The walk assumes chests come in rising kills order. Example: chests at 5, 12 and 20
            // with 8 kills: 5 is passed, so previous becomes 5; 12 is more than 8, giving (3, 7).
            // At or beyond the last chest, 25 kills give (5, 5), a full bar, and exactly 20 gives
            // (0, 1), because Max keeps the total at 1 or more.
            int previous = 0;
            foreach (GSPVPKillsReward chest in GSPVPKillsReward.ChestsByLeague(tier))
            {
                if (chest.kills > kills)
                {
                    return new KeyValuePair<int, int>(kills - previous, chest.kills - previous);
                }

                previous = chest.kills;
            }

            return new KeyValuePair<int, int>(kills - previous, Mathf.Max(1, kills - previous));
        }

        // During the placement matches the player meets the prepared opponent of that match.
        public static void ReplaceEnemiesWithFakes(ref pvpOppData[] opponents, int numRealMatchesPlayed)
        {
            List<pvpOppData> fakes = Data.fakeOpponents;
            // Only counts from 0 to fakes.Count - 1 get a fake. Any other count, or an asset with
            // no fakes, leaves the opponents array as given. With 3 fakes, matches 0, 1 and 2 meet
            // fakes[0], fakes[1] and fakes[2].
            if (fakes == null || numRealMatchesPlayed < 0 || numRealMatchesPlayed >= fakes.Count)
            {
                return;
            }

            // The whole array is replaced by a one-element array, which is why the parameter is
            // passed by ref.
            opponents = new pvpOppData[] { fakes[numRealMatchesPlayed] };
        }
    }
}
