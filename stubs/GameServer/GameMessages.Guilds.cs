// The game server's guild messages (guild.*, guild_list.*, guild_chat.*), answered from the guilds that
// the kept accounts made and joined. Members are the kept players; a guild keeps its titans, chat,
// activity log and join requests. Rules come from the game data: the "guild" level unlock and the
// "guild creation cost" (coins) to found one, "guild_validation_regex" and 4 to 15 characters for a name
// (as GuildCreateClick tells the errors apart), "guild max members", titans (GuildTitan: unlock cost;
// GuildTitanLevels: exp per level and points per chest; GuildTitanReward: a chest's pack per titan
// level), donations (GuildDonation: points and coins per token of a hero's rarity; the day's bonus hero's
// tokens pay double coins) and gifts (GuildGifts:
// the pack a gift gives; "guild_first_gift" is the gift a player's first guild brings him). A pack gives
// the results of the recipe of its own id (CraftingItem).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class GuildRecord
    {
        public int guildID;
        public string name;
        public string description;
        public int guildType;
        public int minPlayerLevel = 1;
        public int language;
        public int flag;
        public int flagColour;
        public int titanID;
        // titan id -> its exp, level and the exp at which its last chest came
        public Dictionary<int, GuildTitanRecord> titans = new Dictionary<int, GuildTitanRecord>();
        // user id -> rank, join time, points donated
        public Dictionary<int, GuildMemberRecord> members = new Dictionary<int, GuildMemberRecord>();
        public List<GuildChatRecord> chat = new List<GuildChatRecord>();
        public List<GuildLogRecord> log = new List<GuildLogRecord>();
        public List<GuildRequestRecord> requests = new List<GuildRequestRecord>();
    }

    public class GuildTitanRecord
    {
        public int exp;
        public int level = 1;
        public int expAtLastChest;
    }

    public class GuildMemberRecord
    {
        public int rank;
        public long joined;
        public int pointsDonated;
    }

    public class GuildChatRecord
    {
        public long msgNum;
        public int userID;
        public string username;
        public string msg;
        public long ts;
    }

    public class GuildLogRecord
    {
        public long id;
        public int activityType;
        public int userID;
        public string userName;
        public string[] vals;
        public string messageId;
        public long ts;
    }

    public class GuildRequestRecord
    {
        public long requestID;
        public int userID;
        public long ts;
    }

    public class GuildGiftRecord
    {
        public int guildGiftId;
        public string giftId;
        public string giverName;
    }

    public class GuildChestRecord
    {
        public int titanID;
        public int titanExp;
    }

    public partial class Player
    {
        public int guildID;
        public bool hadGuild;
        public long lastSeen;
        public List<GuildGiftRecord> guildGifts = new List<GuildGiftRecord>();
        public List<GuildChestRecord> guildChests = new List<GuildChestRecord>();
    }

    public partial class ServerState
    {
        public Dictionary<int, GuildRecord> guilds = new Dictionary<int, GuildRecord>();
        public int nextGuildID = 1;
        // One sequence for chat, log and request ids, so that the chat's "last id" orders them all.
        public long nextGuildEntryID = 1;
        public int nextGuildGiftID = 1;
    }

    public partial class GameMessages
    {
        // ServerObjects.GuildRank
        const int Goblin = 0, Officer = 9, ViceLeader = 10, GuildLeader = 11;
        // ChatType of the activity log
        const int LogShared = 0, LogRankChanged = 3, LogDonated = 5, LogKicked = 6, LogTitanLevelUp = 9, LogTitanChanged = 10, LogTeamShare = 12;
        // GuildInfo.errorCode / the reply's errorCode for a player in no guild
        const int NotInGuild = 6;

        ServerState Guilds => Store.State;

        GuildRecord MyGuild => P.guildID != 0 && Guilds.guilds.TryGetValue(P.guildID, out GuildRecord g) ? g : null;


        int PropertyInt(string id) => int.TryParse(Property(id), out int v) ? v : 0;

        IEnumerable<JToken> Rows(string table) => ((Store.ReadData(Bundles + "gsbindata/" + table + ".json") as JObject) ?? new JObject()).Properties().Select(p => p.Value);

        int Level(Player p)
        {
            var levels = ((Store.ReadData(Bundles + "bindata/AccountLevelDB.json") as JObject) ?? new JObject()).Properties().Select(r => r.Value);
            return levels.Where(r => (long)r["exp"] <= p.exp).Select(r => (int)r["level"]).DefaultIfEmpty(1).Max();
        }

        long NextEntryID() => Guilds.nextGuildEntryID++;

        void Log(GuildRecord g, int type, Player who, params string[] vals)
        {
            g.log.Add(new GuildLogRecord { id = NextEntryID(), activityType = type, userID = who?.userID ?? 0, userName = who?.username, vals = vals, ts = PlayerStore.Now() });
        }

        // ---- what the game reads of a guild

        JObject GuildInfo(GuildRecord g)
        {
            GuildTitanRecord titan = g.titans.TryGetValue(g.titanID, out GuildTitanRecord t) ? t : new GuildTitanRecord();
            var titanList = new JObject();
            foreach (var kv in g.titans)
            {
                titanList[kv.Key.ToString()] = new JObject { ["guildID"] = g.guildID, ["id"] = kv.Key, ["titanID"] = kv.Key, ["exp"] = kv.Value.exp, ["level"] = kv.Value.level, ["expAtLastChest"] = kv.Value.expAtLastChest };
            }
            return new JObject
            {
                ["guildID"] = g.guildID,
                ["numMembers"] = g.members.Count,
                ["guildType"] = g.guildType,
                ["name"] = g.name,
                ["guildTitanID"] = g.titanID,
                ["currentTitanDBID"] = g.titanID,
                ["currentTitanExp"] = titan.exp,
                ["currentTitanLvl"] = titan.level,
                ["currentTitanExpAtLastChest"] = titan.expAtLastChest,
                ["description"] = g.description,
                ["minPlayerLevel"] = g.minPlayerLevel,
                ["language"] = g.language,
                ["flag"] = g.flag,
                ["flagColour"] = g.flagColour,
                ["points"] = g.members.Values.Sum(m => m.pointsDonated),
                ["level"] = titan.level,
                ["titanList"] = titanList,
                ["donationBonus"] = DonationBonus(),
            };
        }

        // The titan's donation bonus (a server rule): each UTC day the next visible hero with a token (gsbindata
        // Character, by class) in turn; donations of its token pay double coins until the day ends.
        JObject DonationBonus()
        {
            var heroes = Rows("Character").Where(h => (bool?)h["visible"] == true && (int?)h["tokenItemID"] > 0).OrderBy(h => (int)h["classID"]).ToList();
            long now = PlayerStore.Now(), day = 24 * 3600;
            return heroes.Count == 0 ? null : new JObject { ["itemID"] = heroes[(int)(now / day % heroes.Count)]["tokenItemID"], ["timeRemaining"] = (now / day + 1) * day - now };
        }

        JArray Members(GuildRecord g)
        {
            long now = PlayerStore.Now();
            var list = new JArray();
            foreach (var kv in g.members)
            {
                Player m = Store.Find(kv.Key);
                list.Add(new JObject
                {
                    ["userID"] = kv.Key,
                    ["username"] = m?.username,
                    ["guildID"] = g.guildID,
                    ["rank"] = kv.Value.rank,
                    ["level"] = m == null ? 1 : Level(m),
                    ["exp"] = m?.exp ?? 0,
                    ["elapsedTimeSinceJoined"] = now - kv.Value.joined,
                    ["timeSinceActive"] = now - (m?.lastSeen ?? kv.Value.joined),
                    ["joinedTimestamp"] = kv.Value.joined,
                    ["avatarClassID"] = m?.avatarClassID ?? 0,
                    ["guildPointsDonated"] = kv.Value.pointsDonated,
                    ["lifetimePointsDonated"] = kv.Value.pointsDonated,
                });
            }
            return list;
        }

        JArray ActivityLog(GuildRecord g)
        {
            long now = PlayerStore.Now();
            return new JArray(g.log.Select(l => new JObject
            {
                ["activityType"] = l.activityType, ["id"] = l.id, ["userID"] = l.userID, ["userName"] = l.userName,
                ["vals"] = new JArray(l.vals ?? new string[0]), ["messageId"] = l.messageId, ["elapsedTime"] = now - l.ts, ["ts"] = l.ts,
            }));
        }

        JArray JoinRequests(GuildRecord g)
        {
            long now = PlayerStore.Now();
            return new JArray(g.requests.Select(r => new JObject
            {
                ["requestID"] = r.requestID, ["userID"] = r.userID, ["username"] = Store.Find(r.userID)?.username, ["elapsedTime"] = r.ts - now,
            }));
        }

        // GuildManager.SetChatMessages reads each message as its own JSON text.
        static JArray ChatMessages(IEnumerable<GuildChatRecord> msgs)
        {
            return new JArray(msgs.Select(m => JsonConvert.SerializeObject(m)));
        }

        JArray Gifts(Player p)
        {
            return new JArray(p.guildGifts.Select(g => new JObject { ["giftId"] = g.giftId, ["giverName"] = g.giverName, ["guildGiftId"] = g.guildGiftId }));
        }

        JArray Chests(Player p)
        {
            return new JArray(p.guildChests.Select(c => new JObject { ["titanID"] = c.titanID, ["titanExp"] = c.titanExp }));
        }

        partial void AddGuildToLogin(Player p, JObject answer)
        {
            p.lastSeen = PlayerStore.Now();
            GuildRecord g = p.guildID != 0 && Guilds.guilds.TryGetValue(p.guildID, out GuildRecord mine) ? mine : null;
            if (g != null)
            {
                // with its members, which the guild's chat and log name by rank from the start
                JObject info = GuildInfo(g);
                info["guildMembers"] = Members(g);
                answer["guildInfo"] = info;
            }
            answer["guild_chat_update_time"] = PropertyInt("guild_chat_update_time");
            answer["guild_activity_log_update_time"] = PropertyInt("guild_activity_log_update_time");
            answer["gGifts"] = Gifts(p);
        }

        // ---- joining and leaving

        void Join(Player p, GuildRecord g, int rank)
        {
            p.guildID = g.guildID;
            g.members[p.userID] = new GuildMemberRecord { rank = rank, joined = PlayerStore.Now() };
            foreach (GuildRecord other in Guilds.guilds.Values)
            {
                other.requests.RemoveAll(r => r.userID == p.userID);
            }
            // A player's first guild brings him the first guild gift.
            string firstGift = Property("guild_first_gift");
            if (!p.hadGuild && !string.IsNullOrEmpty(firstGift))
            {
                p.guildGifts.Add(new GuildGiftRecord { guildGiftId = Guilds.nextGuildGiftID++, giftId = firstGift, giverName = g.name });
            }
            p.hadGuild = true;
        }

        void Remove(GuildRecord g, int userID)
        {
            g.members.Remove(userID);
            Player p = Store.Find(userID);
            if (p != null && p.guildID == g.guildID)
            {
                p.guildID = 0;
                p.guildChests.Clear();
                p.guildGifts.Clear();
            }
            if (g.members.Count == 0)
            {
                Guilds.guilds.Remove(g.guildID);
            }
            else if (!g.members.Values.Any(m => m.rank == GuildLeader))
            {
                // The leader left: the highest ranked, longest member leads.
                g.members.OrderByDescending(m => m.Value.rank).ThenBy(m => m.Value.joined).First().Value.rank = GuildLeader;
            }
        }

        // The member asking, when he is in the guild at that rank or above.
        GuildMemberRecord MemberAtLeast(int minRank)
        {
            GuildRecord g = MyGuild;
            return g != null && g.members.TryGetValue(P.userID, out GuildMemberRecord m) && m.rank >= minRank ? m : null;
        }

        JObject GuildAnswer(GuildRecord g)
        {
            var answer = Ok();
            answer["guildID"] = g.guildID;
            answer["guildInfo"] = GuildInfo(g);
            return answer;
        }

        // ---- guild.*

        [Message("guild.create")]
        JObject CreateGuild(JObject msg)
        {
            P.lastSeen = PlayerStore.Now();
            int unlock = Rows("LevelUnlock").Where(r => (string)r["feature"] == "guild").Select(r => (int)r["level"]).FirstOrDefault();
            if (Level(P) < unlock)
            {
                return Fail("guilds open at level " + unlock);
            }
            if (MyGuild != null)
            {
                return Fail("already in a guild");
            }
            var answer = Ok();
            string name = ((string)msg["name"] ?? string.Empty).Trim();
            string pattern = Property("guild_validation_regex") ?? string.Empty;
            if (name.Length < 4 || name.Length > 15 || !Regex.IsMatch(name, pattern))
            {
                answer["errorCode"] = 1;
                answer["error"] = "invalid guild name";
                return answer;
            }
            if (Guilds.guilds.Values.Any(g => string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase)))
            {
                answer["errorCode"] = 2;
                answer["error"] = "guild name in use";
                return answer;
            }
            int titanID = (int?)msg["titanID"] ?? 0;
            if (!Rows("GuildTitan").Any(t => (string)t["id"] == titanID.ToString()))
            {
                answer["errorCode"] = 3;
                answer["error"] = "no titan " + titanID;
                return answer;
            }
            int cost = PropertyInt("guild creation cost");
            long coins = P.currency.TryGetValue(2, out long c) ? c : 0;
            if (coins < cost)
            {
                return Fail("not enough coins");
            }
            P.currency[2] = coins - cost;
            var guild = new GuildRecord
            {
                guildID = Guilds.nextGuildID++,
                name = name,
                description = (string)msg["description"] ?? string.Empty,
                guildType = (int?)msg["guildType"] == 1 ? 1 : 0,
                minPlayerLevel = Math.Max(1, (int?)msg["minPlayerLevel"] ?? 1),
                language = (int?)msg["language"] ?? 0,
                flag = (int?)msg["flag"] ?? 0,
                flagColour = (int?)msg["flagColour"] ?? 0,
                titanID = titanID,
            };
            guild.titans[titanID] = new GuildTitanRecord();
            Guilds.guilds[guild.guildID] = guild;
            Join(P, guild, GuildLeader);
            answer = GuildAnswer(guild);
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        [Message("guild.getGuildInfo")]
        JObject GetGuildInfo(JObject msg)
        {
            P.lastSeen = PlayerStore.Now();
            GuildRecord g = MyGuild;
            var answer = Ok();
            // A player who has lost his guild is told so (errorCode 6); one who never had one gets no guild.
            if (g == null && !P.hadGuild)
            {
                return answer;
            }
            if (g == null)
            {
                answer["errorCode"] = NotInGuild;
                answer["error"] = "not in a guild";
                return answer;
            }
            answer["guildInfo"] = GuildInfo(g);
            if ((bool?)msg["getMembers"] == true)
            {
                answer["guildMembers"] = Members(g);
            }
            if ((bool?)msg["getActivityLog"] == true)
            {
                answer["guildActivityLog"] = ActivityLog(g);
                answer["joinRequests"] = JoinRequests(g);
            }
            if ((bool?)msg["getChat"] == true)
            {
                answer["msgs"] = ChatMessages(g.chat);
            }
            if ((bool?)msg["getGifts"] == true)
            {
                answer["gGifts"] = Gifts(P);
            }
            // Developer messages are posted to guilds by the studio's own tools, which are no part of the game:
            // no message that the game sends posts one, so a guild holds none and the list is empty.
            if ((bool?)msg["getDeveloperMessages"] == true)
            {
                answer["developerMessages"] = new JArray();
            }
            answer["guildChests"] = Chests(P);
            answer["leadershipTransferAvailable"] = LeaderInactive(g);
            return answer;
        }

        // A member may take over from a leader who has not been seen for "guild_leadership_transfer_time" seconds.
        bool LeaderInactive(GuildRecord g)
        {
            int period = PropertyInt("guild_leadership_transfer_time");
            var leader = g.members.FirstOrDefault(m => m.Value.rank == GuildLeader);
            Player p = Store.Find(leader.Key);
            return period > 0 && leader.Key != P.userID && p != null && PlayerStore.Now() - p.lastSeen > period;
        }

        [Message("guild.getOtherGuildInfo")]
        JObject GetOtherGuildInfo(JObject msg)
        {
            if (!Guilds.guilds.TryGetValue((int?)msg["guildID"] ?? 0, out GuildRecord g))
            {
                return Fail("no such guild");
            }
            var answer = Ok();
            answer["guildInfo"] = GuildInfo(g);
            if ((bool?)msg["getMembers"] == true)
            {
                answer["guildMembers"] = Members(g);
            }
            return answer;
        }

        JObject Joinable(GuildRecord g, int type)
        {
            if (MyGuild != null)
            {
                return Fail("already in a guild");
            }
            if (g == null || g.guildType != type)
            {
                return Fail(type == 0 ? "not an open guild" : "not a private guild");
            }
            if (g.members.Count >= PropertyInt("guild max members"))
            {
                return Fail("guild is full");
            }
            if (type == 0 && Level(P) < g.minPlayerLevel) // a private guild's request is the leader's to accept or reject
            {
                return Fail("below the guild's level");
            }
            return null;
        }

        [Message("guild.joinOpenGuild")]
        JObject JoinOpenGuild(JObject msg)
        {
            Guilds.guilds.TryGetValue((int?)msg["guildID"] ?? 0, out GuildRecord g);
            JObject refused = Joinable(g, 0);
            if (refused != null)
            {
                return refused;
            }
            Join(P, g, Goblin);
            var answer = GuildAnswer(g);
            answer["joinedGuildID"] = g.guildID;
            return answer;
        }

        [Message("guild.guildJoinRequest")]
        JObject GuildJoinRequest(JObject msg)
        {
            Guilds.guilds.TryGetValue((int?)msg["guildID"] ?? 0, out GuildRecord g);
            JObject refused = Joinable(g, 1);
            if (refused != null)
            {
                return refused;
            }
            if (!g.requests.Any(r => r.userID == P.userID))
            {
                g.requests.Add(new GuildRequestRecord { requestID = NextEntryID(), userID = P.userID, ts = PlayerStore.Now() });
            }
            return Ok();
        }

        GuildRequestRecord FindRequest(JObject msg, out GuildRecord g)
        {
            g = MemberAtLeast(ViceLeader) != null ? MyGuild : null;
            long id = (long?)msg["requestID"] ?? 0;
            return g?.requests.FirstOrDefault(r => r.requestID == id);
        }

        [Message("guild.acceptJoinRequest")]
        JObject AcceptJoinRequest(JObject msg)
        {
            GuildRequestRecord request = FindRequest(msg, out GuildRecord g);
            if (request == null)
            {
                return Fail(g == null ? "only a vice leader or the leader accepts" : "no such join request");
            }
            Player p = Store.Find(request.userID);
            g.requests.Remove(request);
            if (p == null || p.guildID != 0)
            {
                return Fail("the player is in another guild");
            }
            if (g.members.Count >= PropertyInt("guild max members"))
            {
                return Fail("guild is full");
            }
            Join(p, g, Goblin);
            return Ok();
        }

        [Message("guild.rejectJoinRequest")]
        JObject RejectJoinRequest(JObject msg)
        {
            GuildRequestRecord request = FindRequest(msg, out GuildRecord g);
            if (request == null)
            {
                return Fail(g == null ? "only a vice leader or the leader rejects" : "no such join request");
            }
            g.requests.Remove(request);
            return Ok();
        }

        [Message("guild.kickUser")]
        JObject KickUser(JObject msg)
        {
            GuildMemberRecord me = MemberAtLeast(Officer);
            GuildRecord g = MyGuild;
            int userID = (int?)msg["userID"] ?? 0;
            if (me == null || !g.members.TryGetValue(userID, out GuildMemberRecord target) || target.rank >= me.rank)
            {
                return Fail("cannot kick that member");
            }
            Log(g, LogKicked, P, P.username, Store.Find(userID)?.username);
            Remove(g, userID);
            return Ok();
        }

        [Message("guild.leave")]
        JObject LeaveGuild(JObject msg)
        {
            GuildRecord g = MyGuild;
            if (g == null)
            {
                return Fail("not in a guild");
            }
            Remove(g, P.userID);
            return Ok();
        }

        [Message("guild.adjustRank")]
        JObject AdjustRank(JObject msg)
        {
            GuildMemberRecord me = MemberAtLeast(Officer);
            GuildRecord g = MyGuild;
            int userID = (int?)msg["userID"] ?? 0;
            int newRank = (int?)msg["newRank"] ?? -1;
            if (me == null || !g.members.TryGetValue(userID, out GuildMemberRecord target) || target.rank >= me.rank
                || newRank < Goblin || newRank >= me.rank || newRank == target.rank)
            {
                return Fail("cannot give that rank");
            }
            Log(g, LogRankChanged, P, P.username, Store.Find(userID)?.username, target.rank.ToString(), newRank.ToString());
            target.rank = newRank;
            return Ok();
        }

        [Message("guild.transferLeadership")]
        JObject TransferLeadership(JObject msg)
        {
            GuildRecord g = MyGuild;
            var answer = Ok();
            answer["transfered"] = false;
            if (g == null || !LeaderInactive(g))
            {
                return answer;
            }
            var leader = g.members.First(m => m.Value.rank == GuildLeader);
            GuildMemberRecord me = g.members[P.userID];
            leader.Value.rank = me.rank;
            me.rank = GuildLeader;
            answer["transfered"] = true;
            answer["updatedUsers"] = new JArray
            {
                new JObject { ["userID"] = leader.Key, ["rank"] = leader.Value.rank },
                new JObject { ["userID"] = P.userID, ["rank"] = GuildLeader },
            };
            return answer;
        }

        [Message("guild.modifyGuildData")]
        JObject ModifyGuildData(JObject msg)
        {
            GuildRecord g = MyGuild;
            if (MemberAtLeast(ViceLeader) == null)
            {
                return Fail("only a vice leader or the leader edits the guild");
            }
            if (msg["titanID"] != null)
            {
                int titanID = (int)msg["titanID"];
                if (!g.titans.ContainsKey(titanID))
                {
                    return Fail("titan " + titanID + " not unlocked");
                }
                if (titanID != g.titanID)
                {
                    g.titanID = titanID;
                    Log(g, LogTitanChanged, P, titanID.ToString());
                }
            }
            g.guildType = msg["guildType"] != null ? ((int)msg["guildType"] == 1 ? 1 : 0) : g.guildType;
            g.description = (string)msg["description"] ?? g.description;
            g.language = (int?)msg["language"] ?? g.language;
            g.flag = (int?)msg["flag"] ?? g.flag;
            g.minPlayerLevel = Math.Max(1, (int?)msg["minPlayerLevel"] ?? g.minPlayerLevel);
            return GuildAnswer(g);
        }

        [Message("guild.getActivityLog")]
        JObject GetActivityLog(JObject msg)
        {
            GuildRecord g = MyGuild;
            if (g == null)
            {
                return Fail("not in a guild");
            }
            var answer = Ok();
            answer["guildActivityLog"] = ActivityLog(g);
            answer["joinRequests"] = JoinRequests(g);
            return answer;
        }

        [Message("guild.shareActivity")]
        JObject ShareActivity(JObject msg)
        {
            GuildRecord g = MyGuild;
            if (g == null)
            {
                return Fail("not in a guild");
            }
            Log(g, LogShared, P, (string)msg["messageParam"] ?? string.Empty);
            g.log.Last().messageId = (string)msg["messageLoc"];
            return Ok();
        }

        [Message("guild.shareRaidTeam")]
        JObject ShareRaidTeam(JObject msg)
        {
            GuildRecord g = MyGuild;
            if (g == null)
            {
                return Fail("not in a guild");
            }
            Log(g, LogTeamShare, P, ((int?)msg["totalDamage"] ?? 0).ToString(), (string)msg["memberId"] ?? string.Empty);
            return Ok();
        }

        // ---- titans: unlocking one, donating hero tokens to the guild's titan, its chests

        [Message("guild.unlockTitan")]
        JObject UnlockTitan(JObject msg)
        {
            GuildRecord g = MyGuild;
            int titanID = (int?)msg["titanID"] ?? 0;
            JToken row = Rows("GuildTitan").FirstOrDefault(t => (string)t["id"] == titanID.ToString());
            if (MemberAtLeast(ViceLeader) == null || row == null || g.titans.ContainsKey(titanID))
            {
                return Fail("cannot unlock titan " + titanID);
            }
            long cost = (long?)row["unlock_cost_coins"] ?? 0;
            long coins = P.currency.TryGetValue(2, out long c) ? c : 0;
            if (coins < cost)
            {
                return Fail("not enough coins");
            }
            P.currency[2] = coins - cost;
            g.titans[titanID] = new GuildTitanRecord();
            var answer = Ok();
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        [Message("guild.donateToTitan")]
        JObject DonateToTitan(JObject msg)
        {
            GuildRecord g = MyGuild;
            int itemID = (int?)msg["itemID"] ?? 0;
            int quantity = (int?)msg["quantity"] ?? 0;
            JToken hero = Rows("Character").FirstOrDefault(h => (int?)h["tokenItemID"] == itemID);
            JToken donation = hero == null ? null : Rows("GuildDonation").FirstOrDefault(d => (int)(double)d["rarity"] == (int)hero["rarity"]);
            if (g == null || donation == null || quantity < 1 || (int?)msg["titanID"] != g.titanID)
            {
                return Fail("cannot donate item " + itemID);
            }
            if (!P.items.TryGetValue(itemID, out int have) || have < quantity)
            {
                return Fail("not enough of " + itemID);
            }
            var itemsAdded = new Dictionary<int, int>();
            ChangeItem(itemID, -quantity, itemsAdded);
            int points = (int)((double)donation["points"] * quantity);
            JObject bonus = DonationBonus();
            long coins = (long)((double?)donation["coinReward"] ?? 0) * quantity * ((int?)bonus?["itemID"] == itemID ? 2 : 1);
            P.currency[2] = (P.currency.TryGetValue(2, out long c) ? c : 0) + coins;
            g.members[P.userID].pointsDonated += points;
            Log(g, LogDonated, P, itemID.ToString(), quantity.ToString(), (string)hero["id"]);

            GuildTitanRecord titan = g.titans[g.titanID];
            int before = titan.level;
            int floorBefore = ChestFloor(titan.exp);
            titan.exp += points;
            var levels = Rows("GuildTitanLevels").OrderBy(l => (int)l["level"]).ToList();
            titan.level = levels.Where(l => (int)l["exp_required"] <= titan.exp).Select(l => (int)l["level"]).DefaultIfEmpty(1).Max();
            if (titan.level != before)
            {
                Log(g, LogTitanLevelUp, P, g.titanID.ToString(), titan.level.ToString());
            }
            // A donation that fills the titan's bar (points_per_chest of its level, counted from the level's
            // exp_required, as menu_Guild's bar counts them) brings every member a chest of the titan.
            int floorAfter = ChestFloor(titan.exp);
            bool chest = floorAfter > floorBefore;
            if (chest)
            {
                titan.expAtLastChest = floorAfter;
                foreach (int member in g.members.Keys)
                {
                    Store.Find(member)?.guildChests.Add(new GuildChestRecord { titanID = g.titanID, titanExp = titan.exp });
                }
            }
            var answer = WithRewards(Ok(), itemsAdded, new JObject());
            answer["donationData"] = new JObject
            {
                ["points"] = points, ["coins"] = coins, ["exp"] = titan.exp, ["itemID"] = itemID, ["quantity"] = quantity, ["rarity"] = (int)hero["rarity"], ["donationBonus"] = bonus,
                ["titan"] = new JObject { ["guildID"] = g.guildID, ["id"] = g.titanID, ["titanID"] = g.titanID, ["exp"] = titan.exp, ["level"] = titan.level, ["expAtLastChest"] = titan.expAtLastChest },
                ["chestAdded"] = chest, ["chestTitanID"] = g.titanID, ["chestTitanExp"] = titan.exp,
            };
            return answer;
        }

        // The start of the chest's stretch that the exp is in: the highest level reached, then its points_per_chest
        // steps from the level's exp_required (menu_Guild.GetDonationXPFloor).
        int ChestFloor(int exp)
        {
            JToken level = Rows("GuildTitanLevels").OrderBy(l => (int)l["level"]).TakeWhile(l => (int)l["exp_required"] <= exp).LastOrDefault();
            int start = level == null ? 0 : (int)level["exp_required"];
            int step = level == null ? 0 : (int)level["points_per_chest"];
            return step > 0 ? start + (exp - start) / step * step : start;
        }

        [Message("guild.openChest")]
        JObject OpenChest(JObject msg)
        {
            int titanID = (int?)msg["titanID"] ?? 0;
            int titanExp = (int?)msg["titanExp"] ?? 0;
            GuildChestRecord chest = P.guildChests.FirstOrDefault(c => c.titanID == titanID && c.titanExp == titanExp);
            if (chest == null)
            {
                return Fail("no such chest");
            }
            int level = Rows("GuildTitanLevels").Where(l => (int)l["exp_required"] <= titanExp).Select(l => (int)l["level"]).DefaultIfEmpty(1).Max();
            var packs = Rows("GuildTitanReward").Where(r => (int)r["titanID"] == titanID && (int)r["level"] == level).Select(r => (int)r["itemID"]).ToList();
            P.guildChests.Remove(chest);
            return GivePacks(packs);
        }

        // A pack gives the results of the recipe of its own id; an item that is no pack is given as it is.
        JObject GivePacks(IEnumerable<int> packs)
        {
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            foreach (int pack in packs)
            {
                var results = CraftResults(pack);
                if (results.Count > 0)
                {
                    GiveCraftResults(results, itemsAdded, unitsAdded);
                }
                else
                {
                    ChangeItem(pack, 1, itemsAdded);
                }
            }
            return WithRewards(Ok(), itemsAdded, unitsAdded);
        }

        // ---- gifts

        [Message("guild.getGuildItems")]
        JObject GetGuildItems(JObject msg)
        {
            var answer = Ok();
            answer["gGifts"] = Gifts(P);
            return answer;
        }

        // A gift of one giver is claimed alone; gifts without a giver are claimed as a stack of claimAmount.
        [Message("guild.claimGuildItems")]
        JObject ClaimGuildItems(JObject msg)
        {
            if (msg["eventID"] != null)
            {
                return Fail("no shared event rewards held for " + (string)msg["eventID"]);
            }
            int id = (int?)msg["giftId"] ?? 0;
            GuildGiftRecord gift = P.guildGifts.FirstOrDefault(g => g.guildGiftId == id);
            JToken row = gift == null ? null : Rows("GuildGifts").FirstOrDefault(r => (string)r["name_id"] == gift.giftId);
            if (row == null)
            {
                return Fail("no such gift " + id);
            }
            int amount = (bool?)row["show_giver"] == true ? 1 : Math.Max(1, (int?)msg["claimAmount"] ?? 1);
            var claimed = new[] { gift }.Concat(P.guildGifts.Where(g => g != gift && g.giftId == gift.giftId)).Take(amount).ToList();
            P.guildGifts.RemoveAll(claimed.Contains);
            return GivePacks(claimed.Select(g => (int)row["reward_item_id"]));
        }

        // ---- guild_list.*, guild_chat.*

        [Message("guild_list.browse")]
        JObject BrowseGuilds(JObject msg)
        {
            var answer = Ok();
            answer["guildList"] = new JArray(Guilds.guilds.Values.Select(GuildInfo));
            // The player's own guild, which he may have been taken into since he last looked.
            if (MyGuild != null)
            {
                answer["guildInfo"] = GuildInfo(MyGuild);
            }
            return answer;
        }

        [Message("guild_list.search")]
        JObject SearchGuilds(JObject msg)
        {
            string search = ((string)msg["nameSearch"] ?? string.Empty).Trim();
            if (search.Length < 3)
            {
                return Fail("search needs 3 characters");
            }
            var answer = Ok();
            answer["guildList"] = new JArray(Guilds.guilds.Values.Where(g => g.name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).Select(GuildInfo));
            return answer;
        }

        [Message("guild_chat.sendMsg")]
        JObject SendGuildChat(JObject msg)
        {
            GuildRecord g = MyGuild;
            string text = ((string)msg["msg"] ?? string.Empty).Trim();
            if (g == null || text.Length == 0)
            {
                return Fail(g == null ? "not in a guild" : "empty message");
            }
            P.lastSeen = PlayerStore.Now();
            g.chat.Add(new GuildChatRecord { msgNum = NextEntryID(), userID = P.userID, username = P.username, msg = text, ts = PlayerStore.Now() });
            return Ok();
        }

        [Message("guild_chat.getMsgs")]
        JObject GetGuildChat(JObject msg)
        {
            GuildRecord g = MyGuild;
            if (g == null || (int?)msg["guildID"] != g.guildID)
            {
                return Fail("not in that guild");
            }
            long last = (long?)msg["lastMsgID"] ?? -1;
            var answer = Ok();
            answer["msgs"] = ChatMessages(g.chat.Where(m => m.msgNum > last));
            return answer;
        }
    }
}
