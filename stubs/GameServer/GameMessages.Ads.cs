// The game server's rewarded-ad messages (stand-in): the ad units of gsbindata/AdUnit with the player's
// views (ads.getAdUnits), a view of a unit with its reward (ads.watchAd) and a view that gives the
// last quick loot's loot again (ads.doubleQuickLoot). A unit allows its adsPerPeriod views in each
// period of refreshPeriod seconds (86400: a day, from midnight UTC); the player's views are kept per
// unit, and a view past the limit is refused. A unit's reward: its rewardCrowns, rewardCoins and the
// give rows of its rewardItemMpNameID (gsbindata/ItemMultipurpose).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Player
    {
        // Ad unit id -> the views of the unit's current period and when the period ends (unix seconds).
        public Dictionary<string, AdViews> adViews = new Dictionary<string, AdViews>();
        // The loot of the player's last quick loot, until an ad doubles it.
        public JObject lastQuickLoot;
    }

    public class AdViews
    {
        public int watched;
        public long refresh;
    }

    public partial class GameMessages
    {
        [Message("ads.getAdUnits")]
        JObject AdsGetAdUnits(JObject msg)
        {
            var answer = Ok();
            var units = new JObject();
            foreach (JProperty unit in Data("AdUnit").Properties())
            {
                units[unit.Name] = AdUnitJson(unit.Name, AdPeriod(unit.Name, unit.Value));
            }
            answer["adUnits"] = units;
            return answer;
        }

        [Message("ads.watchAd")]
        JObject AdsWatchAd(JObject msg)
        {
            string unitID = (string)msg["adUnitID"] ?? "";
            if (!CountAdView(unitID, out JObject answer, out JToken unit))
            {
                return answer;
            }
            var curAdded = new JArray();
            var itemsAdded = new Dictionary<int, int>();
            GiveCurrency(1, (int?)unit["rewardCrowns"] ?? 0, curAdded);
            GiveCurrency(2, (int?)unit["rewardCoins"] ?? 0, curAdded);
            if (!string.IsNullOrEmpty((string)unit["rewardItemMpNameID"]))
            {
                GiveMultipurpose((string)unit["rewardItemMpNameID"], curAdded, itemsAdded);
            }
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            return WithRewards(answer, itemsAdded, new JObject());
        }

        // The last quick loot's currencies, items and heroes once more, once.
        [Message("ads.doubleQuickLoot")]
        JObject AdsDoubleQuickLoot(JObject msg)
        {
            JObject loot = P.lastQuickLoot;
            if (loot == null)
            {
                return Fail("no quick loot to double");
            }
            if (!CountAdView((string)msg["adUnitID"] ?? "", out JObject answer, out _))
            {
                return answer;
            }
            P.lastQuickLoot = null;
            var curAdded = new JArray();
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            foreach (JToken cur in loot["curAdded"] as JArray ?? new JArray())
            {
                GiveCurrency((int)cur["currencyType"], (int)cur["amount"], curAdded);
            }
            foreach (JToken item in loot["itemsAdded"] as JArray ?? new JArray())
            {
                ChangeItem((int)item["itemID"], (int)item["quantity"], itemsAdded);
            }
            foreach (JProperty unit in (loot["unitsAdded"] as JObject ?? new JObject()).Properties())
            {
                AddHero(unitsAdded, (int)unit.Value["classID"]);
            }
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            return WithRewards(answer, itemsAdded, unitsAdded);
        }

        // Kept by battle.quickLoot (GameMessages.Campaign.cs) for ads.doubleQuickLoot.
        void KeepQuickLoot(JObject answer)
        {
            P.lastQuickLoot = new JObject { ["curAdded"] = answer["curAdded"]?.DeepClone(), ["itemsAdded"] = answer["itemsAdded"]?.DeepClone(), ["unitsAdded"] = answer["unitsAdded"]?.DeepClone() };
        }

        // One view of a unit counted in its period; refused for an unknown unit or past the period's limit.
        // The answer carries the unit's views, as AdUnitManager reads them.
        bool CountAdView(string unitID, out JObject answer, out JToken unit)
        {
            unit = Data("AdUnit")[unitID];
            if (unit == null)
            {
                answer = Fail("no ad unit " + unitID);
                return false;
            }
            AdViews views = AdPeriod(unitID, unit);
            int limit = (int?)unit["adsPerPeriod"] ?? 0;
            if (views.watched >= limit)
            {
                answer = Fail("ad unit " + unitID + ": all " + limit + " views of the period watched");
                return false;
            }
            views.watched++;
            answer = Ok();
            answer["adUnits"] = new JObject { [unitID] = AdUnitJson(unitID, views) };
            return true;
        }

        // The player's views of the unit's current period (a new period counts from none).
        AdViews AdPeriod(string unitID, JToken unit)
        {
            long now = PlayerStore.Now();
            long period = System.Math.Max(1, (long?)unit["refreshPeriod"] ?? Day);
            if (!P.adViews.TryGetValue(unitID, out AdViews views) || views.refresh <= now)
            {
                views = new AdViews { watched = 0, refresh = (now / period + 1) * period };
                P.adViews[unitID] = views;
            }
            return views;
        }

        static JObject AdUnitJson(string unitID, AdViews views)
        {
            return new JObject { ["adUnitID"] = unitID, ["adsWatched"] = views.watched, ["refreshUnixTimestamp"] = views.refresh };
        }
    }
}
