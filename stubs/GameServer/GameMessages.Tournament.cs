// Stands in for the game server's tournaments (tournament.*): the schedule's TournamentEvent entry
// (data/server/schedule.json and parts) with its row in gsbindata/TournamentEvent. Every kept account
// takes part; an account defends with the team it last fought with in the tournament (before that,
// the arena's defence). Tickets (the event's stamina item) are filled up to stamina_max once a UTC day
// while the main phase runs; a match takes one. A won match brings "tournament event win trophies"
// plus "tournament event kill trophies" a defeated enemy, a lost one the kills only; a lost attack is a
// won defence for the defender. A guild's trophies are its members' sum. The personal and the guild
// rank's rewards are those of the LeaderboardEvent that shares the tournament's linking id (gsbindata
// LeaderboardEventReward, personal and guild rows), for a player who fought the event's minimum_fights;
// the state's reward flags tell that the rank held earns one, which is collected once the main phase is
// over (the post phase), once (kept with the leaderboard's collected rewards, which the event.* messages
// read too). The personal reward keeps the rank's lifetime award. A board's row tells its rank's change since the
// player last saw it (also the event boards').
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class TournamentRecord
    {
        public string eventID;
        public int trophies;
        public int matchesPlayed;
        public int winStreak;
        public List<int> defenders = new List<int>();
        public int opponentID;
        public int matchOppID;
        public int stolen;
        public long ticketsDay = -1;
    }

    public partial class Player
    {
        public TournamentRecord tournament = new TournamentRecord();
        // The rank each board's row had when this player was last shown it ("<board>/<row>").
        public Dictionary<string, int> boardRanks = new Dictionary<string, int>();
    }

    public partial class GameMessages
    {
        // The running tournament's schedule entry (main or post phase) and its data row.
        (JObject schedule, JToken data, string phase) Tournament()
        {
            foreach (JObject s in Schedule().Where(s => (string)s["event_type"] == "TournamentEvent" && ((bool?)s["enabled"] ?? false)))
            {
                string phase = PhaseOf(s);
                JToken data = DataSet("TournamentEvent")[(string)s["scheduleItemID"]];
                if ((phase == "main" || phase == "post") && data != null)
                {
                    return (s, data, phase);
                }
            }
            return (null, null, null);
        }

        // The account's standing in this tournament; a new tournament starts it afresh.
        TournamentRecord TournamentOf(Player p, string eventID)
        {
            if (p.tournament == null || p.tournament.eventID != eventID)
            {
                p.tournament = new TournamentRecord { eventID = eventID };
            }
            return p.tournament;
        }

        List<Player> TournamentBoard(string eventID)
        {
            return Store.Players.Where(p => p.tournament != null && p.tournament.eventID == eventID && (p.tournament.matchesPlayed > 0 || p.tournament.trophies > 0))
                .OrderByDescending(p => p.tournament.trophies).ThenBy(p => p.userID).ToList();
        }

        List<(GuildRecord guild, long points)> TournamentGuildBoard(string eventID)
        {
            return TournamentBoard(eventID).Select(GuildOf).Where(g => g != null).Distinct()
                .Select(g => (g, (long)TournamentBoard(eventID).Where(p => p.guildID == g.guildID).Sum(p => p.tournament.trophies)))
                .OrderByDescending(x => x.Item2).ThenBy(x => x.g.guildID).ToList();
        }

        int TournamentRank(string eventID, Player p)
        {
            return TournamentBoard(eventID).IndexOf(p) + 1;
        }

        JObject TournamentState(string eventID, Player opp = null, int guildChange = 0)
        {
            TournamentRecord t = TournamentOf(P, eventID);
            var guilds = TournamentGuildBoard(eventID);
            int guildAt = guilds.FindIndex(x => x.guild.guildID == P.guildID);
            return new JObject
            {
                ["personalTrophies"] = t.trophies,
                ["personalRank"] = TournamentRank(eventID, P),
                ["personalRewardAvailable"] = TournamentRewardLeft(eventID, "personal"),
                ["guildTrophies"] = guildAt < 0 ? 0 : guilds[guildAt].points,
                ["guildRank"] = guildAt + 1,
                ["guildRewardAvailable"] = TournamentRewardLeft(eventID, "guild"),
                ["matchesPlayed"] = t.matchesPlayed,
                ["winStreak"] = t.winStreak,
                ["opponentRank"] = opp == null ? 0 : TournamentRank(eventID, opp),
                ["guildTrophiesChange"] = guildChange,
            };
        }

        [Message("tournament.getEventInfo")]
        JObject TournamentGetEventInfo(JObject msg)
        {
            var (schedule, data, phase) = Tournament();
            if (schedule == null)
            {
                return Fail("no tournament running");
            }
            string eventID = (string)schedule["scheduleItemID"];
            TournamentRecord t = TournamentOf(P, eventID);
            var answer = Ok();
            long day = PlayerStore.Now() / PvpDay;
            var itemsAdded = new Dictionary<int, int>();
            if (phase == "main" && t.ticketsDay != day)
            {
                int ticket = (int)data["stamina_item_id"];
                int have = P.items.TryGetValue(ticket, out int n) ? n : 0;
                if (have < (int)data["stamina_max"])
                {
                    ChangeItem(ticket, (int)data["stamina_max"] - have, itemsAdded);
                }
                t.ticketsDay = day;
            }
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            answer["tournamentEvent"] = TournamentState(eventID);
            return answer;
        }

        // The account offered stays until its match; none when no other account outside the
        // player's guild has heroes.
        [Message("tournament.getOpponent")]
        JObject TournamentGetOpponent(JObject msg)
        {
            var (schedule, _, phase) = Tournament();
            if (phase != "main")
            {
                return Fail("no tournament in its main phase");
            }
            string eventID = (string)schedule["scheduleItemID"];
            TournamentRecord t = TournamentOf(P, eventID);
            var candidates = Store.Players.Where(p => p.userID != P.userID && (P.guildID == 0 || p.guildID != P.guildID) && TournamentDefenders(p, eventID).Count > 0)
                .OrderBy(p => Math.Abs(TournamentOf(p, eventID).trophies - t.trophies)).ThenBy(p => p.userID).ToList();
            Player opp = candidates.FirstOrDefault(p => p.userID == t.opponentID) ?? candidates.FirstOrDefault();
            int arenaOpponent = P.pvpOpponentID;
            JObject answer = OpponentAnswer(opp);
            P.pvpOpponentID = arenaOpponent;
            if (opp != null)
            {
                t.opponentID = opp.userID;
                var side = (JObject)answer["oppData"][0];
                var defenders = TournamentDefenders(opp, eventID);
                side["numTrophies"] = opp.tournament.trophies;
                side["pvpDefenders"] = Arr(defenders);
                foreach (JProperty unit in ((JObject)side["units"]).Properties().ToList())
                {
                    if (!defenders.Contains(int.Parse(unit.Name)))
                    {
                        unit.Remove();
                    }
                }
                foreach (int unitID in defenders.Where(u => side["units"][u.ToString()] == null))
                {
                    HeroRecord h = opp.units[unitID];
                    side["units"][unitID.ToString()] = new JObject
                    {
                        ["unitID"] = unitID, ["classID"] = h.classID, ["rank"] = h.rank, ["exp"] = h.exp,
                        ["unitKeys"] = JObject.FromObject(h.unitKeys), ["name"] = h.name,
                    };
                }
                side["pets"] = Arr(opp.pets.Values.Where(pet => defenders.Contains(pet.unitID)).Select(pet => PetJson(pet, Store)));
            }
            return answer;
        }

        List<int> TournamentDefenders(Player p, string eventID)
        {
            var set = TournamentOf(p, eventID).defenders.Where(p.units.ContainsKey).ToList();
            return set.Count > 0 ? set : Defenders(p);
        }

        [Message("tournament.startMatch")]
        JObject TournamentStartMatch(JObject msg)
        {
            var (schedule, data, phase) = Tournament();
            if (phase != "main")
            {
                return Fail("no tournament in its main phase", 1);
            }
            string eventID = (string)schedule["scheduleItemID"];
            TournamentRecord t = TournamentOf(P, eventID);
            int oppID = (int?)msg["opponentID"] ?? 0;
            if (oppID != t.opponentID || Store.Find(oppID) == null)
            {
                return Fail("no opponent " + oppID + " offered", 2);
            }
            var team = msg["defenderIDs"]?.ToObject<List<int>>() ?? new List<int>();
            if (team.Count == 0 || team.Count > MaxDefenders || team.Distinct().Count() != team.Count || team.Any(u => !P.units.ContainsKey(u)))
            {
                return Fail("the team must be 1 to " + MaxDefenders + " owned heroes", 3);
            }
            int ticket = (int)data["stamina_item_id"];
            if (!P.items.TryGetValue(ticket, out int have) || have <= 0)
            {
                return Fail("no tournament ticket", 4);
            }
            var itemsAdded = new Dictionary<int, int>();
            ChangeItem(ticket, -1, itemsAdded);
            t.defenders = team;
            t.matchOppID = oppID;
            t.stolen = 0;
            var answer = Ok();
            answer["stealTokenCounts"] = Arr(t.stolen);
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            return answer;
        }

        [Message("tournament.endMatch")]
        JObject TournamentEndMatch(JObject msg)
        {
            var (schedule, _, _) = Tournament();
            string eventID = (string)schedule?["scheduleItemID"];
            TournamentRecord t = eventID == null ? null : TournamentOf(P, eventID);
            int oppID = (int?)msg["opponentID"] ?? 0;
            if (t == null || t.matchOppID == 0 || t.matchOppID != oppID)
            {
                return Fail("no match against " + oppID + " started", 1);
            }
            Player opp = Store.Find(oppID);
            TournamentRecord o = TournamentOf(opp, eventID);
            bool won = (bool?)msg["won"] ?? false;
            int kills = Math.Max(0, Math.Min((int?)msg["kills"] ?? 0, TournamentDefenders(opp, eventID).Count));
            int gained = (won ? (int)PropertyNumber("tournament event win trophies") : 0) + kills * (int)PropertyNumber("tournament event kill trophies");
            t.trophies += gained;
            t.matchesPlayed++;
            t.winStreak = won ? t.winStreak + 1 : 0;
            t.matchOppID = 0;
            t.opponentID = 0;
            if (!won)
            {
                o.trophies += (int)PropertyNumber("tournament event win trophies");
            }
            var answer = Ok();
            answer["tournamentEvent"] = TournamentState(eventID, opp, P.guildID != 0 ? gained : 0);
            return answer;
        }

        [Message("tournament.getPersonalLeaderboard")]
        JObject TournamentPersonalLeaderboard(JObject msg)
        {
            var (schedule, _, _) = Tournament();
            if (schedule == null)
            {
                return Fail("no tournament running");
            }
            int start = Math.Max(0, (int?)msg["startIndex"] ?? 0), end = (int?)msg["endIndex"] ?? 100;
            var users = Arr();
            var board = TournamentBoard((string)schedule["scheduleItemID"]);
            for (int i = start; i < board.Count && i <= Math.Max(start, end); i++)
            {
                Player p = board[i];
                users.Add(new JObject
                {
                    ["userID"] = p.userID, ["username"] = p.username, ["level"] = AccountLevel(p), ["avatarID"] = p.avatarClassID, ["vipPoints"] = p.vipPoints,
                    ["guildName"] = GuildOf(p)?.name ?? string.Empty, ["guildFlagID"] = GuildOf(p)?.flag ?? -1,
                    ["points"] = p.tournament.trophies, ["rank"] = i + 1, ["rankDelta"] = RankDelta(schedule["scheduleItemID"] + "/user/" + p.userID, i + 1), ["index"] = i,
                });
            }
            var answer = Ok();
            answer["users"] = users;
            return answer;
        }

        [Message("tournament.getGuildLeaderboard")]
        JObject TournamentGuildLeaderboard(JObject msg)
        {
            var (schedule, _, _) = Tournament();
            if (schedule == null)
            {
                return Fail("no tournament running");
            }
            int start = Math.Max(0, (int?)msg["startIndex"] ?? 0), end = (int?)msg["endIndex"] ?? 100;
            var guilds = Arr();
            var board = TournamentGuildBoard((string)schedule["scheduleItemID"]);
            for (int i = start; i < board.Count && i <= Math.Max(start, end); i++)
            {
                GuildRecord g = board[i].guild;
                guilds.Add(new JObject
                {
                    ["guildID"] = g.guildID, ["name"] = g.name, ["level"] = g.titans.TryGetValue(g.titanID, out GuildTitanRecord titan) ? titan.level : 1, ["flag"] = g.flag,
                    ["points"] = board[i].points, ["rank"] = i + 1, ["rankDelta"] = RankDelta(schedule["scheduleItemID"] + "/guild/" + g.guildID, i + 1), ["index"] = i,
                });
            }
            var answer = Ok();
            answer["guilds"] = guilds;
            return answer;
        }

        // A board row's change since the player was last shown it (the rank now less the rank then: negative
        // is up; 0 the first time), kept for the next time.
        int RankDelta(string row, int rank)
        {
            int delta = P.boardRanks.TryGetValue(row, out int last) ? rank - last : 0;
            P.boardRanks[row] = rank;
            return delta;
        }

        JObject WithRankDelta(string board, JObject row, string idKey)
        {
            row["rankDelta"] = RankDelta(board + "/" + idKey + row[idKey], (int)row["rank"]);
            return row;
        }

        [Message("tournament.collectPersonalReward")]
        JObject TournamentCollectPersonalReward(JObject msg)
        {
            return TournamentCollectReward("personal");
        }

        [Message("tournament.collectGuildReward")]
        JObject TournamentCollectGuildReward(JObject msg)
        {
            return TournamentCollectReward("guild");
        }

        // The rank's reward, once the main phase is over; once.
        JObject TournamentCollectReward(string kind)
        {
            var (schedule, _, phase) = Tournament();
            if (phase != "post")
            {
                return Fail("no tournament is over", 1);
            }
            string eventID = (string)schedule["scheduleItemID"];
            var (leaderboardID, reward) = TournamentReward(eventID, kind);
            if (reward == null)
            {
                return Fail("no " + kind + " rank with a reward in " + eventID, 2);
            }
            if (TournamentRewardCollected(leaderboardID, kind))
            {
                return Fail("the " + kind + " reward of " + eventID + " is already collected", 3);
            }
            if (!P.leaderboardCollected.ContainsKey(leaderboardID))
            {
                P.leaderboardCollected[leaderboardID] = new List<string>();
            }
            P.leaderboardCollected[leaderboardID].Add(kind);
            if (kind == "personal")
            {
                KeepLifetimeAward((string)schedule["linkingId"], TournamentRank(eventID, P));
            }
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            GiveRewardItem((int)reward["itemID"], 1, itemsAdded, unitsAdded);
            var answer = WithRewards(Ok(), itemsAdded, unitsAdded);
            answer["tournamentEvent"] = TournamentState(eventID);
            return answer;
        }

        // The linked leaderboard and the reward row of the player's (or his guild's) rank; none before
        // the event's minimum fights.
        (string leaderboardID, JToken reward) TournamentReward(string eventID, string kind)
        {
            string leaderboardID = Linked((string)ScheduleOf(eventID)?["linkingId"], "LeaderboardEvent").FirstOrDefault();
            TournamentRecord t = TournamentOf(P, eventID);
            if (leaderboardID == null || t.matchesPlayed < ((int?)DataSet("TournamentEvent")[eventID]?["minimum_fights"] ?? 1))
            {
                return (leaderboardID, null);
            }
            int rank = kind == "personal" ? TournamentRank(eventID, P) : TournamentGuildBoard(eventID).FindIndex(x => x.guild.guildID == P.guildID) + 1;
            JToken reward = rank == 0 ? null : Rows("LeaderboardEventReward").FirstOrDefault(r => (string)r["leaderboardEventID"] == leaderboardID && (string)r["type"] == kind
                && (int)r["startRank"] <= rank && rank <= (int)r["endRank"]);
            return (leaderboardID, reward);
        }

        bool TournamentRewardCollected(string leaderboardID, string kind)
        {
            return P.leaderboardCollected.TryGetValue(leaderboardID, out List<string> got) && got.Contains(kind);
        }

        // The rank held earns a reward not yet collected (the menu asks for it once the main phase is over,
        // with the flags it last read).
        bool TournamentRewardLeft(string eventID, string kind)
        {
            var (leaderboardID, reward) = TournamentReward(eventID, kind);
            return reward != null && !TournamentRewardCollected(leaderboardID, kind);
        }

        // As the arena's: a hero of the team steals a token of an opposing defender's hero (its
        // tokenItemID) at "pvp steal token chance", up to "pvp steal token limit" a match (error code 1).
        [Message("tournament.stealToken")]
        JObject TournamentStealToken(JObject msg)
        {
            var (schedule, _, _) = Tournament();
            TournamentRecord t = schedule == null ? null : TournamentOf(P, (string)schedule["scheduleItemID"]);
            if (t == null || t.matchOppID == 0 || (int?)msg["opponentUserID"] != t.matchOppID)
            {
                return Fail("no match against " + msg["opponentUserID"] + " started", 2);
            }
            Player opp = Store.Find(t.matchOppID);
            int target = (int?)msg["targetUnitID"] ?? 0;
            if (!P.units.ContainsKey((int?)msg["attackerUnitID"] ?? 0) || !TournamentDefenders(opp, t.eventID).Contains(target))
            {
                return Fail("unknown hero", 3);
            }
            if (t.stolen >= PropertyNumber("pvp steal token limit"))
            {
                var limited = Fail("steal token limit reached", 1);
                limited["stealTokenCounts"] = Arr(t.stolen);
                return limited;
            }
            var itemsAdded = new Dictionary<int, int>();
            int token = (int?)CharacterByClass(opp.units[target].classID)?["tokenItemID"] ?? 0;
            bool stolen = token > 0 && random.NextDouble() < PropertyNumber("pvp steal token chance");
            if (stolen)
            {
                t.stolen++;
                ChangeItem(token, 1, itemsAdded);
                if (opp.items.TryGetValue(token, out int held) && held > 0)
                {
                    opp.items[token] = held - 1;
                }
            }
            var answer = Ok();
            answer["stealTokenResult"] = stolen;
            answer["stealTokenCounts"] = Arr(t.stolen);
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            return answer;
        }
    }
}
