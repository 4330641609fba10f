// The game server's campaign messages (stand-in): a battle of the map started (its stamina spent), the
// quick loot of a battle won before (for quick-loot stamina) and a token stolen in such a battle; a raid's
// titan battle is started by the raid's handler (GameMessages.Events.cs). The
// battle's end is battle.battleOver in GameMessages.cs (a win's rewards from the battle's reward data,
// nothing for a loss). Stamina (type 1: PvE, type 2: quick loot) is the account level's maximum of
// bindata/AccountLevelDB less what is used, which regenerates at the Properties' rate by the server's clock.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class GameMessages
    {
        const int PveStamina = 1;
        const int StaminaItemCategory = 91; // ItemCategory.staminaItem
        const int QuickLootStamina = 2;

        // A battle of bindata/BattleDB: open once the player holds its needKey, with heroes he owns and
        // the battle's staminaCost; the answer carries the key its end is sent with and the stamina left.
        [Message("battle.battleStart")]
        JObject CampaignBattleStart(JObject msg)
        {
            int battleID = (int)msg["battleID"];
            JToken battle = FindBattle(battleID);
            if (battle == null)
            {
                return Fail("unknown battle " + battleID);
            }
            // A raid's titan battle is the raid's (GameMessages.Events.cs): its ticket, not stamina.
            string raidID = RaidOfBattle(battleID);
            if (raidID != null)
            {
                return RaidBattleStart(msg, raidID);
            }
            int needKey = (int?)battle["needKey"] ?? 0;
            if (needKey > 0 && !P.keys.ContainsKey(needKey))
            {
                return Fail("battle " + battleID + " is locked");
            }
            int[] unitIDs = msg["unitIDs"]?.ToObject<int[]>() ?? new int[0];
            if (unitIDs.Length == 0 || unitIDs.Any(u => !P.units.ContainsKey(u)))
            {
                return Fail("no heroes of the player's in the team");
            }
            if (!SpendStamina(PveStamina, (int?)battle["staminaCost"] ?? 0))
            {
                return Fail("not enough stamina for battle " + battleID);
            }
            P.battleOverKey = Guid.NewGuid().ToString("N");
            P.battleID = battleID;
            var answer = Ok();
            answer["battleOverKey"] = P.battleOverKey;
            answer["stamina"] = (int)Stamina(PveStamina);
            return answer;
        }

        // A battle the player has won gives its loot again (currency, items, experience; no first-win
        // drops, no key) for its quickLootCost of quick-loot stamina.
        [Message("battle.quickLoot")]
        JObject CampaignQuickLoot(JObject msg)
        {
            int battleID = (int)msg["battleID"];
            JToken battle = FindBattle(battleID);
            int winKey = battle == null ? 0 : (int?)battle["winKey"] ?? 0;
            if (battle == null || winKey <= 0 || !P.keys.ContainsKey(winKey))
            {
                return Fail("battle " + battleID + " not won yet");
            }
            if (!SpendStamina(QuickLootStamina, (int?)battle["quickLootCost"] ?? 0))
            {
                return Fail("not enough quick-loot stamina for battle " + battleID);
            }
            JObject answer = BattleRewards(battle, Ok(), false);
            answer["quickLootStamina"] = (int)Stamina(QuickLootStamina);
            KeepQuickLoot(answer);
            return answer;
        }

        // A hero's steal in the battle under way takes one token of the targeted enemy's hero
        // (gsbindata/BattleEnemy's enemyID, a Character row) at the steal rules' chance (server/dungeons.json),
        // up to their daily limit by rarity. A limit reached (errorCode 1) or a hero with no tokens to steal
        // (errorCode 2) is told in a successful answer, as StealTokenEffect reads it.
        [Message("battle.stealTokenPVE")]
        JObject StealTokenPve(JObject msg)
        {
            if (P.battleOverKey == null || (string)msg["battleOverKey"] != P.battleOverKey)
            {
                return Fail("no battle started");
            }
            if (!P.units.ContainsKey((int?)msg["attackerUnitID"] ?? 0))
            {
                return Fail("hero not owned");
            }
            JToken enemy = Table("BattleEnemy")[(string)msg["battleEnemyID"] ?? ""];
            if (enemy == null || (int)enemy["battleID"] != P.battleID)
            {
                return Fail("no enemy " + msg["battleEnemyID"] + " in battle " + P.battleID);
            }
            JToken hero = Table("Character")[(string)enemy["enemyID"] ?? ""] ?? CharacterByClass((int)enemy["classID"]);
            long today = PlayerStore.Now() / Day;
            if (P.stealTokenDay != today)
            {
                P.stealTokenDay = today;
                P.stealTokenCounts = new int[0];
            }
            int[] limits = Rules["stealToken"]?["dailyLimitByRarity"]?.ToObject<int[]>() ?? new int[0];
            int rarity = (int?)hero?["rarity"] ?? 0;
            int tokenItem = (int?)hero?["tokenItemID"] ?? 0;
            var answer = Ok();
            answer["stealTokenResult"] = false;
            if (tokenItem <= 0 || rarity < 0 || rarity >= limits.Length || limits[rarity] <= 0)
            {
                answer["error"] = "no tokens to steal from this enemy";
                answer["errorCode"] = 2;
                return answer;
            }
            if (P.stealTokenCounts.Length < limits.Length)
            {
                Array.Resize(ref P.stealTokenCounts, limits.Length);
            }
            answer["stealTokenCounts"] = JArray.FromObject(P.stealTokenCounts);
            if (P.stealTokenCounts[rarity] >= limits[rarity])
            {
                answer["error"] = "steal limit reached";
                answer["errorCode"] = 1;
                return answer;
            }
            var itemsAdded = new System.Collections.Generic.Dictionary<int, int>();
            if (random.NextDouble() < ((double?)Rules["stealToken"]?["chance"] ?? 0))
            {
                P.stealTokenCounts[rarity]++;
                ChangeItem(tokenItem, 1, itemsAdded);
                answer["stealTokenResult"] = true;
                answer["stealTokenCounts"] = JArray.FromObject(P.stealTokenCounts);
            }
            return WithRewards(answer, itemsAdded, new JObject());
        }

        // ---- stamina

        double Stamina(int type)
        {
            var (max, regen) = StaminaRule(type);
            StaminaRecord used = StaminaOf(type);
            return Math.Max(0, Math.Min(max, max - used.amountUsed + used.elapsedTime * regen));
        }

        // Takes the cost from what the player has now; what is left is kept as whole points used, its
        // fraction as time already regenerated.
        bool SpendStamina(int type, int cost)
        {
            double left = Stamina(type) - cost;
            if (left < 0)
            {
                return false;
            }
            var (max, regen) = StaminaRule(type);
            StaminaRecord used = StaminaOf(type);
            used.amountUsed = max - (int)Math.Floor(left);
            used.usedAt = PlayerStore.Now() - (regen > 0 ? (long)((left - Math.Floor(left)) / regen) : 0);
            return true;
        }

        // The player's maximum at his account level and the regeneration per second.
        (int max, double regen) StaminaRule(int type)
        {
            JToken level = ((Store.ReadData(Bundles + "bindata/AccountLevelDB.json") as JObject) ?? new JObject())[AccountLevel(P).ToString()];
            return type == PveStamina
                ? ((int?)level?["maxStamPVE"] ?? 0, PropertyNumber("stamina regeneration per second"))
                : ((int?)level?["maxStamQuickLoot"] ?? 0, PropertyNumber("quick loot stamina regeneration per second"));
        }

        // A stamina item (ItemCategory.staminaItem, the out-of-stamina menu's refill) is not kept: it fills the PvE
        // stamina by its val0 at once.
        bool GiveStaminaItem(int itemID, int count)
        {
            JToken item = ((Store.ReadData(Bundles + "gsbindata/Item.json") as JObject) ?? new JObject())[itemID.ToString()];
            if ((int?)item?["category"] != StaminaItemCategory)
            {
                return false;
            }
            return SpendStamina(PveStamina, -((int?)item["val0"] ?? 0) * count);
        }

        StaminaRecord StaminaOf(int type)
        {
            if (!P.stamina.TryGetValue(type, out StaminaRecord used))
            {
                P.stamina[type] = used = new StaminaRecord { staminaType = type };
            }
            return used;
        }
    }
}
