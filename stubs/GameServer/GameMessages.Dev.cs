// Stands in for the game server's developer commands (ServerManager's dev.*, talent.devResetTalents,
// gift_package.devAdvanceOneDay, vip.givePoints/resetRewards/resetFreePoints, village.devGetTime,
// pvp.devSimulateCompetition, dev.endBrawl): each changes only the sender's kept account, from the game
// data the game reads. No developer command grants a purchase (dev.buyIAP stays refused in GameMessages.Shop.cs).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class GameMessages
    {
        // menu_DevItemsAndCurrency's "add": an item of gsbindata/Item by id, the quantity added (a negative one
        // takes back no more than the player has).
        [Message("dev.addItem")]
        JObject DevAddItem(JObject msg)
        {
            int itemID = (int?)msg["itemID"] ?? 0;
            int quantity = (int?)msg["quantity"] ?? 0;
            if (!Rows("Item").Any(i => (string)i["id"] == itemID.ToString()))
            {
                return Fail("no item " + itemID);
            }
            int have = P.items.TryGetValue(itemID, out int h) ? h : 0;
            if (have + quantity < 0)
            {
                return Fail("not enough of " + itemID);
            }
            P.items[itemID] = have + quantity;
            var answer = Ok();
            answer["itemsAdded"] = new JArray { new JObject { ["itemID"] = itemID, ["quantity"] = quantity } };
            return answer;
        }

        // menu_DevGear's add: several items at once, each as dev.addItem takes it; nothing changes if one fails.
        [Message("dev.addItems")]
        JObject DevAddItems(JObject msg)
        {
            var items = (msg["items"] as JArray ?? new JArray()).Select(i => ((int?)i["itemID"] ?? 0, (int?)i["quantity"] ?? 0)).ToList();
            foreach (var (itemID, quantity) in items)
            {
                if (!Rows("Item").Any(i => (string)i["id"] == itemID.ToString()))
                {
                    return Fail("no item " + itemID);
                }
                if ((P.items.TryGetValue(itemID, out int h) ? h : 0) + quantity < 0)
                {
                    return Fail("not enough of " + itemID);
                }
            }
            var added = new JArray();
            foreach (var (itemID, quantity) in items)
            {
                P.items[itemID] = (P.items.TryGetValue(itemID, out int h) ? h : 0) + quantity;
                added.Add(new JObject { ["itemID"] = itemID, ["quantity"] = quantity });
            }
            var answer = Ok();
            answer["itemsAdded"] = added;
            return answer;
        }

        // menu_DevItemsAndCurrency's coins and crowns: the amount added (a negative one down to none at most),
        // or the currency emptied; the answer holds the new totals.
        [Message("dev.addCurrency")]
        JObject DevAddCurrency(JObject msg)
        {
            int type = (int?)msg["currencyType"] ?? 0;
            if (!IsCurrency(type))
            {
                return Fail("no currency " + type);
            }
            P.currency[type] = System.Math.Max(0, (P.currency.TryGetValue(type, out long c) ? c : 0) + ((long?)msg["quantity"] ?? 0));
            var answer = Ok();
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        [Message("dev.emptyCurrency")]
        JObject DevEmptyCurrency(JObject msg)
        {
            int type = (int?)msg["currencyType"] ?? 0;
            if (!IsCurrency(type))
            {
                return Fail("no currency " + type);
            }
            P.currency[type] = 0;
            var answer = Ok();
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        // The hero's talents back to none, without the refund talent.refundTalents gives.
        [Message("talent.devResetTalents")]
        JObject DevResetTalents(JObject msg)
        {
            int unitID = (int?)msg["unitID"] ?? 0;
            if (!P.units.ContainsKey(unitID))
            {
                return Fail("unknown unit " + unitID);
            }
            HeroUpgradeRecord up = UpgradesOf(unitID);
            up.talentLevel = 0;
            up.talentPoints = 0;
            up.talents.Clear();
            return WithUnit(Ok(), unitID);
        }

        // menu_DevVip: the points change by the difference the menu sends.
        [Message("vip.givePoints")]
        JObject DevGiveVipPoints(JObject msg)
        {
            P.vipPoints = System.Math.Max(0, P.vipPoints + ((int?)msg["points"] ?? 0));
            var answer = Ok();
            answer["vipData"] = VipData();
            return answer;
        }

        [Message("vip.resetRewards")]
        JObject DevResetVipRewards(JObject msg)
        {
            P.vipCollectedRewards?.Clear();
            var answer = Ok();
            answer["vipData"] = VipData();
            return answer;
        }

        [Message("vip.resetFreePoints")]
        JObject DevResetFreeVipPoints(JObject msg)
        {
            P.vipCollectedFreePoints = false;
            var answer = Ok();
            answer["vipData"] = VipData();
            return answer;
        }

        // The progression events that have begun get that much of the player's progress.
        [Message("dev.addProgressionEventProgress")]
        JObject DevAddProgressionEventProgress(JObject msg)
        {
            int amount = (int?)msg["progressAmount"] ?? 0;
            var changed = new JObject();
            foreach (string id in Rows("ProgressionEvent").Select(e => (string)e["id"]).Where(id => PhaseOf(ScheduleOf(id)) == "main"))
            {
                ProgressOf(P, id).personal += amount;
                changed[id] = ProgressJson(id);
            }
            if (changed.Count == 0)
            {
                return Fail("no progression event running");
            }
            var answer = Ok();
            answer["allProgressionEventProgress"] = changed;
            return answer;
        }

        // The server's clock, as the login gives it.
        [Message("village.devGetTime")]
        JObject DevGetTime(JObject msg)
        {
            var answer = Ok();
            answer["DBTime"] = PlayerStore.Now();
            return answer;
        }

        // The brawl and the tournament weeks are worked out from the kept accounts and the clock: there is no
        // running competition to end or simulate apart from them.
        [Message("dev.endBrawl")]
        JObject DevEndBrawl(JObject msg)
        {
            return Fail("the brawl is the week's league of the kept accounts; it ends with the week");
        }

        [Message("pvp.devSimulateCompetition")]
        JObject DevSimulateCompetition(JObject msg)
        {
            return Fail("no simulated players: the tournament's opponents are the kept accounts");
        }
    }
}
