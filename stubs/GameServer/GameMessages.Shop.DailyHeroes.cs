// The game server's daily hero deals (stand-in): the shop's deals tab offers three of the player's
// heroes a UTC day (the owned classes in turn, from the day's number), each hero's token for coins,
// up to its rarity's daily limit (gsbindata StoreHeroRarityDayLimit); the price rises with each one
// bought, as the game's RarityRate.Cost reads the Properties <Rarity>TokenCostBase/Max/Exp.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Player
    {
        // The day's tokens bought by hero class, and the UTC day they count for.
        public long dailyShopHeroDay;
        public Dictionary<int, int> dailyShopHeroBought = new Dictionary<int, int>();
    }

    public partial class GameMessages
    {
        // The unlock levels of the deals' three slots, as menu_Shop.SetupHeroDeals sets them.
        static readonly int[] DailyHeroUnlockLevels = { 0, 5, 8 };

        static readonly Dictionary<int, string> RarityNames = new Dictionary<int, string>
        {
            { 1, "Common" }, { 2, "Uncommon" }, { 3, "Rare" }, { 4, "Epic" }, { 5, "Legendary" },
        };

        static int[] DailyShopHeroClasses(Player p)
        {
            int[] owned = p.units.Values.Select(u => u.classID).Distinct().OrderBy(c => c).ToArray();
            long day = DayNumber();
            return owned.Length == 0 ? new int[0] : Enumerable.Range(0, 3).Select(i => owned[(int)((day + i) % owned.Length)]).ToArray();
        }

        // userData.dailyShopHero of the login and the purchase's answer.
        static JObject DailyShopHeroJson(Player p)
        {
            int[] classes = DailyShopHeroClasses(p);
            if (classes.Length == 0)
            {
                return null;
            }
            if (p.dailyShopHeroDay != DayNumber())
            {
                p.dailyShopHeroDay = DayNumber();
                p.dailyShopHeroBought.Clear();
            }
            return new JObject
            {
                ["classID1"] = classes[0],
                ["classID2"] = classes[1],
                ["classID3"] = classes[2],
                ["resetTS"] = (DayNumber() + 1) * DaySeconds,
                ["bought"] = JObject.FromObject(p.dailyShopHeroBought),
            };
        }

        [Message("store.buyDailyHero")]
        JObject BuyDailyHero(JObject msg)
        {
            int classID = (int)msg["classID"];
            JObject deals = DailyShopHeroJson(P);
            int slot = Array.IndexOf(DailyShopHeroClasses(P), classID);
            if (deals == null || slot < 0)
            {
                return Fail("hero " + classID + " is not in today's deals");
            }
            if (AccountLevel(P) < DailyHeroUnlockLevels[slot])
            {
                return Fail("the deal of hero " + classID + " unlocks at level " + DailyHeroUnlockLevels[slot]);
            }
            JToken character = CharacterByClass(classID);
            int rarity = (int?)character?["rarity"] ?? 0;
            JToken limit = ShopData("StoreHeroRarityDayLimit").Properties().Select(l => l.Value).FirstOrDefault(l => (int)l["rarityID"] == rarity);
            if (limit == null || !RarityNames.TryGetValue(rarity, out string rarityName))
            {
                return Fail("no daily limit for rarity " + rarity);
            }
            int maxQ = (int)limit["maxQ"];
            int bought = P.dailyShopHeroBought.TryGetValue(classID, out int b) ? b : 0;
            if (bought >= maxQ)
            {
                return Fail("today's tokens of hero " + classID + " are sold out");
            }
            double costBase = PropertyNumber(rarityName + "TokenCostBase");
            double costMax = PropertyNumber(rarityName + "TokenCostMax");
            double expPct = Math.Pow(bought / (double)(maxQ - 1), PropertyNumber(rarityName + "TokenCostExp"));
            long cost = (long)(expPct * (costMax - costBase) + costBase);
            long coins = P.currency.TryGetValue(2, out long c) ? c : 0;
            if (coins < cost)
            {
                return Fail("not enough coins");
            }
            P.currency[2] = coins - cost;
            P.dailyShopHeroBought[classID] = bought + 1;
            int token = (int)character["tokenItemID"];
            P.items[token] = (P.items.TryGetValue(token, out int have) ? have : 0) + 1;
            JObject answer = WithRewards(Ok(), new Dictionary<int, int> { { token, 1 } }, new JObject());
            answer["dailyShopHero"] = DailyShopHeroJson(P);
            return answer;
        }
    }
}
