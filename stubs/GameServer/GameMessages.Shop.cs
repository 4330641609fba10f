// The game server's shop messages (stand-in): store items bought with the game's currencies, in-app
// purchases (granted only for a receipt that the billing stand-in issued), the feature shops and their
// refreshes, coins bought with crowns, and VIP points and rewards. Everything is computed from the
// request, the kept player and the game data that the game reads (gsbindata StoreItems, IAP,
// IAPDataAndroid, Shop, ShopSlot, ShopItem, ItemMultipurpose, VipTier, VipReward, VipBenefit, GiftPackage,
// Properties; bindata CraftingDB_Requirements).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;

namespace GameServer
{
    public partial class Player
    {
        public int vipPoints;
        public bool vipCollectedFreePoints;
        public List<string> vipCollectedRewards = new List<string>();
        // The store transactions already granted (a receipt counts once).
        public List<string> iapTransactions = new List<string>();
        // Gift packages by id: when each was last bought.
        public Dictionary<string, long> giftPackages = new Dictionary<string, long>();
        // The daily store event items claimed, by id: the UTC day of the claim.
        public Dictionary<string, long> dailyStoreClaims = new Dictionary<string, long>();
        // The feature shops by id: their slots and when the next free refresh comes.
        public Dictionary<string, FeatureShopRecord> featureShops = new Dictionary<string, FeatureShopRecord>();
    }

    public class FeatureShopRecord
    {
        public long refreshUnixTimestamp;
        public List<FeatureShopSlotRecord> slots = new List<FeatureShopSlotRecord>();
    }

    public class FeatureShopSlotRecord
    {
        public int slotIndex;
        public string shopItemID;
        public int purchaseCount;
    }

    public partial class GameMessages
    {
        JObject ShopData(string set)
        {
            return (Store.ReadData(Bundles + "gsbindata/" + set + ".json") as JObject) ?? new JObject();
        }

        // ---- the store: items for currency (store.buyNonIAPItem), in-app purchases (store.buyIAP)

        // A store item sold for money (IAPID) is never given here, nor one above the player's VIP
        // level; the rest is the store's purchase (keys, limit, recipe costs and results).
        [Message("store.buyNonIAPItem")]
        JObject BuyNonIapItem(JObject msg)
        {
            string storeItemID = (string)msg["storeItemID"];
            JToken item = ShopData("StoreItems")[storeItemID ?? string.Empty];
            if (item != null && ((int?)item["IAPID"] ?? 0) > 0)
            {
                return Fail("store item " + storeItemID + " is an in-app purchase");
            }
            if (item != null && ((int?)item["vipLevelRequired"] ?? 0) > VipLevel(P.vipPoints))
            {
                return Fail("store item " + storeItemID + " needs a higher VIP level");
            }
            JObject answer = BuyStoreItem(msg);
            if ((bool)answer["success"])
            {
                answer["vipData"] = VipData();
                // The stamina after it (a refill fills it).
                answer["stamina"] = (int)Stamina(PveStamina);
            }
            return answer;
        }

        // A purchase the store completed: the receipt must be one the billing stand-in issued for
        // this product and transaction, and each transaction is granted once. The grant is the
        // product's store item recipe results, its VIP points and its gift package.
        [Message("store.buyIAP")]
        JObject BuyIap(JObject msg)
        {
            string productID = (string)msg["productID"];
            string transactionID = (string)msg["transactionID"];
            if (!StandInStoreReceipts.IsIssued((string)msg["receit"], productID, transactionID))
            {
                return Fail("receipt not issued by the store for " + productID);
            }
            if (P.iapTransactions.Contains(transactionID))
            {
                return Fail("transaction " + transactionID + " was already granted");
            }
            JProperty iap = ShopData("IAP").Properties()
                .FirstOrDefault(p => (string)p.Value["androidProductID"] == productID || (string)p.Value["iosProductID"] == productID);
            if (iap == null)
            {
                return Fail("unknown product " + productID);
            }
            int iapID = int.Parse(iap.Name);
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            foreach (JToken storeItem in ShopData("StoreItems").Properties().Select(p => p.Value).Where(s => (int?)s["IAPID"] == iapID))
            {
                GiveCraftResults(RecipeResults((int?)storeItem["craftingID"] ?? 0), itemsAdded, unitsAdded);
            }
            P.iapTransactions.Add(transactionID);
            P.vipPoints += (int?)iap.Value["vipPoints"] ?? 0;
            JObject answer = WithRewards(Ok(), itemsAdded, unitsAdded);
            JProperty package = ShopData("GiftPackage").Properties().FirstOrDefault(p => (int?)p.Value["iapID"] == iapID);
            if (package != null)
            {
                P.giftPackages[package.Name] = PlayerStore.Now();
                answer["giftPackageData"] = new JObject { ["giftPackages"] = JObject.FromObject(P.giftPackages), ["refreshMail"] = false };
            }
            answer["vipData"] = VipData();
            answer["shouldConsumeIAP"] = 1;
            answer["shouldDOIAPAnalytics"] = 1;
            return answer;
        }

        // The developer's purchase without payment is refused, as for any player.
        [Message("dev.buyIAP")]
        JObject DevBuyIap(JObject msg)
        {
            return Fail("dev.buyIAP is refused: in-app purchases go through the store");
        }

        // ---- coins bought with crowns (menu_OutOfCoins): the Properties rate "crowns per coin"

        [Message("village.purchaseCustomCoins")]
        JObject PurchaseCustomCoins(JObject msg)
        {
            int amount = (int)msg["amount"];
            int crowns = (int)Math.Ceiling(amount * PropertyNumber("crowns per coin"));
            long haveCrowns = P.currency.TryGetValue(1, out long c) ? c : 0;
            if (amount < 1 || crowns < 1)
            {
                return Fail("no coins to buy");
            }
            if (haveCrowns < crowns)
            {
                return Fail("not enough crowns");
            }
            P.currency[1] = haveCrowns - crowns;
            P.currency[2] = (P.currency.TryGetValue(2, out long coins) ? coins : 0) + amount;
            var answer = Ok();
            answer["currency"] = JObject.FromObject(P.currency);
            answer["curAdded"] = new JArray { new JObject { ["amount"] = amount, ["currencyType"] = 2 }, new JObject { ["amount"] = -crowns, ["currencyType"] = 1 } };
            return answer;
        }

        // A daily item of a store event (store.claimDailyStoreItem): its store item's purchase, once a UTC day.
        [Message("store.claimDailyStoreItem")]
        JObject ClaimDailyStoreItem(JObject msg)
        {
            string eventItemID = (string)msg["storeEventItemID"] ?? string.Empty;
            JToken eventItem = ShopData("StoreEventItem")[eventItemID];
            if (eventItem == null)
            {
                return Fail("unknown store event item " + eventItemID);
            }
            long day = PlayerStore.Now() / 86400;
            if (P.dailyStoreClaims.TryGetValue(eventItemID, out long claimed) && claimed == day)
            {
                return Fail("store event item " + eventItemID + " already claimed today");
            }
            JToken storeItem = ShopData("StoreItems")[(string)eventItem["storeItemID"] ?? string.Empty];
            JObject answer = DoCraft((int?)storeItem?["craftingID"] ?? 0, 1);
            if ((bool)answer["success"])
            {
                P.dailyStoreClaims[eventItemID] = day;
            }
            return answer;
        }

        // ---- feature shops (gsbindata Shop, ShopSlot, ShopItem): each slot holds one of its shop items,
        // drawn by weight; a free refresh once the shop's refresh period has passed (at once for a new
        // shop that allows one), a paid refresh for its crowns, coins or refresh items; a slot's item is
        // bought with the shop's currency item, up to its limit, and gives its multipurpose rows.

        [Message("shop.getShop")]
        JObject GetShop(JObject msg)
        {
            string shopID = (string)msg["shopID"] ?? string.Empty;
            JToken shop = ShopData("Shop")[shopID];
            if (shop == null)
            {
                return Fail("unknown shop " + shopID);
            }
            if (!P.featureShops.TryGetValue(shopID, out FeatureShopRecord record))
            {
                record = P.featureShops[shopID] = new FeatureShopRecord();
                RollShop(shopID, record);
                record.refreshUnixTimestamp = (int?)shop["allowFreeRefresh"] == 1 ? PlayerStore.Now() : PlayerStore.Now() + ((int?)shop["refreshPeriod"] ?? 0);
            }
            else if ((int?)shop["allowFreeRefresh"] != 1 && PlayerStore.Now() >= record.refreshUnixTimestamp)
            {
                // A shop without free refreshes gets new items when its period has passed.
                RollShop(shopID, record);
                record.refreshUnixTimestamp = PlayerStore.Now() + ((int?)shop["refreshPeriod"] ?? 0);
            }
            return WithShop(Ok(), shopID);
        }

        [Message("shop.freeRefresh")]
        JObject FreeShopRefresh(JObject msg)
        {
            string shopID = (string)msg["shopID"] ?? string.Empty;
            JToken shop = ShopData("Shop")[shopID];
            if (shop == null || !P.featureShops.TryGetValue(shopID, out FeatureShopRecord record))
            {
                return Fail("unknown shop " + shopID);
            }
            if ((int?)shop["allowFreeRefresh"] != 1 || PlayerStore.Now() < record.refreshUnixTimestamp)
            {
                return Fail("no free refresh of " + shopID + " yet");
            }
            RollShop(shopID, record);
            record.refreshUnixTimestamp = PlayerStore.Now() + ((int?)shop["refreshPeriod"] ?? 0);
            return WithShop(Ok(), shopID);
        }

        [Message("shop.purchaseRefresh")]
        JObject PurchaseShopRefresh(JObject msg)
        {
            string shopID = (string)msg["shopID"] ?? string.Empty;
            JToken shop = ShopData("Shop")[shopID];
            if (shop == null || !P.featureShops.TryGetValue(shopID, out FeatureShopRecord record))
            {
                return Fail("unknown shop " + shopID);
            }
            int crowns = (int?)shop["refreshCrownCost"] ?? 0;
            int coins = (int?)shop["refreshCoinCost"] ?? 0;
            int itemCost = (int?)shop["refreshItemCost"] ?? 0;
            int refreshItem = ShopItemIDByNameID((string)shop["refreshItemNameID"]);
            if ((crowns > 0 && CurrencyOf(1) < crowns) || (coins > 0 && CurrencyOf(2) < coins)
                || (itemCost > 0 && (refreshItem == 0 || !P.items.TryGetValue(refreshItem, out int have) || have < itemCost)))
            {
                return Fail("not enough to refresh " + shopID);
            }
            P.currency[1] = CurrencyOf(1) - Math.Max(0, crowns);
            P.currency[2] = CurrencyOf(2) - Math.Max(0, coins);
            var itemsAdded = new Dictionary<int, int>();
            if (itemCost > 0)
            {
                ChangeItem(refreshItem, -itemCost, itemsAdded);
            }
            RollShop(shopID, record);
            return WithShop(WithRewards(Ok(), itemsAdded, new JObject()), shopID);
        }

        [Message("shop.purchaseItem")]
        JObject PurchaseShopItem(JObject msg)
        {
            string shopItemID = (string)msg["shopItemID"] ?? string.Empty;
            JToken item = ShopData("ShopItem")[shopItemID];
            string shopID = (string)item?["shopID"] ?? string.Empty;
            FeatureShopSlotRecord slot = P.featureShops.TryGetValue(shopID, out FeatureShopRecord record)
                ? record.slots.FirstOrDefault(s => s.shopItemID == shopItemID) : null;
            if (item == null || slot == null)
            {
                return Fail("shop item " + shopItemID + " is not offered");
            }
            if (slot.purchaseCount >= ((int?)item["limit"] ?? 0))
            {
                return Fail("shop item " + shopItemID + " sold out");
            }
            int currencyItem = ShopItemIDByNameID((string)ShopData("Shop")[shopID]?["currencyItemNameID"]);
            int cost = (int?)item["shopCurrencyCost"] ?? 0;
            if (cost > 0 && (currencyItem == 0 || !P.items.TryGetValue(currencyItem, out int have) || have < cost))
            {
                return Fail("not enough of " + currencyItem);
            }
            var itemsAdded = new Dictionary<int, int>();
            var curAdded = new JArray();
            if (cost > 0)
            {
                ChangeItem(currencyItem, -cost, itemsAdded);
            }
            ShopGiveMultipurpose((string)item["giveItemMpNameID"], itemsAdded, curAdded);
            slot.purchaseCount++;
            if ((int?)ShopData("Shop")[shopID]?["autoRefreshOnBuyout"] == 1
                && record.slots.All(s => s.purchaseCount >= ((int?)ShopData("ShopItem")[s.shopItemID]?["limit"] ?? 0)))
            {
                RollShop(shopID, record);
            }
            JObject answer = WithShop(WithRewards(Ok(), itemsAdded, new JObject()), shopID);
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            return answer;
        }

        // Every slot of the shop gets one of its slot's items, drawn by their weights; purchases start over.
        void RollShop(string shopID, FeatureShopRecord record)
        {
            record.slots.Clear();
            var items = ShopData("ShopItem").Properties().Where(p => (string)p.Value["shopID"] == shopID).ToList();
            foreach (JToken slot in ShopData("ShopSlot").Properties().Select(p => p.Value)
                .Where(s => (string)s["shopID"] == shopID).OrderBy(s => (int?)s["index"] ?? 0))
            {
                var choices = items.Where(p => (string)p.Value["slotID"] == (string)slot["slotID"]).ToList();
                int total = choices.Sum(p => Math.Max(0, (int?)p.Value["weight"] ?? 0));
                if (total <= 0)
                {
                    continue;
                }
                int roll = random.Next(total);
                JProperty chosen = choices.First(p => (roll -= Math.Max(0, (int?)p.Value["weight"] ?? 0)) < 0);
                record.slots.Add(new FeatureShopSlotRecord { slotIndex = (int?)slot["index"] ?? 0, shopItemID = chosen.Name });
            }
        }

        JObject WithShop(JObject answer, string shopID)
        {
            FeatureShopRecord record = P.featureShops[shopID];
            answer["shopData"] = new JObject
            {
                [shopID] = new JObject
                {
                    ["shopID"] = shopID,
                    ["refreshUnixTimestamp"] = record.refreshUnixTimestamp,
                    ["slots"] = new JArray(record.slots.Select(s => new JObject { ["slotIndex"] = s.slotIndex, ["shopItemID"] = s.shopItemID, ["purchaseCount"] = s.purchaseCount })),
                },
            };
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        // The give rows of a multipurpose name (gsbindata ItemMultipurpose): a currency or an item, min to max.
        void ShopGiveMultipurpose(string nameID, Dictionary<int, int> itemsAdded, JArray curAdded)
        {
            foreach (JToken row in ShopData("ItemMultipurpose").Properties().Select(p => p.Value)
                .Where(r => (string)r["name_id"] == nameID && (int?)r["action_type"] == 2))
            {
                int min = (int?)row["min"] ?? 1;
                int count = random.Next(min, Math.Max(min, (int?)row["max"] ?? min) + 1);
                int currency = (int?)row["currency_type"] ?? 0;
                if (IsCurrency(currency))
                {
                    P.currency[currency] = CurrencyOf(currency) + count;
                    curAdded.Add(new JObject { ["amount"] = count, ["currencyType"] = currency });
                }
                else if (ShopItemIDByNameID((string)row["item_nameid"]) is int itemID && itemID != 0)
                {
                    ChangeItem(itemID, count, itemsAdded);
                }
            }
        }

        int ShopItemIDByNameID(string nameID)
        {
            JProperty item = ShopData("Item").Properties().FirstOrDefault(p => !string.IsNullOrEmpty(nameID) && (string)p.Value["name_id"] == nameID);
            return item == null ? 0 : int.Parse(item.Name);
        }

        long CurrencyOf(int type)
        {
            return P.currency.TryGetValue(type, out long have) ? have : 0;
        }

        // ---- VIP: points from in-app purchases; the level is the number of VipTier rows reached

        // VIP rewards (gsbindata VipReward): once the player's points reach one, it gives its multipurpose rows, once.
        [Message("vip.collectReward")]
        JObject CollectVipReward(JObject msg)
        {
            string rewardID = (string)msg["rewardID"] ?? string.Empty;
            JToken reward = ShopData("VipReward")[rewardID];
            if (reward == null || P.vipPoints < ((int?)reward["requiredPoints"] ?? 0) || P.vipCollectedRewards.Contains(rewardID))
            {
                return Fail("VIP reward " + rewardID + " can't be collected");
            }
            var itemsAdded = new Dictionary<int, int>();
            var curAdded = new JArray();
            ShopGiveMultipurpose((string)reward["rewardItemMpNameID"], itemsAdded, curAdded);
            P.vipCollectedRewards.Add(rewardID);
            JObject answer = WithRewards(Ok(), itemsAdded, new JObject());
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            answer["vipData"] = VipData();
            return answer;
        }

        // The VIP points every player gets once (Properties "vip free points").
        [Message("vip.giveFreePoints")]
        JObject GiveFreeVipPoints(JObject msg)
        {
            if (P.vipCollectedFreePoints)
            {
                return Fail("free VIP points already given");
            }
            P.vipPoints += (int)PropertyNumber("vip free points");
            P.vipCollectedFreePoints = true;
            var answer = Ok();
            answer["vipData"] = VipData();
            return answer;
        }

        // The gift packages' developer tool: a bought package's purchase goes back one day (a day of its daily
        // crowns passes); it buys nothing.
        [Message("gift_package.devAdvanceOneDay")]
        JObject DevAdvanceGiftPackageDay(JObject msg)
        {
            string id = (string)msg["giftPackageID"] ?? string.Empty;
            if (!P.giftPackages.ContainsKey(id))
            {
                return Fail("gift package " + id + " not bought");
            }
            P.giftPackages[id] -= 86400;
            var answer = Ok();
            answer["giftPackageData"] = new JObject { ["giftPackages"] = JObject.FromObject(P.giftPackages), ["refreshMail"] = false };
            return answer;
        }

        int VipLevel(int points)
        {
            return ShopData("VipTier").Properties().Count(p => points >= ((int?)p.Value["requiredPoints"] ?? 0));
        }

        // The player's VIP benefit of a type (gsbindata VipBenefit "benefit"): the row of the highest VipTier his
        // points reach, as GSVipBenefit.GetHighestBenefitOfType picks it; null below its first tier.
        JToken VipBenefitOf(string type)
        {
            JObject tiers = ShopData("VipTier");
            return ShopData("VipBenefit").Properties().Select(p => p.Value)
                .Where(b => (string)b["benefit"] == type && tiers[(string)b["vipTierID"] ?? string.Empty] != null)
                .Select(b => (row: b, points: (int?)tiers[(string)b["vipTierID"]]["requiredPoints"] ?? 0))
                .Where(b => P.vipPoints >= b.points).OrderBy(b => b.points).Select(b => b.row).LastOrDefault();
        }

        JObject VipData()
        {
            return new JObject
            {
                ["points"] = P.vipPoints,
                ["collectedRewards"] = JArray.FromObject(P.vipCollectedRewards),
                ["collectedFreePoints"] = P.vipCollectedFreePoints,
            };
        }
    }
}
