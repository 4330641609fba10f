// Stands in for the game server's gacha boxes: the pulls a player has made from a box
// (village.getUserGachaItems), the opening of a box (event.openGacha) and of a card of a tiered
// gacha's board (event.openTieredGacha), answered from the kept player and the game data the game
// reads (gsbindata/GachaBox, GachaList, TieredGacha, StoreEventItem and the schedule).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Player
    {
        // Box id -> gacha list row id -> copies pulled.
        public Dictionary<string, Dictionary<string, int>> gachaPulls = new Dictionary<string, Dictionary<string, int>>();
        // Tiered gacha event id -> the board: boards completed, the card positions opened, the copies pulled.
        public Dictionary<string, TieredBoard> tieredGachas = new Dictionary<string, TieredBoard>();
    }

    public class TieredBoard
    {
        public int num_completed;
        public List<int> positions = new List<int>();
        public Dictionary<string, int> pulls = new Dictionary<string, int>();
    }

    public partial class GameMessages
    {
        List<JToken> GachaRows(string boxID)
        {
            return Table("GachaList").Properties().Select(p => p.Value).Where(r => (string)r["BoxID"] == boxID).ToList();
        }

        Dictionary<string, int> GachaPulls(string boxID)
        {
            if (!P.gachaPulls.TryGetValue(boxID, out var pulls))
            {
                P.gachaPulls[boxID] = pulls = new Dictionary<string, int>();
            }
            return pulls;
        }

        static int Pulled(Dictionary<string, int> pulls, JToken row)
        {
            return pulls.TryGetValue((string)row["id"], out int n) ? n : 0;
        }

        // The copies of each reward of the box that the player has pulled: { rowID: { listItemID, quantity } }.
        [Message("village.getUserGachaItems")]
        JObject GetUserGachaItems(JObject msg)
        {
            string boxID = (string)msg["boxID"];
            if (Table("GachaBox")[boxID ?? ""] == null)
            {
                return Fail("unknown gacha box " + boxID);
            }
            var pulls = GachaPulls(boxID);
            var items = new JObject();
            foreach (JToken row in GachaRows(boxID))
            {
                items[(string)row["id"]] = new JObject { ["listItemID"] = (string)row["id"], ["quantity"] = Pulled(pulls, row) };
            }
            var answer = Ok();
            answer["gachaItems"] = items;
            return answer;
        }

        // A box with a price (its cost in currencyType, else in costItem) is opened while the store event
        // that sells its store item runs: the price is taken and one reward is drawn from the copies left
        // in the box (each row of GachaList holds Quantity copies; a copy gives ItemID x multiplier, a
        // hero's item the hero). An empty box refills when it is resettable, else it can't be opened.
        [Message("event.openGacha")]
        JObject OpenGacha(JObject msg)
        {
            string boxID = (string)msg["boxID"];
            JToken box = Table("GachaBox")[boxID ?? ""];
            int cost = (int?)box?["cost"] ?? 0;
            if (box == null || cost <= 0)
            {
                return Fail("unknown gacha box " + boxID);
            }
            if (!OnSale(box))
            {
                return Fail("gacha box " + boxID + " is not on sale");
            }
            var rows = GachaRows(boxID);
            var pulls = GachaPulls(boxID);
            int left = rows.Sum(r => (int?)r["Quantity"] ?? 0) - rows.Sum(r => Pulled(pulls, r));
            if (left <= 0 && ((int?)box["resettable"] ?? 0) > 0)
            {
                pulls.Clear();
                left = rows.Sum(r => (int?)r["Quantity"] ?? 0);
            }
            if (left <= 0)
            {
                return Fail("gacha box " + boxID + " is empty");
            }

            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            string refused = PayForBox(box, itemsAdded);
            if (refused != null)
            {
                return Fail(refused);
            }
            JToken drawn = DrawCopy(rows, pulls, itemsAdded, unitsAdded);
            var answer = WithRewards(Ok(), itemsAdded, unitsAdded);
            answer["gacha"] = new JObject { ["gachaBoxID"] = boxID, ["gachaItemListID"] = (string)drawn["id"], ["gachaItemsLeft"] = left - 1 };
            return answer;
        }

        // A box sold as a store event's item is on sale while one of those events is in its main phase.
        bool OnSale(JToken box)
        {
            var sale = Table("StoreEventItem").Properties().Select(p => p.Value).Where(e => (int?)e["storeItemID"] == (int?)box["storeItemID"]).ToList();
            return sale.Count == 0 || sale.Any(e => PhaseOf(ScheduleOf((string)e["storeEventID"])) == "main");
        }

        // The box's price (cost in currencyType, else in costItem) taken; the reason when it can't be paid.
        string PayForBox(JToken box, Dictionary<int, int> itemsAdded)
        {
            int cost = (int?)box["cost"] ?? 0;
            int currency = (int?)box["currencyType"] ?? 0;
            int costItem = (int?)box["costItem"] ?? 0;
            long have = currency > 0 ? (P.currency.TryGetValue(currency, out long c) ? c : 0) : (P.items.TryGetValue(costItem, out int i) ? i : 0);
            if (have < cost)
            {
                return "not enough of " + (currency > 0 ? "currency " + currency : "item " + costItem);
            }
            if (currency > 0)
            {
                P.currency[currency] = have - cost;
            }
            else
            {
                ChangeItem(costItem, -cost, itemsAdded);
            }
            return null;
        }

        // One copy drawn from those left (each row's Quantity less its pulls; all copies when none is
        // left) and given: ItemID x multiplier, or the hero whose item it is.
        JToken DrawCopy(List<JToken> rows, Dictionary<string, int> pulls, Dictionary<int, int> itemsAdded, JObject unitsAdded)
        {
            var weights = rows.Select(r => System.Math.Max(0, ((int?)r["Quantity"] ?? 0) - Pulled(pulls, r))).ToList();
            if (weights.Sum() <= 0)
            {
                weights = rows.Select(r => (int?)r["Quantity"] ?? 0).ToList();
            }
            int roll = random.Next(weights.Sum());
            int n = 0;
            while ((roll -= weights[n]) >= 0)
            {
                n++;
            }
            JToken drawn = rows[n];
            pulls[(string)drawn["id"]] = Pulled(pulls, drawn) + 1;
            int itemID = (int)drawn["ItemID"];
            JToken hero = Table("Character").Properties().Select(p => p.Value).FirstOrDefault(h => (int?)h["itemID"] == itemID);
            if (hero != null)
            {
                AddHero(unitsAdded, (int)hero["classID"]);
            }
            else
            {
                ChangeItem(itemID, System.Math.Max(1, (int?)drawn["multiplier"] ?? 1), itemsAdded);
            }
            return drawn;
        }

        // A card of a tiered gacha's board (the boxes of one tierIndex; a box gives as many cards as its
        // rows' copies; the board's event is gsbindata/TieredGacha's row for the first box's store item):
        // the box's price is taken for a card position not yet opened, and a copy drawn from the box.
        // When every card is open the board starts again (event_reset) and num_completed counts it.
        [Message("event.openTieredGacha")]
        JObject OpenTieredGacha(JObject msg)
        {
            string boxID = (string)msg["gacha_id"];
            int position = (int?)msg["position"] ?? -1;
            JToken box = Table("GachaBox")[boxID ?? ""];
            if (box == null || box["tierIndex"] == null || box["tierIndex"].Type == JTokenType.Null)
            {
                return Fail("unknown tiered gacha box " + boxID);
            }
            var tier = Table("GachaBox").Properties().Select(p => p.Value).Where(b => (int?)b["tierIndex"] == (int)box["tierIndex"])
                .OrderBy(b => (int?)b["tabSortOrder"] ?? 0).ToList();
            string eventID = (string)Table("TieredGacha").Properties().Select(p => p.Value)
                .FirstOrDefault(t => (int?)t["store_id"] == (int?)tier[0]["storeItemID"])?["event_id"];
            if (eventID == null || !OnSale(tier[0]))
            {
                return Fail("tiered gacha of " + boxID + " is not running");
            }
            int cards = tier.Sum(b => GachaRows((string)b["id"]).Sum(r => (int?)r["Quantity"] ?? 0));
            if (!P.tieredGachas.TryGetValue(eventID, out TieredBoard board))
            {
                P.tieredGachas[eventID] = board = new TieredBoard();
            }
            if (position < 0 || position >= cards || board.positions.Contains(position))
            {
                return Fail("card " + position + " can't be opened");
            }
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            string refused = PayForBox(box, itemsAdded);
            if (refused != null)
            {
                return Fail(refused);
            }
            DrawCopy(GachaRows(boxID), board.pulls, itemsAdded, unitsAdded);
            board.positions.Add(position);
            var answer = WithRewards(Ok(), itemsAdded, unitsAdded);
            answer["positions"] = new JArray(board.positions);
            bool reset = board.positions.Count >= cards;
            if (reset)
            {
                board.num_completed++;
                board.positions.Clear();
                board.pulls.Clear();
            }
            answer["num_completed"] = board.num_completed;
            answer["event_reset"] = reset;
            return answer;
        }
    }
}
