// The game server's summoning messages (stand-in): the hero summoner's keys (village.summon), the
// free key's daily reset (village.doResetableAction, village.checkTimedKey) and the rewards portal
// (portal.getInfo / refresh / summon), answered from the kept player and the game data the game reads.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    // A player's rewards portal: the reward on each tile, the pulls left to the epic reward and when
    // the tiles are rolled again.
    public class PortalRecord
    {
        public string[] rewardIDs = new string[0];
        public int epicCountdown;
        public long resetAt;
    }

    public partial class Player
    {
        public long freeKeyPeriod;
        public Dictionary<string, PortalRecord> portals = new Dictionary<string, PortalRecord>();
    }

    public partial class GameMessages
    {
        JObject Table(string dataSet)
        {
            return (Store.ReadData(Bundles + "gsbindata/" + dataSet + ".json") as JObject) ?? new JObject();
        }

        // ---- the hero summoner: a key of gsbindata/SummonKey spends its key item and draws a rarity by
        // the key's chances, then a hero of that rarity from the key's summon group (gsbindata/SummonGroup;
        // a row with owningCondition 1 only for a player who holds that hero); any hero of the group when
        // none has the drawn rarity. A hero the player holds comes as the group row's heroPiecesMin of
        // the hero's tokens (told first in itemsAdded, as the summoner reads the first entry).

        static readonly string[] KeyChances = { "commonChance", "rareChance", "veryRareChance", "epicChance", "legendaryChance" };

        [Message("village.summon")]
        JObject SummonWithKey(JObject msg)
        {
            string keyID = (string)msg["summonKeyID"];
            int quantity = (int?)msg["q"] ?? 1;
            JToken key = Table("SummonKey")[keyID ?? ""];
            if (key == null || quantity < 1)
            {
                return Fail("unknown summon key " + keyID);
            }
            int keyItem = (int)key["itemID"];
            if (!P.items.TryGetValue(keyItem, out int have) || have < quantity)
            {
                return Fail("not enough of " + keyItem);
            }
            JObject characters = Table("Character");
            var pool = Table("SummonGroup").Properties().Select(p => p.Value)
                .Where(g => (string)g["summonGroupID"] == (string)key["summonGroupID"] && characters[(string)g["characterID"]] != null)
                .Where(g => (int?)g["owningCondition"] != 1 || Holds((int)characters[(string)g["characterID"]]["classID"]))
                .ToList();
            if (pool.Count == 0)
            {
                return Fail("summon key " + keyID + " has no heroes");
            }

            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            for (int n = 0; n < quantity; n++)
            {
                int rarity = DrawRarity(key);
                var ofRarity = pool.Where(g => (int?)characters[(string)g["characterID"]]["rarity"] == rarity).ToList();
                JToken row = (ofRarity.Count > 0 ? ofRarity : pool)[random.Next(ofRarity.Count > 0 ? ofRarity.Count : pool.Count)];
                JToken hero = characters[(string)row["characterID"]];
                if (Holds((int)hero["classID"]) || unitsAdded.Properties().Any(u => (int)u.Value["classID"] == (int)hero["classID"]))
                {
                    ChangeItem((int)hero["tokenItemID"], (int?)row["heroPiecesMin"] ?? 0, itemsAdded);
                }
                else
                {
                    AddHero(unitsAdded, (int)hero["classID"]);
                }
            }
            ChangeItem(keyItem, -quantity, itemsAdded);
            var answer = Ok();
            answer["unitsAdded"] = unitsAdded;
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            return answer;
        }

        bool Holds(int classID)
        {
            return P.units.Values.Any(u => u.classID == classID);
        }

        int DrawRarity(JToken key)
        {
            double roll = random.NextDouble() * KeyChances.Sum(c => (double?)key[c] ?? 0);
            for (int r = 0; r < KeyChances.Length; r++)
            {
                roll -= (double?)key[KeyChances[r]] ?? 0;
                if (roll < 0)
                {
                    return r + 1;
                }
            }
            return KeyChances.Length;
        }

        // ---- the free summon key: once each period of the "timed key period seconds" property, the
        // free key (ResetTimerManager.DAILY_SUMMON_KEY_ID, when the data has a summon key for it) is
        // given to a player who holds none.

        [Message("village.doResetableAction")]
        JObject DoResetableAction(JObject msg)
        {
            if ((int?)msg["resetActionType"] != (int)ResetTimerManager.ResetType.freeSummon)
            {
                return Fail("unknown resetable action " + msg["resetActionType"]);
            }
            return GiveFreeKey();
        }

        [Message("village.checkTimedKey")]
        JObject CheckTimedKey(JObject msg)
        {
            return GiveFreeKey();
        }

        JObject GiveFreeKey()
        {
            var answer = Ok();
            long period = long.TryParse(Property("timed key period seconds"), out long p) && p > 0 ? p : Day;
            long now = PlayerStore.Now() / period;
            int freeKey = ResetTimerManager.DAILY_SUMMON_KEY_ID;
            bool keyInData = Table("SummonKey").Properties().Any(p => (int?)p.Value["itemID"] == freeKey);
            if (keyInData && P.freeKeyPeriod < now && (!P.items.TryGetValue(freeKey, out int have) || have < 1))
            {
                P.freeKeyPeriod = now;
                var itemsAdded = new Dictionary<int, int>();
                ChangeItem(freeKey, 1, itemsAdded);
                answer["itemsAdded"] = ItemsAdded(itemsAdded);
            }
            return answer;
        }

        // ---- the rewards portal (gsbindata/Portal: "reward portal", and "vm reward portal" for VIPs with
        // the elite portal benefit): each tile (gsbindata/PortalSlot by index) holds a reward of its slot
        // (gsbindata/PortalItem by spawnWeight, for the player's level), a gsbindata/ItemMultipurpose row.
        // The tiles are rolled again every autoRefreshPeriod, or at once for refreshCrownCost crowns. A pull
        // costs pullCost of the portal's currency item (multiPullAmount pulls for a multi-pull) and gives
        // the reward of a tile drawn by its weight (multiPullWeight for a multi-pull); every pullsToEpic-th
        // pull gives a tile of the highest tier.

        static readonly string[] PortalIDs = { "reward portal", "vm reward portal" };

        [Message("portal.getInfo")]
        JObject PortalGetInfo(JObject msg)
        {
            var answer = Ok();
            for (int vm = 0; vm < PortalIDs.Length; vm++)
            {
                if (Table("Portal")[PortalIDs[vm]] != null)
                {
                    answer[vm == 0 ? "portalGacha" : "portalGachaVM"] = PortalAnswer(PortalIDs[vm]);
                }
            }
            return answer;
        }

        [Message("portal.refresh")]
        JObject PortalRefresh(JObject msg)
        {
            bool vm = (bool?)msg["vip"] ?? false;
            JToken portal = Table("Portal")[PortalIDs[vm ? 1 : 0]];
            if (portal == null)
            {
                return Fail("no portal " + PortalIDs[vm ? 1 : 0]);
            }
            int cost = Math.Max(0, (int?)portal["refreshCrownCost"] ?? 0);
            long crowns = P.currency.TryGetValue(1, out long c) ? c : 0;
            if (crowns < cost)
            {
                return Fail("not enough crowns");
            }
            P.currency[1] = crowns - cost;
            RollPortal(PortalIDs[vm ? 1 : 0], Portal(PortalIDs[vm ? 1 : 0]));
            var answer = Ok();
            answer["currency"] = JObject.FromObject(P.currency);
            answer[vm ? "portalGachaVM" : "portalGacha"] = PortalAnswer(PortalIDs[vm ? 1 : 0]);
            return answer;
        }

        [Message("portal.summon")]
        JObject PortalSummon(JObject msg)
        {
            bool vm = (bool?)msg["vip"] ?? false;
            string portalID = PortalIDs[vm ? 1 : 0];
            JToken portal = Table("Portal")[portalID];
            if (portal == null)
            {
                return Fail("no portal " + portalID);
            }
            bool multi = (bool?)msg["multiPull"] ?? false;
            int pulls = multi ? Math.Max(1, (int?)portal["multiPullAmount"] ?? 1) : 1;
            JToken token = Table("Item").Properties().Select(p => p.Value).FirstOrDefault(i => (string)i["name_id"] == (string)portal["currencyItemNameID"]);
            int tokenItem = token == null ? 0 : (int)token["id"];
            int cost = Math.Max(0, (int?)portal["pullCost"] ?? 1) * pulls;
            if (token == null || !P.items.TryGetValue(tokenItem, out int have) || have < cost)
            {
                return Fail("not enough portal tokens");
            }
            PortalRecord record = Portal(portalID);
            var slots = Table("PortalSlot").Properties().Select(p => p.Value).Where(s => (string)s["portalID"] == portalID).ToList();
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            ChangeItem(tokenItem, -cost, itemsAdded);
            var rewards = new JArray();
            for (int n = 0; n < pulls; n++)
            {
                record.epicCountdown--;
                var from = slots.Where(s => (int)s["index"] < record.rewardIDs.Length && !string.IsNullOrEmpty(record.rewardIDs[(int)s["index"]])).ToList();
                if (record.epicCountdown <= 0 && from.Count > 0)
                {
                    int top = from.Max(s => (int)s["slotTier"]);
                    from = from.Where(s => (int)s["slotTier"] == top).ToList();
                    record.epicCountdown = Math.Max(1, (int?)portal["pullsToEpic"] ?? 1);
                }
                JToken slot = Weighted(from, s => (int?)s[multi ? "multiPullWeight" : "weight"] ?? 0);
                if (slot == null)
                {
                    return Fail("portal " + portalID + " has no rewards");
                }
                string rewardID = record.rewardIDs[(int)slot["index"]];
                rewards.Add(rewardID);
                GiveMultipurpose(rewardID, itemsAdded, unitsAdded);
            }
            var answer = Ok();
            answer[vm ? "portalGachaSummonVM" : "portalGachaSummon"] = new JObject { ["rewardIDs"] = rewards, ["epicCountdown"] = record.epicCountdown };
            answer[vm ? "portalGachaVM" : "portalGacha"] = PortalAnswer(portalID);
            return WithRewards(answer, itemsAdded, unitsAdded);
        }

        PortalRecord Portal(string portalID)
        {
            if (!P.portals.TryGetValue(portalID, out PortalRecord record))
            {
                P.portals[portalID] = record = new PortalRecord();
            }
            JToken portal = Table("Portal")[portalID];
            long period = Math.Max(1, (long?)portal["autoRefreshPeriod"] ?? Day);
            if (PlayerStore.Now() >= record.resetAt)
            {
                RollPortal(portalID, record);
                record.epicCountdown = record.epicCountdown > 0 ? record.epicCountdown : Math.Max(1, (int?)portal["pullsToEpic"] ?? 1);
                record.resetAt = (PlayerStore.Now() / period + 1) * period;
            }
            return record;
        }

        JObject PortalAnswer(string portalID)
        {
            PortalRecord record = Portal(portalID);
            return new JObject
            {
                ["rewardIDs"] = new JArray(record.rewardIDs),
                ["epicCountdown"] = record.epicCountdown,
                ["remainingSecs"] = record.resetAt - PlayerStore.Now(),
            };
        }

        void RollPortal(string portalID, PortalRecord record)
        {
            int level = AccountLevel(P);
            var slots = Table("PortalSlot").Properties().Select(p => p.Value).Where(s => (string)s["portalID"] == portalID).ToList();
            var items = Table("PortalItem").Properties().Select(p => p.Value)
                .Where(i => ((int?)i["minPlayerLv"] ?? -1) <= level && (((int?)i["maxPlayerLv"] ?? -1) < 0 || level <= (int)i["maxPlayerLv"])).ToList();
            record.rewardIDs = new string[slots.Count == 0 ? 0 : slots.Max(s => (int)s["index"]) + 1];
            foreach (JToken slot in slots)
            {
                JToken item = Weighted(items.Where(i => (string)i["slotID"] == (string)slot["slotID"]).ToList(), i => (int?)i["spawnWeight"] ?? 0);
                record.rewardIDs[(int)slot["index"]] = item == null ? string.Empty : (string)item["giveItemMpNameID"];
            }
        }

        JToken Weighted(List<JToken> rows, Func<JToken, int> weight)
        {
            int total = rows.Sum(r => Math.Max(0, weight(r)));
            if (total <= 0)
            {
                return null;
            }
            int roll = random.Next(total);
            foreach (JToken row in rows)
            {
                roll -= Math.Max(0, weight(row));
                if (roll < 0)
                {
                    return row;
                }
            }
            return null;
        }

        // A "give" row of gsbindata/ItemMultipurpose: min to max of its item (a hero item gives the hero)
        // or of its currency.
        void GiveMultipurpose(string mpID, Dictionary<int, int> itemsAdded, JObject unitsAdded)
        {
            JToken row = Table("ItemMultipurpose")[mpID ?? ""];
            if (row == null)
            {
                return;
            }
            int min = (int?)row["min"] ?? 1;
            int count = random.Next(min, Math.Max(min, (int?)row["max"] ?? min) + 1);
            int currency = (int?)row["currency_type"] ?? 0;
            if (IsCurrency(currency))
            {
                P.currency[currency] = (P.currency.TryGetValue(currency, out long c) ? c : 0) + count;
                return;
            }
            JToken item = Table("Item").Properties().Select(p => p.Value).FirstOrDefault(i => (string)i["name_id"] == (string)row["item_nameid"]);
            if (item == null)
            {
                return;
            }
            JToken hero = Table("Character").Properties().Select(p => p.Value).FirstOrDefault(h => (int?)h["itemID"] == (int)item["id"]);
            for (int n = 0; hero != null && n < count; n++)
            {
                AddHero(unitsAdded, (int)hero["classID"]);
            }
            if (hero == null)
            {
                ChangeItem((int)item["id"], count, itemsAdded);
            }
        }
    }
}
