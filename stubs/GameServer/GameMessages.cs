// The game server's message endpoint: ServerManager posts a form field "json" holding the message
// encrypted with its BouncyCastleEncrypt (the IV in the "ivBase64" header), or plain when its
// useEncryption is off. A sealed message is opened with the program's own
// ServerManager.BouncyCastleDecrypt, answered from the kept player, and the answer sealed with the
// program's own BouncyCastleEncrypt, as WWWResponseReceived reads it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    // Marks a handler of GameMessages (in any of its files) as the answer to a message: [Message("guild.create")].
    // A handler so marked takes the place of one in the table of the constructor.
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MessageAttribute : Attribute
    {
        public readonly string Cmd;

        public MessageAttribute(string cmd)
        {
            Cmd = cmd;
        }
    }

    public partial class GameMessages
    {
        const string SessionHeader = "X-DALNELIO-SESSIONID";

        public readonly PlayerStore Store;
        readonly Random random = new Random();
        readonly Dictionary<string, Func<JObject, JObject>> handlers;

        public GameMessages(PlayerStore store)
        {
            Store = store;
            handlers = new Dictionary<string, Func<JObject, JObject>>
            {
                { "user.customerqualifier", CustomerQualifier },
                { "village.getTime", GetTime },
                { "village.giveUserExp", GiveUserExp },
                { "dev.addKey", AddKey },
                { "dev.addKeys", AddKeys },
                { "dev.addKeysWithQuantities", AddKeysWithQuantities },
                { "cdm.", Report },
                { "battle.battleStart", BattleStart },
                { "battle.battleOver", BattleOver },
                { "battle.quickLoot", QuickLoot },
            };
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (MessageAttribute a in m.GetCustomAttributes<MessageAttribute>())
                {
                    handlers[a.Cmd] = (Func<JObject, JObject>)Delegate.CreateDelegate(typeof(Func<JObject, JObject>), this, m);
                }
            }
        }

        public void Handle(HttpListenerContext ctx)
        {
            string body;
            using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            {
                body = r.ReadToEnd();
            }
            string field = ReadFormField(body, "json");
            string iv = ctx.Request.Headers["ivBase64"];
            if (field == null)
            {
                Program.TrySend(ctx.Response, 400, "text/plain", Encoding.UTF8.GetBytes("no json field"));
                return;
            }
            string text = iv != null ? ServerManager.BouncyCastleDecrypt(field, iv) : field;
            JObject msg = JObject.Parse(text);
            string cmd = (string)msg["cmd"];
            Console.WriteLine("GameServer:   cmd " + cmd);

            JObject answer;
            string newSession = null;
            try
            {
                answer = Dispatch(ctx, msg, cmd, out newSession);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is NullReferenceException || e is JsonException)
            {
                answer = Fail("bad message " + cmd + ": " + e.Message);
            }

            // The answer takes the request's form: sealed when the request was, plain when not
            // (WWWResponseReceived opens it only when the "ivBase64" header is there).
            string reply = answer.ToString(Formatting.None);
            if (iv != null)
            {
                reply = ServerManager.BouncyCastleEncrypt(reply, out string replyIV);
                ctx.Response.AddHeader("ivBase64", replyIV);
            }
            if (newSession != null)
            {
                ctx.Response.AddHeader(SessionHeader, newSession);
            }
            Program.TrySend(ctx.Response, 200, "text/plain", Encoding.UTF8.GetBytes(reply));
        }

        JObject Dispatch(HttpListenerContext ctx, JObject msg, string cmd, out string newSession)
        {
            newSession = null;
            if (cmd == "user.create")
            {
                return CreateUser();
            }
            if (cmd == "user.login")
            {
                return Login(msg, out newSession);
            }
            Store.Current = Store.BySession(ctx.Request.Headers[SessionHeader]);
            if (Store.Current == null)
            {
                return Fail("not logged in");
            }
            if (cmd != null && (handlers.TryGetValue(cmd, out var handler) || handlers.TryGetValue(cmd.Substring(0, cmd.IndexOf('.') + 1), out handler)))
            {
                JObject answer = handler(msg);
                OnAnswered(cmd, msg, answer);
                Store.Save();
                return answer;
            }
            return Fail("unknown command " + cmd);
        }

        static string ReadFormField(string body, string name)
        {
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == name)
                {
                    return WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            }
            return null;
        }

        static JObject Fail(string error, int errorCode = 0)
        {
            return new JObject { ["success"] = false, ["error"] = error, ["errorCode"] = errorCode };
        }

        static JObject Ok()
        {
            return new JObject { ["success"] = true };
        }

        Player P => Store.Current;

        // ---- account

        JObject CreateUser()
        {
            Player p = Store.CreateAccount();
            var answer = Ok();
            answer["userID"] = p.userID;
            answer["pass"] = p.pass;
            // The new account has no account on the platform service (flare) linked to it.
            answer["flarePlatformUserID"] = string.Empty;
            answer["flarePass"] = string.Empty;
            answer["abTest"] = p.abTest;
            return answer;
        }

        JObject Login(JObject msg, out string newSession)
        {
            newSession = null;
            Player p = Store.Find((int?)msg["userID"] ?? 0);
            if (p == null || ((string)msg["pass"] != p.pass && !p.recoveryPasses.Contains((string)msg["pass"])))
            {
                return Fail("wrong user id or password");
            }
            p.sessionID = Guid.NewGuid().ToString("N");
            Store.Current = p;
            Store.Save();
            newSession = p.sessionID;

            var answer = Ok();
            answer["DBTime"] = PlayerStore.Now();
            answer["newDevice"] = false;
            answer["userData"] = UserData(p);
            answer["stats"] = ProfileStats(p);
            // The kept VIP points and rewards (GameMessages.Shop.cs), which the game takes from an answer's vipData.
            answer["vipData"] = VipData();
            // The event schedule is the server's own set: data/server/schedule.json.
            answer["eventData"] = new JObject { ["schedule"] = Store.ReadData("server/schedule.json") as JObject ?? new JObject() };
            AddGuildToLogin(p, answer);
            AddDailyToLogin(p, answer);
            AddEventsToLogin(p, answer);
            return answer;
        }

        // The player's guild, its chat timing and his guild gifts (GameMessages.Guilds.cs).
        partial void AddGuildToLogin(Player p, JObject answer);
        // The player's daily goals (GameMessages.Daily.cs); what a message did, as they count it.
        partial void AddDailyToLogin(Player p, JObject answer);
        // The player's progress in the schedule's progression events (GameMessages.Events.cs).
        partial void AddEventsToLogin(Player p, JObject answer);
        partial void OnAnswered(string cmd, JObject msg, JObject answer);

        static JObject UserData(Player p)
        {
            var units = new JObject();
            foreach (var kv in p.units)
            {
                units[kv.Key.ToString()] = new JObject
                {
                    ["unitID"] = kv.Key,
                    ["classID"] = kv.Value.classID,
                    ["exp"] = kv.Value.exp,
                    ["rank"] = kv.Value.rank,
                    ["name"] = kv.Value.name,
                    ["unitKeys"] = JObject.FromObject(kv.Value.unitKeys),
                    ["upgrades"] = UpgradesJson(p, kv.Key),
                };
            }
            return new JObject
            {
                ["userID"] = p.userID,
                ["username"] = p.username,
                ["hasElogs"] = false,
                ["exp"] = p.exp,
                ["currency"] = JObject.FromObject(p.currency),
                ["items"] = JObject.FromObject(p.items),
                ["units"] = units,
                ["pets"] = PetsJson(p),
                ["keys"] = JObject.FromObject(p.keys),
                ["stamina"] = JObject.FromObject(p.stamina),
                ["creationTimestamp"] = p.creationTimestamp,
                ["tiered_gacahs"] = new JObject(p.tieredGachas.Select(kv => new JProperty(kv.Key,
                    new JObject { ["num_completed"] = kv.Value.num_completed, ["positions"] = new JArray(kv.Value.positions) }))),
                ["dailyShopHero"] = DailyShopHeroJson(p),
            };
        }

        JObject CustomerQualifier(JObject msg)
        {
            P.qualifiers[(string)msg["qualifier"]] = msg["value"];
            return Ok();
        }

        // ---- time, experience, keys, items

        JObject GetTime(JObject msg)
        {
            var answer = Ok();
            answer["DBTime"] = PlayerStore.Now();
            return answer;
        }

        JObject GiveUserExp(JObject msg)
        {
            long amount = long.Parse((string)msg["amount"]);
            P.exp += amount;
            var answer = Ok();
            answer["userExpAdded"] = new JArray { amount };
            return answer;
        }

        JObject KeysAdded(IEnumerable<KeyValuePair<int, int>> added)
        {
            var list = new JArray();
            foreach (var kv in added)
            {
                P.keys[kv.Key] = (P.keys.TryGetValue(kv.Key, out int have) ? have : 0) + kv.Value;
                list.Add(new JObject { ["keyID"] = kv.Key, ["quantity"] = kv.Value });
            }
            var answer = Ok();
            answer["keysAdded"] = list;
            return answer;
        }

        JObject AddKey(JObject msg)
        {
            return KeysAdded(new[] { new KeyValuePair<int, int>((int)msg["keyID"], (int?)msg["quantity"] ?? 1) });
        }

        JObject AddKeys(JObject msg)
        {
            return KeysAdded(msg["keys"].ToObject<int[]>().Select(k => new KeyValuePair<int, int>(k, 1)));
        }

        JObject AddKeysWithQuantities(JObject msg)
        {
            return KeysAdded(msg["keys"].ToObject<Dictionary<int, int>>());
        }

        // ---- news: read flags are kept (GameMessages.Daily.cs answers the news)

        JObject SetNewsRead(JObject msg)
        {
            foreach (string id in msg["newsIDs"]?.ToObject<string[]>() ?? new string[0])
            {
                if (!P.newsRead.Contains(id))
                {
                    P.newsRead.Add(id);
                }
            }
            return Ok();
        }

        // ---- friends, opponents, guilds, brawls: there are no other players, and the player is in
        // no guild

        JObject NoOtherPlayers(JObject msg)
        {
            return Ok();
        }

        // Anti-cheat reports are kept with the logs.
        JObject Report(JObject msg)
        {
            File.AppendAllText(Path.Combine(Store.Folder, "gameserver-logs.txt"), DateTime.UtcNow.ToString("o") + " " + msg.ToString(Formatting.None) + Environment.NewLine);
            return Ok();
        }

        // ---- crafting and the store: a recipe (craftingID) costs its rows of
        // bindata/CraftingDB_Requirements (a currency id 1-4 or an item id, and an amount) and gives
        // its rows of gsbindata/CraftingItem (an item, min to max of it, at a chance); an item that
        // a hero of gsbindata/Character is made from gives that hero. The recipe of a store item sold
        // for money (gsbindata/StoreItems with an IAPID) is an in-app product's: only store.buyIAP gives
        // it, for the store's receipt; the craft refuses it and every other reward gives none of it.

        const string Bundles = "bundles/menus/";

        JObject Craft(JObject msg)
        {
            return DoCraft((int)msg["craftingID"], (int?)msg["qty"] ?? 1);
        }

        JObject BuyStoreItem(JObject msg)
        {
            string storeItemID = (string)msg["storeItemID"];
            JObject item = (Store.ReadData(Bundles + "gsbindata/StoreItems.json") as JObject)?[storeItemID] as JObject;
            // An item the shop doesn't list (visible false) is still sold where the game offers it: the stamina refill.
            if (item == null)
            {
                return Fail("unknown store item " + storeItemID);
            }
            int reqKey = (int?)item["reqKey"] ?? 0;
            int hideKey = (int?)item["hideKey"] ?? 0;
            if ((reqKey > 0 && !P.keys.ContainsKey(reqKey)) || (hideKey > 0 && P.keys.ContainsKey(hideKey)))
            {
                return Fail("store item not available");
            }
            int limit = (int?)item["limit"] ?? 0;
            P.storePurchases.TryGetValue(storeItemID, out int bought);
            if (limit > 0 && bought >= limit)
            {
                return Fail("store item limit reached");
            }
            JObject answer = DoCraft((int?)item["craftingID"] ?? 0, 1);
            if ((bool)answer["success"])
            {
                P.storePurchases[storeItemID] = bought + 1;
            }
            return answer;
        }

        JObject DoCraft(int craftingID, int qty)
        {
            if (IsInAppRecipe(craftingID))
            {
                return Fail("recipe " + craftingID + " is an in-app product's: only the store's purchase gives it");
            }
            var costs = ((Store.ReadData(Bundles + "bindata/CraftingDB_Requirements.json") as JArray) ?? new JArray())
                .Where(r => (int)r["craftingID"] == craftingID).ToList();
            var results = CraftResults(craftingID);
            if (qty < 1 || (costs.Count == 0 && results.Count == 0))
            {
                return Fail("unknown crafting id " + craftingID);
            }

            foreach (JToken cost in costs)
            {
                int key = (int)cost["reqKey"];
                long need = (long)(int)cost["reqVal"] * qty;
                long have = IsCurrency(key) ? (P.currency.TryGetValue(key, out long c) ? c : 0) : (P.items.TryGetValue(key, out int i) ? i : 0);
                if (have < need)
                {
                    return Fail("not enough of " + key);
                }
            }
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            foreach (JToken cost in costs)
            {
                int key = (int)cost["reqKey"];
                int need = (int)cost["reqVal"] * qty;
                if (IsCurrency(key))
                {
                    P.currency[key] -= need;
                }
                else
                {
                    ChangeItem(key, -need, itemsAdded);
                }
            }
            for (int n = 0; n < qty; n++)
            {
                GiveCraftResults(results, itemsAdded, unitsAdded);
            }
            return WithRewards(Ok(), itemsAdded, unitsAdded);
        }

        List<JToken> CraftResults(int craftingID)
        {
            return IsInAppRecipe(craftingID) ? new List<JToken>() : RecipeResults(craftingID);
        }

        List<JToken> RecipeResults(int craftingID)
        {
            return ((Store.ReadData(Bundles + "gsbindata/CraftingItem.json") as JObject) ?? new JObject())
                .Properties().Select(p => p.Value).Where(r => (int)r["craftingID"] == craftingID).ToList();
        }

        bool IsInAppRecipe(int craftingID)
        {
            return craftingID > 0 && ((Store.ReadData(Bundles + "gsbindata/StoreItems.json") as JObject) ?? new JObject())
                .Properties().Any(p => ((int?)p.Value["IAPID"] ?? 0) > 0 && (int?)p.Value["craftingID"] == craftingID);
        }

        void GiveCraftResults(List<JToken> results, Dictionary<int, int> itemsAdded, JObject unitsAdded)
        {
            var heroItems = new Dictionary<int, int>();
            foreach (JProperty hero in ((Store.ReadData(Bundles + "gsbindata/Character.json") as JObject) ?? new JObject()).Properties())
            {
                int heroItem = (int?)hero.Value["itemID"] ?? 0;
                if (heroItem > 0)
                {
                    heroItems[heroItem] = (int)hero.Value["classID"];
                }
            }
            foreach (JToken row in results)
            {
                if (random.NextDouble() >= ((double?)row["chance"] ?? 1.0))
                {
                    continue;
                }
                int itemID = (int)row["itemID"];
                int min = (int?)row["min"] ?? 1;
                int count = random.Next(min, Math.Max(min, (int?)row["max"] ?? 1) + 1);
                if (heroItems.TryGetValue(itemID, out int classID))
                {
                    for (int h = 0; h < count; h++)
                    {
                        if (!HeldHeroTokens(itemID, classID, itemsAdded))
                        {
                            AddHero(unitsAdded, classID);
                        }
                    }
                }
                else if (!GiveStaminaItem(itemID, count))
                {
                    ChangeItem(itemID, count, itemsAdded);
                }
            }
        }

        // A hero item of a hero the player holds gives the hero's tokens: the heroPiecesMin of the summon group of
        // the key that the item's ItemAttributes name (the last stringValA; the first row names the hero), as the event's reward tooltip shows it.
        bool HeldHeroTokens(int itemID, int classID, Dictionary<int, int> itemsAdded)
        {
            JToken key = Table("SummonKey")[Rows("ItemAttributes").Where(a => (int?)a["item_id"] == itemID).Select(a => (string)a["stringValA"]).LastOrDefault(s => !string.IsNullOrEmpty(s)) ?? ""];
            JToken group = key == null ? null : Rows("SummonGroup").FirstOrDefault(g => (string)g["summonGroupID"] == (string)key["summonGroupID"]);
            if (group == null || !Holds(classID))
            {
                return false;
            }
            ChangeItem((int)Rows("Character").First(c => (int?)c["classID"] == classID)["tokenItemID"], (int?)group["heroPiecesMin"] ?? 0, itemsAdded);
            return true;
        }

        // Items spent are told as negative itemsAdded, as ServerResponder adds them up.
        void ChangeItem(int itemID, int count, Dictionary<int, int> itemsAdded)
        {
            P.items[itemID] = (P.items.TryGetValue(itemID, out int have) ? have : 0) + count;
            itemsAdded[itemID] = (itemsAdded.TryGetValue(itemID, out int got) ? got : 0) + count;
        }

        static JArray ItemsAdded(Dictionary<int, int> itemsAdded)
        {
            return new JArray(itemsAdded.Select(kv => new JObject { ["itemID"] = kv.Key, ["quantity"] = kv.Value }));
        }

        JObject WithRewards(JObject answer, Dictionary<int, int> itemsAdded, JObject unitsAdded)
        {
            answer["currency"] = JObject.FromObject(P.currency);
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            if (unitsAdded.Count > 0)
            {
                answer["unitsAdded"] = unitsAdded;
            }
            return answer;
        }

        // ---- the game data that several areas read

        // A row of gsbindata/Properties: its text, or null; as a number, 0 when missing.
        string Property(string id) => (string)((Store.ReadData(Bundles + "gsbindata/Properties.json") as JObject)?[id]?["value"]);

        double PropertyNumber(string id)
        {
            string value = Property(id);
            return value == null ? 0 : double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // The player's account level by bindata/AccountLevelDB (the highest level whose exp is reached).
        int AccountLevel(Player p)
        {
            var levels = (Store.ReadData(Bundles + "bindata/AccountLevelDB.json") as JObject) ?? new JObject();
            return levels.Properties().Select(l => l.Value).Where(l => (long)l["exp"] <= p.exp).Select(l => (int)l["level"]).DefaultIfEmpty(1).Max();
        }

        JToken CharacterByClass(int classID)
        {
            return ((Store.ReadData(Bundles + "gsbindata/Character.json") as JObject) ?? new JObject())
                .Properties().Select(p => p.Value).FirstOrDefault(c => (int)c["classID"] == classID);
        }

        static bool IsCurrency(int key)
        {
            return key >= 1 && key <= 4;
        }

        // ---- heroes given by rewards

        void AddHero(JObject unitsAdded, int classID)
        {
            int unitID = PlayerStore.AddHero(P, classID, 1, null);
            unitsAdded[unitID.ToString()] = new JObject { ["unitID"] = unitID, ["classID"] = classID, ["exp"] = 0, ["rank"] = 1, ["unitKeys"] = new JObject() };
        }

        // ---- battles of bindata/BattleDB: a start needs the battle's needKey and owned heroes and
        // hands a key for its end; a won end (wavesDefeated 1000) gives the battle's winKey, its
        // currency reward (min to max), its recipe's results, its first-win recipe's results the
        // first time, and player experience equal to its stamina cost. A quick loot repeats a won
        // battle's rewards.

        JObject BattleStart(JObject msg)
        {
            int battleID = (int)msg["battleID"];
            JToken battle = FindBattle(battleID);
            if (battle == null)
            {
                return Fail("unknown battle " + battleID);
            }
            int needKey = (int?)battle["needKey"] ?? 0;
            if (needKey > 0 && !P.keys.ContainsKey(needKey))
            {
                return Fail("battle " + battleID + " is locked");
            }
            int[] unitIDs = msg["unitIDs"]?.ToObject<int[]>() ?? new int[0];
            if (unitIDs.Length == 0 || unitIDs.Any(u => !P.units.ContainsKey(u)))
            {
                return Fail("heroes not owned");
            }
            P.battleOverKey = Guid.NewGuid().ToString("N");
            P.battleID = battleID;
            var answer = Ok();
            answer["battleOverKey"] = P.battleOverKey;
            return answer;
        }

        JObject BattleOver(JObject msg)
        {
            if (P.battleOverKey == null || (string)msg["battleOverKey"] != P.battleOverKey)
            {
                return Fail("no battle started");
            }
            JToken battle = FindBattle(P.battleID);
            P.battleOverKey = null;
            var answer = Ok();
            if (battle == null || ((int?)msg["wavesDefeated"] ?? 0) < 1000)
            {
                return answer;
            }
            return BattleRewards(battle, answer, true);
        }

        // A quick loot of a battle already won gives its rewards again, the first-win ones aside.
        JObject QuickLoot(JObject msg)
        {
            int battleID = (int)msg["battleID"];
            JToken battle = FindBattle(battleID);
            int winKey = battle == null ? 0 : (int?)battle["winKey"] ?? 0;
            if (battle == null || winKey <= 0 || !P.keys.ContainsKey(winKey))
            {
                return Fail("battle " + battleID + " not won yet");
            }
            return BattleRewards(battle, Ok(), false);
        }

        JObject BattleRewards(JToken battle, JObject answer, bool addWinKey)
        {
            int battleID = (int)battle["ID"];
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            int winKey = (int?)battle["winKey"] ?? 0;
            bool firstWin = winKey > 0 && !P.keys.ContainsKey(winKey);
            JToken reward = ((Store.ReadData(Bundles + "bindata/BattleDB.json") as JObject)?["rewards"] as JArray ?? new JArray())
                .FirstOrDefault(r => (int)r["battleID"] == battleID);
            if (reward != null)
            {
                int type = (int?)reward["currencyType"] ?? 0;
                int min = (int?)reward["minCurrency"] ?? 0;
                int amount = random.Next(min, Math.Max(min, (int?)reward["maxCurrency"] ?? 0) + 1);
                if (IsCurrency(type) && amount > 0)
                {
                    P.currency[type] = (P.currency.TryGetValue(type, out long c) ? c : 0) + amount;
                    answer["curAdded"] = new JArray { new JObject { ["amount"] = amount, ["currencyType"] = type } };
                }
                GiveCraftResults(CraftResults((int?)reward["craftingID"] ?? 0), itemsAdded, unitsAdded);
                if (firstWin)
                {
                    GiveCraftResults(CraftResults((int?)reward["firstWinCraftingID"] ?? 0), itemsAdded, unitsAdded);
                }
            }
            if (addWinKey && winKey > 0)
            {
                P.keys[winKey] = (P.keys.TryGetValue(winKey, out int k) ? k : 0) + 1;
                answer["keysAdded"] = new JArray { new JObject { ["keyID"] = winKey, ["quantity"] = 1 } };
            }
            int exp = (int?)battle["staminaCost"] ?? 0;
            P.exp += exp;
            answer["userExpAdded"] = new JArray { exp };
            return WithRewards(answer, itemsAdded, unitsAdded);
        }

        JToken FindBattle(int battleID)
        {
            return ((Store.ReadData(Bundles + "bindata/BattleDB.json") as JObject)?["battles"] as JArray ?? new JArray())
                .FirstOrDefault(b => (int)b["ID"] == battleID);
        }
    }
}
