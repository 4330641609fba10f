// The game server's shop messages (stand-in): store items bought with the game's currencies, in-app
// purchases (granted only for a receipt that the billing stand-in issued), the feature shops and their
// refreshes, coins bought with crowns, and VIP points and rewards. Everything is computed from the
// request, the kept player and the game data that the game reads (gsbindata StoreItems, IAP,
// IAPDataAndroid, Shop, ShopSlot, ShopItem, ItemMultipurpose, VipTier, VipReward, GiftPackage,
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
        JObject Data(string set)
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
            JToken item = Data("StoreItems")[storeItemID ?? string.Empty];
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
            JProperty iap = Data("IAP").Properties()
                .FirstOrDefault(p => (string)p.Value["androidProductID"] == productID || (string)p.Value["iosProductID"] == productID);
            if (iap == null)
            {
                return Fail("unknown product " + productID);
            }
            int iapID = int.Parse(iap.Name);
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            foreach (JToken storeItem in Data("StoreItems").Properties().Select(p => p.Value).Where(s => (int?)s["IAPID"] == iapID))
            {
                GiveCraftResults(CraftResults((int?)storeItem["craftingID"] ?? 0), itemsAdded, unitsAdded);
            }
            P.iapTransactions.Add(transactionID);
            P.vipPoints += (int?)iap.Value["vipPoints"] ?? 0;
            JObject answer = WithRewards(Ok(), itemsAdded, unitsAdded);
            JProperty package = Data("GiftPackage").Properties().FirstOrDefault(p => (int?)p.Value["iapID"] == iapID);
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
            int crowns = (int)Math.Ceiling(amount * PropertyFloat("crowns per coin"));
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

        float PropertyFloat(string id)
        {
            return float.TryParse((string)Data("Properties")[id]?["value"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : 0f;
        }

        // ---- VIP: points from in-app purchases; the level is the number of VipTier rows reached

        int VipLevel(int points)
        {
            return Data("VipTier").Properties().Count(p => points >= ((int?)p.Value["requiredPoints"] ?? 0));
        }

        JObject VipData()
        {
            return new JObject
            {
                ["points"] = P.vipPoints,
                ["collectedRewards"] = new JArray(P.vipCollectedRewards),
                ["collectedFreePoints"] = P.vipCollectedFreePoints,
            };
        }
    }
}
