// Stands in for the game server's events: the schedule's events (data/server/schedule.json, their
// data in gsbindata: ProgressionEvent, ProgressionEventGoal, EventPointRules, LeaderboardEvent,
// LeaderboardEventReward, DiceEvent, RaidEvent, RaidEventPhase, BountyEvent, ExpEvent ...),
// the players' progress in them (the bounties' kills), the leaderboards over the kept accounts and
// their guilds, the dice, the raid teams of a guild and the raid's battles (a ticket each, the titan's
// damage kept; the guild's boost from the rage potions, the team skips of data/server/raid.json, the
// tickets given back at the daily reset), the arena challenge's item for PvP kills, and the personal
// events (GSPersonalEvent) that a player's own deeds start.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class EventProgressRecord
    {
        public long personal;
        public List<string> collectedGoals = new List<string>();
        public int actionsUsed;
        public long actionsResetTS;
    }

    public partial class Player
    {
        // Progression events by event id.
        public Dictionary<string, EventProgressRecord> eventProgress = new Dictionary<string, EventProgressRecord>();
        // Leaderboard event id -> the rewards taken ("personal", "guild").
        public Dictionary<string, List<string>> leaderboardCollected = new Dictionary<string, List<string>>();
        // Raid event id -> titan phase -> the heroes of the team.
        public Dictionary<string, Dictionary<string, int[]>> raidTeams = new Dictionary<string, Dictionary<string, int[]>>();
        // The heroes the dice put in the slots of the team being picked, by slot, with the die used.
        public Dictionary<int, int[]> rolledHeroes = new Dictionary<int, int[]>();
        // Personal event id -> when its window started.
        public Dictionary<string, long> personalEvents = new Dictionary<string, long>();
        // Bounty event id -> the enemies defeated in won battles while it ran; its rewards taken
        // (goal ids, "world").
        public Dictionary<string, int> bountyKills = new Dictionary<string, int>();
        public Dictionary<string, List<string>> bountyCollected = new Dictionary<string, List<string>>();
        // The raid whose battle the player has under way (battle.battleStart of a titan phase's battle).
        public string raidBattle;
        // Raid event id -> the team skips of the day and the mate whose team the player fights beside.
        public Dictionary<string, RaidSkipRecord> raidSkips = new Dictionary<string, RaidSkipRecord>();
    }

    public class RaidSkipRecord
    {
        public int used;
        public long resetTS;
        public int teamUserID;
    }

    // A raid's boost (RaidEventBoostData): its level and when it was last raised.
    public class RaidBoostRecord
    {
        public int level;
        public long lastLevelTS;
    }

    public partial class ServerState
    {
        // Raid votes: event id, phase, voter, voted-for user, vote.
        public List<JObject> raidVotes = new List<JObject>();
        // "raid id/guild id" (a player without a guild: "raid id/u user id") -> the guild's boost.
        public Dictionary<string, RaidBoostRecord> raidBoosts = new Dictionary<string, RaidBoostRecord>();
    }

    public partial class GameMessages
    {
        // A gsbindata set by name (GS, Day and Rows are the dungeons' and guilds' helpers).
        JObject DataSet(string name)
        {
            return Store.ReadData(GS + name + ".json") as JObject ?? new JObject();
        }

        // ---- the schedule: an entry is current while now lies in its main phase; a personal entry's
        // window is the one the player's own deed started.

        IEnumerable<JObject> Schedule()
        {
            return ((Store.ReadData("server/schedule.json") as JObject) ?? new JObject()).Properties().Select(p => p.Value).OfType<JObject>();
        }

        JObject ScheduleOf(string scheduleItemID)
        {
            return Schedule().FirstOrDefault(s => (string)s["scheduleItemID"] == scheduleItemID);
        }

        // "pre", "main", "post" or "over"; null when the event is not on the schedule.
        static string PhaseOf(JObject schedule)
        {
            if (schedule == null)
            {
                return null;
            }
            DateTime now = DateTimeOffset.FromUnixTimeSeconds(PlayerStore.Now()).UtcDateTime;
            DateTime start = ((DateTime)schedule["start"]).ToUniversalTime();
            DateTime end = ((DateTime)schedule["end"]).ToUniversalTime();
            if (now < start.AddHours(-((double?)schedule["prePhaseHours"] ?? 0)))
            {
                return "future";
            }
            if (now < start)
            {
                return "pre";
            }
            if (now < end)
            {
                return "main";
            }
            return now < end.AddHours((double?)schedule["postPhaseHours"] ?? 0) ? "post" : "over";
        }

        // The events of a type that share a linking id.
        IEnumerable<string> Linked(string linkingId, string eventType)
        {
            return Schedule().Where(s => (string)s["linkingId"] == linkingId && (string)s["event_type"] == eventType).Select(s => (string)s["scheduleItemID"]);
        }

        // A progression event by its id or by the linking id of its schedule (menu_EventProgression
        // asks by the linking id).
        string ProgressionEventID(string id)
        {
            if (DataSet("ProgressionEvent")[id ?? string.Empty] != null)
            {
                return id;
            }
            return Linked(id, "ProgressionEvent").FirstOrDefault();
        }

        EventProgressRecord ProgressOf(Player p, string eventID)
        {
            if (!p.eventProgress.TryGetValue(eventID, out EventProgressRecord rec))
            {
                rec = new EventProgressRecord();
                p.eventProgress[eventID] = rec;
            }
            return rec;
        }

        // The player's progress as ProgressionEventProgress reads it: the shared progress is what all
        // the kept accounts made together; the daily actions start again at UTC midnight, and an event
        // whose actions are an item (the raid's tickets, dailyActionItemID) has it back up to its
        // maxDailyActions then.
        JObject ProgressJson(string eventID, Dictionary<int, int> itemsAdded = null)
        {
            JToken data = DataSet("ProgressionEvent")[eventID];
            EventProgressRecord rec = ProgressOf(P, eventID);
            long now = PlayerStore.Now();
            if (rec.actionsResetTS <= now)
            {
                rec.actionsUsed = 0;
                rec.actionsResetTS = (now / Day + 1) * Day;
                int ticket = (int?)data?["dailyActionItemID"] ?? 0;
                int have = P.items.TryGetValue(ticket, out int n) ? n : 0;
                if (ticket > 0 && have < ((int?)data["maxDailyActions"] ?? 0))
                {
                    ChangeItem(ticket, (int)data["maxDailyActions"] - have, itemsAdded ?? new Dictionary<int, int>());
                }
            }
            return new JObject
            {
                ["eventID"] = eventID,
                ["personalProgress"] = rec.personal,
                ["sharedProgress"] = Store.Players.Sum(pl => pl.eventProgress.TryGetValue(eventID, out EventProgressRecord r) ? r.personal : 0),
                ["dailyActions"] = new JObject
                {
                    ["maxDailyActions"] = (int?)data?["maxDailyActions"] ?? 0,
                    ["actionsUsed"] = rec.actionsUsed,
                    ["resetTimestamp"] = rec.actionsResetTS,
                },
                ["collectedGoals"] = new JArray(rec.collectedGoals),
            };
        }

        // The login carries the player's progress in each progression event of the schedule that has
        // begun (LoginManager reads allProgressionEventProgress; the team select reads it per hero).
        partial void AddEventsToLogin(Player p, JObject answer)
        {
            var all = new JObject();
            foreach (string id in Rows("ProgressionEvent").Select(e => (string)e["id"]))
            {
                string phase = PhaseOf(ScheduleOf(id));
                if (phase == "pre" || phase == "main" || phase == "post")
                {
                    all[id] = ProgressJson(id);
                }
            }
            answer["allProgressionEventProgress"] = all;
            answer["allBountyEventProgress"] = BountyProgress(Rows("BountyEvent").Select(b => (string)b["id"]));
            // The tickets given back at the day's reset.
            answer["userData"]["items"] = JObject.FromObject(p.items);
        }

        [Message("event.getProgressForEvent")]
        JObject GetProgressForEvent(JObject msg)
        {
            string eventID = ProgressionEventID((string)msg["eventID"]);
            if (eventID == null)
            {
                return Fail("no progression event " + (string)msg["eventID"]);
            }
            var itemsAdded = new Dictionary<int, int>();
            var answer = Ok();
            answer["progressionEventProgress"] = ProgressJson(eventID, itemsAdded);
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            return answer;
        }

        // A goal's reward: a personal goal once its count is reached, a shared one once the event's
        // main phase is over and everyone's count reached it; each goal once.
        [Message("event.collectProgressionEventReward")]
        JObject CollectProgressionReward(JObject msg)
        {
            string eventID = ProgressionEventID((string)msg["eventID"]);
            string goalID = (string)msg["goalID"];
            JToken goal = DataSet("ProgressionEventGoal")[goalID ?? string.Empty];
            if (eventID == null || goal == null || (string)goal["progressionEventID"] != eventID)
            {
                return Fail("no goal " + goalID + " in event " + (string)msg["eventID"]);
            }
            EventProgressRecord rec = ProgressOf(P, eventID);
            if (rec.collectedGoals.Contains(goalID))
            {
                return Fail("goal " + goalID + " already collected");
            }
            JObject progress = ProgressJson(eventID);
            bool shared = (string)goal["goalType"] == "shared";
            long reached = shared ? (long)progress["sharedProgress"] : rec.personal;
            if (reached < (long)goal["requiredCount"])
            {
                return Fail("goal " + goalID + " not reached: " + reached + " of " + (long)goal["requiredCount"]);
            }
            if (shared && PhaseOf(ScheduleOf(eventID)) != "post")
            {
                return Fail("shared goal " + goalID + " is given once the event is over");
            }
            rec.collectedGoals.Add(goalID);
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            GiveRewardItem((int)goal["rewardItemID"], 1, itemsAdded, unitsAdded);
            JObject answer = WithRewards(Ok(), itemsAdded, unitsAdded);
            answer["progressionEventProgress"] = ProgressJson(eventID);
            return answer;
        }

        // A reward item: a pack gives its recipe's results (the pack's own id), a hero item the
        // hero (its tokens if held), any other item itself.
        void GiveRewardItem(int itemID, int count, Dictionary<int, int> itemsAdded, JObject unitsAdded)
        {
            JToken item = DataSet("Item")[itemID.ToString()];
            const int PackCategory = 62;
            const int UnitCategory = 3;
            for (int n = 0; n < count; n++)
            {
                if ((int?)item?["category"] == PackCategory)
                {
                    GiveCraftResults(CraftResults(itemID), itemsAdded, unitsAdded);
                }
                else if ((int?)item?["category"] == UnitCategory)
                {
                    JToken hero = Rows("Character").FirstOrDefault(c => (int?)c["itemID"] == itemID);
                    if (hero != null && !HeldHeroTokens(itemID, (int)hero["classID"], itemsAdded))
                    {
                        AddHero(unitsAdded, (int)hero["classID"]);
                    }
                }
                else
                {
                    ChangeItem(itemID, 1, itemsAdded);
                }
            }
        }

        // ---- battles: a won battle adds to each current bounty-type progression event the points of
        // its rules (EnemiesKilled: value per enemy defeated, times the value of each HeroSurvives /
        // HasHero rule whose hero, intVariable, survived / fought); a raid battle adds the damage dealt
        // to the raid's progression event.

        [Message("battle.battleOver")]
        JObject EventBattleOver(JObject msg)
        {
            bool won = ((int?)msg["wavesDefeated"] ?? 0) >= 1000 && P.battleOverKey != null && (string)msg["battleOverKey"] == P.battleOverKey;
            int battleID = P.battleID;
            string raidID = P.raidBattle;
            JObject answer = BattleOver(msg);
            if (!(bool)answer["success"])
            {
                return answer;
            }
            P.raidBattle = null;
            var changed = new JObject();
            // A raid battle's end (the battle started as the raid's, the message naming the raid) adds the
            // titan's damage to the raid's progression event: the player's damage, and with everyone's the
            // titan's phase; the answer carries the raid's data (the ranks) as raidevent.getEventData does.
            if (raidID != null && (string)msg["eventID"] == raidID)
            {
                foreach (string pe in Linked((string)ScheduleOf(raidID)["linkingId"], "ProgressionEvent"))
                {
                    ProgressOf(P, pe).personal += (long)Math.Max(0, (double?)msg["damageDealt"] ?? 0);
                    changed[pe] = ProgressJson(pe);
                }
                answer["raidEventData"] = new JObject { [raidID] = RaidEventData(raidID) };
            }
            else if (won)
            {
                int defeated = msg["defeatedUnitIDs"]?.Count() ?? 0;
                var survival = (msg["unitSurvival"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                foreach (JObject pe in Rows("ProgressionEvent").Where(e => (string)e["progressionType"] == "bounty"))
                {
                    string id = (string)pe["id"];
                    if (PhaseOf(ScheduleOf(id)) != "main")
                    {
                        continue;
                    }
                    var rules = Rows("EventPointRules").Where(r => (string)r["eventID"] == id && RuleHolds(r, battleID)).ToList();
                    double points = rules.Where(r => (string)r["rule"] == "EnemiesKilled").Sum(r => ((double?)r["value"] ?? 0) * defeated);
                    foreach (JObject rule in rules)
                    {
                        int classID = (int?)rule["intVariable"] ?? 0;
                        bool holds = (string)rule["rule"] == "HeroSurvives" ? survival.Any(u => (int?)u["classID"] == classID && ((bool?)u["survived"] ?? false))
                            : (string)rule["rule"] == "HasHero" && survival.Any(u => (int?)u["classID"] == classID);
                        points *= holds ? ((double?)rule["value"] ?? 1) : 1;
                    }
                    // An event with daily actions counts each battle that adds to it as one, and
                    // adds nothing once the day's are spent.
                    int max = (int?)pe["maxDailyActions"] ?? 0;
                    EventProgressRecord rec = ProgressOf(P, id);
                    if (points > 0 && (max == 0 || (int)ProgressJson(id)["dailyActions"]["actionsUsed"] < max))
                    {
                        rec.personal += (long)points;
                        rec.actionsUsed += max > 0 ? 1 : 0;
                        changed[id] = ProgressJson(id);
                    }
                }
            }
            if (won && raidID == null)
            {
                int defeated = msg["defeatedUnitIDs"]?.Count() ?? 0;
                var bounties = Rows("BountyEvent").Select(b => (string)b["id"]).Where(b => PhaseOf(ScheduleOf(b)) == "main").ToList();
                foreach (string bounty in bounties)
                {
                    P.bountyKills[bounty] = (P.bountyKills.TryGetValue(bounty, out int k) ? k : 0) + defeated;
                }
                if (bounties.Count > 0)
                {
                    answer["allBountyEventProgress"] = BountyProgress(bounties);
                }
            }
            // A running xp event (its schedule's main phase, or the player's own window of a personal
            // one, and one of its periods) multiplies the battle's player experience by its BattleXP.
            double xp = ExpEventMultiplier();
            if (won && xp > 1 && answer["userExpAdded"] is JArray gained && gained.Count > 0)
            {
                long extra = (long)((int)gained[0] * (xp - 1));
                P.exp += extra;
                answer["userExpAdded"] = new JArray { (int)gained[0] + extra };
            }
            P.rolledHeroes.Clear();
            if (changed.Count > 0)
            {
                answer["allProgressionEventProgress"] = changed;
            }
            return answer;
        }

        double ExpEventMultiplier()
        {
            double multiplier = 1;
            foreach (JObject schedule in Schedule().Where(e => (string)e["event_type"] == "ExpEvent"))
            {
                bool personal = (bool?)schedule["isPersonal"] == true;
                long start = personal ? (P.personalEvents.TryGetValue((string)schedule["linkingId"] ?? string.Empty, out long s) ? s : -1)
                    : new DateTimeOffset(((DateTime)schedule["start"]).ToUniversalTime()).ToUnixTimeSeconds();
                bool running = personal ? start >= 0 && PlayerStore.Now() < start + (long)(((double?)schedule["personalDurationHours"] ?? 0) * 3600) : PhaseOf(schedule) == "main";
                long elapsed = PlayerStore.Now() - start;
                string id = (string)schedule["scheduleItemID"];
                if (running && Rows("ExpEventPeriod").Any(p => (string)p["expEventID"] == id && elapsed >= (int)p["timeOn"] && elapsed < (int)p["timeOff"]))
                {
                    multiplier *= (double?)DataSet("ExpEvent")[id]?["BattleXP"] ?? 1;
                }
            }
            return multiplier;
        }

        bool RuleHolds(JToken rule, int battleID)
        {
            int ruleBattle = (int?)rule["battleID"] ?? 0;
            int ruleZone = (int?)rule["zoneID"] ?? 0;
            return (ruleBattle == 0 || ruleBattle == battleID) && (ruleZone == 0 || ruleZone == ((int?)FindBattle(battleID)?["zoneID"] ?? 0));
        }

        // ---- bounties: a goal's reward once the player's kills reach it, the world reward once
        // everyone's kills reach the event's worldGoalNumber; each once.

        [Message("event.collectBountyEventGoalRewards")]
        JObject CollectBountyGoalReward(JObject msg)
        {
            string eventID = (string)msg["eventID"];
            JToken goal = DataSet("BountyEventGoal")[(string)msg["goalID"] ?? string.Empty];
            if (goal == null || (string)goal["bountyEventID"] != eventID)
            {
                return Fail("no goal " + (string)msg["goalID"] + " in bounty " + eventID);
            }
            int kills = P.bountyKills.TryGetValue(eventID, out int k) ? k : 0;
            return CollectBounty(eventID, (string)goal["id"], kills, (int)goal["killsRequired"], (int)goal["rewardItemID"]);
        }

        [Message("event.collectBountyEventWorldRewards")]
        JObject CollectBountyWorldReward(JObject msg)
        {
            string eventID = (string)msg["eventID"];
            JToken bounty = DataSet("BountyEvent")[eventID ?? string.Empty];
            if (bounty == null)
            {
                return Fail("no bounty event " + eventID);
            }
            int kills = Store.Players.Sum(p => p.bountyKills.TryGetValue(eventID, out int k) ? k : 0);
            return CollectBounty(eventID, "world", kills, (int)bounty["worldGoalNumber"], (int)bounty["worldGoalItemID"]);
        }

        JObject CollectBounty(string eventID, string what, int kills, int required, int rewardItemID)
        {
            if (!P.bountyCollected.ContainsKey(eventID))
            {
                P.bountyCollected[eventID] = new List<string>();
            }
            if (P.bountyCollected[eventID].Contains(what))
            {
                return Fail(what + " of " + eventID + " already collected");
            }
            if (kills < required)
            {
                return Fail(what + " of " + eventID + " not reached: " + kills + " of " + required);
            }
            P.bountyCollected[eventID].Add(what);
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            GiveRewardItem(rewardItemID, 1, itemsAdded, unitsAdded);
            JObject answer = WithRewards(Ok(), itemsAdded, unitsAdded);
            answer["allBountyEventProgress"] = BountyProgress(new[] { eventID });
            return answer;
        }

        // The player's progress in each bounty of the schedule that has begun, as BountyEventProgress reads
        // it: everyone's kills against the world goal, and one entry a goal with the player's kills and
        // whether its reward was taken.
        JObject BountyProgress(IEnumerable<string> eventIDs)
        {
            var all = new JObject();
            foreach (string id in eventIDs)
            {
                JToken bounty = DataSet("BountyEvent")[id];
                string phase = PhaseOf(ScheduleOf(id));
                if (bounty == null || !(phase == "pre" || phase == "main" || phase == "post"))
                {
                    continue;
                }
                int kills = P.bountyKills.TryGetValue(id, out int k) ? k : 0;
                List<string> collected = P.bountyCollected.TryGetValue(id, out List<string> c) ? c : new List<string>();
                all[id] = new JObject
                {
                    ["worldKills"] = Store.Players.Sum(p => p.bountyKills.TryGetValue(id, out int pk) ? pk : 0),
                    ["requiredKills"] = (int)bounty["worldGoalNumber"],
                    ["collectedWorldReward"] = collected.Contains("world") ? 1 : 0,
                    ["items"] = new JArray(Rows("BountyEventGoal").Where(g => (string)g["bountyEventID"] == id).Select(g => new JObject
                    {
                        ["ID"] = (int)g["goalIndex"],
                        ["eventID"] = id,
                        ["goalID"] = (string)g["id"],
                        ["kills"] = kills,
                        ["collected"] = collected.Contains((string)g["id"]) ? 1 : 0,
                    })),
                };
            }
            return all;
        }

        // ---- leaderboards: a leaderboard event ranks the kept accounts by their progress in the
        // progression events (and their trophies in the tournament) that share its linking id; the kept guilds
        // are ranked by their members' points.

        long PointsOf(Player p, string leaderboardID)
        {
            JObject schedule = ScheduleOf(leaderboardID);
            if (schedule == null)
            {
                return 0;
            }
            return Linked((string)schedule["linkingId"], "ProgressionEvent")
                .Sum(pe => p.eventProgress.TryGetValue(pe, out EventProgressRecord r) ? r.personal : 0)
                + (Linked((string)schedule["linkingId"], "TournamentEvent").Contains(p.tournament?.eventID) ? p.tournament.trophies : 0);
        }

        // A leaderboard event by its own id or by the id of an event linked to it.
        string LeaderboardID(string id)
        {
            if (DataSet("LeaderboardEvent")[id ?? string.Empty] != null)
            {
                return id;
            }
            JObject schedule = ScheduleOf(id);
            return schedule == null ? null : Linked((string)schedule["linkingId"], "LeaderboardEvent").FirstOrDefault();
        }

        List<JObject> Ranked(string leaderboardID)
        {
            var rows = Store.Players.Select(p => new { p, points = PointsOf(p, leaderboardID) })
                .Where(x => x.points > 0).OrderByDescending(x => x.points).ThenBy(x => x.p.userID).ToList();
            return rows.Select((x, i) => UserRow(x.p, x.points, i)).ToList();
        }

        // A player's leaderboard row: his guild's name and flag with his points.
        JObject UserRow(Player p, long points, int index)
        {
            GuildRecord g = GuildOf(p);
            return new JObject
            {
                ["userID"] = p.userID,
                ["username"] = p.username,
                ["level"] = AccountLevel(p),
                ["avatarID"] = p.avatarClassID,
                ["guildName"] = g?.name ?? string.Empty,
                ["guildFlagID"] = g?.flag ?? 0,
                ["points"] = points,
                ["rank"] = index + 1,
                ["index"] = index,
            };
        }

        // The kept guilds ranked by the points their members made in the leaderboard's events.
        List<JObject> RankedGuilds(string leaderboardID)
        {
            var rows = Store.State.guilds.Values
                .Select(g => new { g, points = g.members.Keys.Select(Store.Find).Where(p => p != null).Sum(p => PointsOf(p, leaderboardID)) })
                .Where(x => x.points > 0).OrderByDescending(x => x.points).ThenBy(x => x.g.guildID).ToList();
            return rows.Select((x, i) => new JObject
            {
                ["guildID"] = x.g.guildID,
                ["name"] = x.g.name,
                ["level"] = x.g.titans.TryGetValue(x.g.titanID, out GuildTitanRecord t) ? t.level : 1,
                ["flag"] = x.g.flag,
                ["points"] = x.points,
                ["rank"] = i + 1,
                ["index"] = i,
            }).ToList();
        }

        [Message("event.getLeaderboard")]
        [Message("event.getLeaderboardInUserRange")]
        JObject GetEventLeaderboard(JObject msg)
        {
            string id = LeaderboardID((string)msg["eventID"]);
            if (id == null)
            {
                return Fail("no leaderboard event " + (string)msg["eventID"]);
            }
            int start = Math.Max(0, (int?)msg["startIndex"] ?? 0);
            var answer = Ok();
            answer["users"] = new JArray(Ranked(id).Skip(start).Take(100).Select(u => WithRankDelta(id, u, "userID")));
            return answer;
        }

        [Message("event.getLeaderboardGuild")]
        [Message("event.getLeaderboardGuildInUserRange")]
        JObject GetEventGuildLeaderboard(JObject msg)
        {
            string id = LeaderboardID((string)msg["eventID"]);
            if (id == null)
            {
                return Fail("no leaderboard event " + (string)msg["eventID"]);
            }
            int start = Math.Max(0, (int?)msg["startIndex"] ?? 0);
            var answer = Ok();
            answer["guilds"] = new JArray(RankedGuilds(id).Skip(start).Take(100).Select(g => WithRankDelta(id, g, "guildID")));
            return answer;
        }

        // The player's row (personal) or his guild's (guild) on the leaderboard.
        JObject Ranking(string leaderboardID, string kind)
        {
            JObject mine = kind == "personal" ? Ranked(leaderboardID).FirstOrDefault(u => (int)u["userID"] == P.userID)
                : RankedGuilds(leaderboardID).FirstOrDefault(g => P.guildID != 0 && (int)g["guildID"] == P.guildID);
            bool rewarded = mine != null && Rows("LeaderboardEventReward").Any(r => (string)r["leaderboardEventID"] == leaderboardID && (string)r["type"] == kind
                && (int)r["startRank"] <= (int)mine["rank"] && (int)r["endRank"] >= (int)mine["rank"]);
            return new JObject
            {
                ["points"] = mine == null ? 0 : (long)mine["points"],
                ["rank"] = mine == null ? 0 : (int)mine["rank"],
                ["isRanked"] = rewarded,
                ["collected"] = P.leaderboardCollected.TryGetValue(leaderboardID, out List<string> got) && got.Contains(kind),
            };
        }

        [Message("event.getLeaderboardRanking")]
        [Message("event.getLeaderboardPointsAndRank")]
        JObject GetLeaderboardRanking(JObject msg)
        {
            string id = LeaderboardID((string)msg["eventID"]);
            if (id == null)
            {
                return Fail("no leaderboard event " + (string)msg["eventID"]);
            }
            var answer = Ok();
            answer["userRanking"] = Ranking(id, "personal");
            answer["guildRanking"] = Ranking(id, "guild");
            answer["rank_info"] = answer["userRanking"].DeepClone();
            answer["guild_points"] = answer["guildRanking"]["points"];
            answer["guild_rank"] = answer["guildRanking"]["rank"];
            return answer;
        }

        [Message("event.collectPersonalLeaderboardReward")]
        JObject CollectPersonalLeaderboardReward(JObject msg)
        {
            return CollectLeaderboardReward((string)msg["eventID"], "personal");
        }

        [Message("event.collectGuildLeaderboardReward")]
        JObject CollectGuildLeaderboardReward(JObject msg)
        {
            return CollectLeaderboardReward((string)msg["eventID"], "guild");
        }

        // A rank's reward, once the leaderboard's main phase is over.
        JObject CollectLeaderboardReward(string eventID, string kind)
        {
            string id = LeaderboardID(eventID);
            if (id == null)
            {
                return Fail("no leaderboard event " + eventID);
            }
            if (PhaseOf(ScheduleOf(id)) != "post")
            {
                return Fail("leaderboard " + id + " is not over");
            }
            JObject ranking = Ranking(id, kind);
            if (!(bool)ranking["isRanked"] || (bool)ranking["collected"])
            {
                return Fail((bool)ranking["collected"] ? "already collected" : "no " + kind + " rank with a reward");
            }
            JToken reward = Rows("LeaderboardEventReward").First(r => (string)r["leaderboardEventID"] == id && (string)r["type"] == kind
                && (int)r["startRank"] <= (int)ranking["rank"] && (int)r["endRank"] >= (int)ranking["rank"]);
            if (!P.leaderboardCollected.ContainsKey(id))
            {
                P.leaderboardCollected[id] = new List<string>();
            }
            P.leaderboardCollected[id].Add(kind);
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            GiveRewardItem((int)reward["itemID"], 1, itemsAdded, unitsAdded);
            return WithRewards(Ok(), itemsAdded, unitsAdded);
        }

        // A guild's members with their points on the leaderboard (the guild members menu of an event).
        [Message("event.getGuildUserPoints")]
        JObject GetGuildUserPoints(JObject msg)
        {
            string id = LeaderboardID((string)msg["eventID"]);
            if (id == null || !Store.State.guilds.TryGetValue((int?)msg["guildID"] ?? 0, out GuildRecord g))
            {
                return Fail(id == null ? "no leaderboard event " + (string)msg["eventID"] : "no guild " + (int?)msg["guildID"]);
            }
            var members = g.members.Keys.Select(Store.Find).Where(p => p != null).Select(p => new { p, points = PointsOf(p, id) })
                .OrderByDescending(x => x.points).ThenBy(x => x.p.userID).ToList();
            var answer = Ok();
            answer["users"] = new JArray(members.Select((x, i) => UserRow(x.p, x.points, i)));
            return answer;
        }

        // ---- dice: a die of the current dice event (DiceEventItem) is spent and puts a random owned
        // hero, not already in the team, in the slot.

        [Message("event.diceRollHero")]
        JObject DiceRollHero(JObject msg)
        {
            int dieItem = (int)msg["usedItemID"];
            int slot = (int)msg["slot"];
            bool current = Rows("DiceEvent").Any(d => PhaseOf(ScheduleOf((string)d["id"])) == "main"
                && (d["itemIDs"] ?? new JArray()).Any(i => (int?)DataSet("DiceEventItem")[(string)i]?["itemID"] == dieItem));
            if (!current)
            {
                return Fail("item " + dieItem + " is no die of a current dice event");
            }
            if (!P.items.TryGetValue(dieItem, out int have) || have < 1)
            {
                return Fail("not enough of " + dieItem);
            }
            var taken = new HashSet<int>(msg["selectedUnitIDs"]?.ToObject<int[]>() ?? new int[0]);
            foreach (var kv in P.rolledHeroes.Where(kv => kv.Key != slot))
            {
                taken.Add(kv.Value[0]);
            }
            var pool = P.units.Keys.Where(u => !taken.Contains(u)).ToList();
            if (pool.Count == 0)
            {
                return Fail("no hero left to roll");
            }
            var itemsAdded = new Dictionary<int, int>();
            ChangeItem(dieItem, -1, itemsAdded);
            int unitID = pool[random.Next(pool.Count)];
            P.rolledHeroes[slot] = new[] { unitID, dieItem };
            var answer = Ok();
            answer["unitID"] = unitID;
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            return answer;
        }

        [Message("event.clearRolledHeroes")]
        JObject ClearRolledHeroes(JObject msg)
        {
            P.rolledHeroes.Clear();
            return Ok();
        }

        [Message("event.clearRolledHeroSlot")]
        JObject ClearRolledHeroSlot(JObject msg)
        {
            P.rolledHeroes.Remove((int)msg["slot"]);
            return Ok();
        }

        // ---- raids: each player's team for each titan phase of the raid, changeable until the titan
        // reaches that phase (a damage-driven raid's one team: while the raid runs); the phase is the one
        // the raid's progression (everyone's damage) is in.

        string TitanPhase(string raidID)
        {
            JObject schedule = ScheduleOf(raidID);
            string pe = schedule == null ? null : Linked((string)schedule["linkingId"], "ProgressionEvent").FirstOrDefault();
            long shared = pe == null ? 0 : Store.Players.Sum(pl => pl.eventProgress.TryGetValue(pe, out EventProgressRecord r) ? r.personal : 0);
            var phases = Rows("RaidEventPhase").Where(ph => (string)ph["eventID"] == raidID)
                .Select(ph => new { name = (string)ph["phase"], need = (long?)DataSet("ProgressionEventGoal")[(string)ph["progressionEventGoalID"] ?? string.Empty]?["requiredCount"] ?? 0 })
                .OrderBy(ph => ph.need).ToList();
            return phases.Count == 0 ? "Invalid" : (phases.FirstOrDefault(ph => shared < ph.need) ?? phases.Last()).name;
        }

        static readonly string[] TitanPhases = { "Invalid", "Dormant", "Passive", "Awoken", "Enraged" };

        // The phase a team is kept under: a damage-driven raid's (RaidEvent's PhaseDriver, Damage when unset, as
        // the game reads it) one team has no titan phase and is kept under Invalid; a time-driven raid's under its phase.
        string TeamPhase(string raidID, string phase)
        {
            return ((string)DataSet("RaidEvent")[raidID]?["PhaseDriver"] ?? "Damage") == "Damage" ? "Invalid" : phase;
        }

        // A raid is fought by a guild: its members' teams are the ones the player sees and fights beside.
        bool SameGuild(Player other)
        {
            return other.userID == P.userID || (P.guildID != 0 && other.guildID == P.guildID);
        }

        // The guild mates with heroes in their team for the titan's phase, by user id.
        List<Player> RaidTeamOwners(string raidID, string phase)
        {
            return Store.Players.Where(p => p.userID != P.userID && SameGuild(p) && p.raidTeams.TryGetValue(raidID, out var t)
                && t.TryGetValue(TeamPhase(raidID, phase), out int[] team) && team.Any(p.units.ContainsKey)).OrderBy(p => p.userID).ToList();
        }

        // The guild mate whose team for the titan's phase the player fights beside: the one his last team
        // skip moved to, else the first (by user id).
        Player NextRaidTeamOwner(string raidID, string phase)
        {
            List<Player> owners = RaidTeamOwners(raidID, phase);
            return owners.FirstOrDefault(p => p.userID == RaidSkips(raidID).teamUserID) ?? owners.FirstOrDefault();
        }

        // The day's team skips (data/server/raid.json's teamSkips: perDay, coinCost), counted again from
        // UTC midnight.
        JObject TeamSkipRules => (Store.ReadData("server/raid.json") as JObject)?["teamSkips"] as JObject ?? new JObject();

        RaidSkipRecord RaidSkips(string raidID)
        {
            if (!P.raidSkips.TryGetValue(raidID, out RaidSkipRecord rec))
            {
                P.raidSkips[raidID] = rec = new RaidSkipRecord();
            }
            long now = PlayerStore.Now();
            if (rec.resetTS <= now)
            {
                rec.used = 0;
                rec.resetTS = (now / Day + 1) * Day;
            }
            return rec;
        }

        // ---- the raid's boost: kept for the player's guild; its level falls one step each decayPeriod of
        // the level's tier (gsbindata/RaidEventBoostTier), as RaidEventBoostData reads it.

        string RaidBoostKey(string raidID) => raidID + "/" + (P.guildID != 0 ? P.guildID.ToString() : "u" + P.userID);

        RaidBoostRecord RaidBoost(string raidID)
        {
            RaidBoostRecord boost = Store.State.raidBoosts.TryGetValue(RaidBoostKey(raidID), out RaidBoostRecord kept) ? kept : new RaidBoostRecord();
            var tiers = Rows("RaidEventBoostTier").Where(t => (string)t["eventID"] == raidID).ToList();
            long now = PlayerStore.Now();
            while (boost.level > 0)
            {
                JToken tier = tiers.FirstOrDefault(t => (int)t["minLevel"] <= boost.level && boost.level <= (int)t["maxLevel"]);
                long next = boost.lastLevelTS + ((long?)tier?["decayPeriod"] ?? 0);
                if (tier == null || next > now)
                {
                    break;
                }
                boost.level--;
                boost.lastLevelTS = next;
            }
            return boost;
        }

        // The raid whose current titan phase is fought in this battle (RaidEventPhase's battleID), while
        // the raid's main phase runs; null for any other battle.
        string RaidOfBattle(int battleID)
        {
            return Rows("RaidEventPhase").Where(ph => (int?)ph["battleID"] == battleID && PhaseOf(ScheduleOf((string)ph["eventID"])) == "main"
                && TitanPhase((string)ph["eventID"]) == (string)ph["phase"]).Select(ph => (string)ph["eventID"]).FirstOrDefault();
        }

        // A raid battle (battle.battleStart of the titan phase's battle): the player's own heroes and those
        // of the guild mate's team he fights beside; it spends one of the raid's daily action items (the
        // raid ticket, RaidEvent's DailyActionItemID), no stamina.
        JObject RaidBattleStart(JObject msg, string raidID)
        {
            int battleID = (int)msg["battleID"];
            int[] unitIDs = msg["unitIDs"]?.ToObject<int[]>() ?? new int[0];
            string phase = TeamPhase(raidID, TitanPhase(raidID));
            Player ally = NextRaidTeamOwner(raidID, phase);
            int[] allyUnits = ally == null ? new int[0] : ally.raidTeams[raidID][phase];
            if (!unitIDs.Any(P.units.ContainsKey) || unitIDs.Any(u => !P.units.ContainsKey(u) && !allyUnits.Contains(u)))
            {
                return Fail("heroes neither the player's nor in his guild ally's team for " + phase);
            }
            int ticket = (int?)DataSet("RaidEvent")[raidID]?["DailyActionItemID"] ?? 0;
            if (ticket > 0 && (!P.items.TryGetValue(ticket, out int have) || have < 1))
            {
                return Fail("no raid ticket (item " + ticket + ")");
            }
            var itemsAdded = new Dictionary<int, int>();
            if (ticket > 0)
            {
                ChangeItem(ticket, -1, itemsAdded);
            }
            P.battleOverKey = Guid.NewGuid().ToString("N");
            P.battleID = battleID;
            P.raidBattle = raidID;
            var answer = Ok();
            answer["battleOverKey"] = P.battleOverKey;
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            return answer;
        }

        JObject RaidEventData(string raidID)
        {
            var teams = new JObject();
            foreach (Player p in Store.Players.Where(SameGuild))
            {
                if (!p.raidTeams.TryGetValue(raidID, out Dictionary<string, int[]> byPhase))
                {
                    continue;
                }
                foreach (var kv in byPhase)
                {
                    // A phase's object is set once: set again, the kept one would be a copy.
                    if (!(teams[kv.Key] is JObject phaseTeams))
                    {
                        teams[kv.Key] = phaseTeams = new JObject();
                    }
                    phaseTeams[p.userID.ToString()] = new JArray(kv.Value.Where(p.units.ContainsKey).Select(u => new JObject
                    {
                        ["userID"] = p.userID,
                        ["unitID"] = u,
                        ["classID"] = p.units[u].classID,
                        ["rank"] = p.units[u].rank,
                        ["exp"] = p.units[u].exp,
                        ["unitKeys"] = JObject.FromObject(p.units[u].unitKeys),
                        ["userName"] = p.username,
                        ["userLevel"] = AccountLevel(p),
                        ["vipPoints"] = p.vipPoints,
                        ["avatarID"] = p.avatarClassID,
                    }));
                }
            }
            string phase = TitanPhase(raidID);
            int next = NextRaidTeamOwner(raidID, phase)?.userID ?? 0;
            string board = LeaderboardID(raidID) ?? string.Empty;
            return new JObject
            {
                ["eventID"] = raidID,
                ["personalRank"] = (int)Ranking(board, "personal")["rank"],
                ["guildRank"] = (int)Ranking(board, "guild")["rank"],
                ["boost"] = new JObject { ["eventID"] = raidID, ["currentLevel"] = RaidBoost(raidID).level, ["lastLevelTSAsUnixTimestamp"] = RaidBoost(raidID).lastLevelTS },
                ["teams"] = teams,
                ["votes"] = new JArray(Store.State.raidVotes.Where(v => (string)v["eventID"] == raidID)),
                ["nextTeamUserID"] = next,
                ["teamSkipsLeft"] = Math.Max(0, ((int?)TeamSkipRules["perDay"] ?? 0) - RaidSkips(raidID).used),
                ["teamSkipCost"] = (int?)TeamSkipRules["coinCost"] ?? 0,
            };
        }

        JObject RaidAnswer(string raidID)
        {
            if (raidID == null || DataSet("RaidEvent")[raidID] == null)
            {
                return Fail("no raid event " + raidID);
            }
            var answer = Ok();
            answer["raidEventData"] = new JObject { [raidID] = RaidEventData(raidID) };
            return answer;
        }

        [Message("raidevent.getEventData")]
        [Message("raidevent.getGuildTeams")]
        [Message("raidevent.getGuildBoost")]
        [Message("raidevent.getVotes")]
        JObject GetRaidEventData(JObject msg)
        {
            return RaidAnswer((string)msg["eventID"]);
        }

        [Message("raidevent.updateUserTeam")]
        JObject UpdateRaidTeam(JObject msg)
        {
            string raidID = (string)msg["eventID"];
            string phase = (string)msg["phase"];
            int[] unitIDs = msg["unitIDs"]?.ToObject<int[]>() ?? new int[0];
            JToken raid = raidID == null ? null : DataSet("RaidEvent")[raidID];
            if (raid == null)
            {
                return Fail("no raid event " + raidID);
            }
            string state = PhaseOf(ScheduleOf(raidID));
            if (Array.IndexOf(TitanPhases, phase) < 1 || !(state == "pre" || (state == "main" && (TeamPhase(raidID, phase) == "Invalid" || Array.IndexOf(TitanPhases, TitanPhase(raidID)) < Array.IndexOf(TitanPhases, phase)))))
            {
                return Fail("the team for " + phase + " can no longer be changed");
            }
            phase = TeamPhase(raidID, phase);
            if (unitIDs.Any(u => !P.units.ContainsKey(u)) || unitIDs.Distinct().Count() != unitIDs.Length || unitIDs.Length > ((int?)raid["UserDonatedHeroes"] ?? 4))
            {
                return Fail("heroes not owned or too many");
            }
            if (!P.raidTeams.ContainsKey(raidID))
            {
                P.raidTeams[raidID] = new Dictionary<string, int[]>();
            }
            P.raidTeams[raidID][phase] = unitIDs;
            Store.State.raidVotes.RemoveAll(v => (string)v["eventID"] == raidID && (string)v["phase"] == phase && (int)v["votedForUserID"] == P.userID);
            return RaidAnswer(raidID);
        }

        [Message("raidevent.castVote")]
        JObject CastRaidVote(JObject msg)
        {
            string raidID = (string)msg["eventID"];
            string phase = (string)msg["phase"];
            int votedFor = (int)msg["votedForUserID"];
            Player other = Store.Find(votedFor);
            if (other == null || !other.raidTeams.TryGetValue(raidID ?? string.Empty, out var t) || !t.ContainsKey(phase ?? string.Empty))
            {
                return Fail("no team of " + votedFor + " for " + phase);
            }
            Store.State.raidVotes.RemoveAll(v => (string)v["eventID"] == raidID && (string)v["phase"] == phase && (int)v["voterUserID"] == P.userID && (int)v["votedForUserID"] == votedFor);
            Store.State.raidVotes.Add(new JObject
            {
                ["guildID"] = 0,
                ["eventID"] = raidID,
                ["phase"] = phase,
                ["voterUserID"] = P.userID,
                ["votedForUserID"] = votedFor,
                ["vote"] = Math.Max(-1, Math.Min(1, (int)msg["vote"])),
            });
            return RaidAnswer(raidID);
        }

        // A rage potion (an item of category 28) raises the guild's boost by its val0 levels, up to the
        // raid's highest tier; the potion is spent.
        [Message("raidevent.useBoostItem")]
        JObject UseRaidBoostItem(JObject msg)
        {
            string raidID = (string)msg["eventID"];
            int itemID = (int)msg["itemID"];
            JToken item = DataSet("Item")[itemID.ToString()];
            int max = Rows("RaidEventBoostTier").Where(t => (string)t["eventID"] == raidID).Select(t => (int)t["maxLevel"]).DefaultIfEmpty(0).Max();
            if (raidID == null || DataSet("RaidEvent")[raidID] == null || PhaseOf(ScheduleOf(raidID)) != "main")
            {
                return Fail("no running raid event " + raidID);
            }
            if ((int?)item?["category"] != 28 || !P.items.TryGetValue(itemID, out int have) || have < 1)
            {
                return Fail("no rage potion " + itemID);
            }
            RaidBoostRecord boost = RaidBoost(raidID);
            if (boost.level >= max)
            {
                return Fail("the raid's boost is at its highest level");
            }
            var itemsAdded = new Dictionary<int, int>();
            ChangeItem(itemID, -1, itemsAdded);
            boost.level = Math.Min(max, boost.level + Math.Max(1, (int)item["val0"]));
            boost.lastLevelTS = PlayerStore.Now();
            Store.State.raidBoosts[RaidBoostKey(raidID)] = boost;
            JObject answer = RaidAnswer(raidID);
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            return answer;
        }

        // A team skip moves the player to the next guild mate's team for the phase (after the last, the
        // first again), spending one of the day's skips and its coins.
        [Message("raidevent.skipTeam")]
        JObject SkipRaidTeam(JObject msg)
        {
            string raidID = (string)msg["eventID"];
            if (raidID == null || DataSet("RaidEvent")[raidID] == null)
            {
                return Fail("no raid event " + raidID);
            }
            RaidSkipRecord skips = RaidSkips(raidID);
            int cost = (int?)TeamSkipRules["coinCost"] ?? 0;
            List<Player> owners = RaidTeamOwners(raidID, (string)msg["phase"] ?? TitanPhase(raidID));
            Player current = NextRaidTeamOwner(raidID, (string)msg["phase"] ?? TitanPhase(raidID));
            if (skips.used >= ((int?)TeamSkipRules["perDay"] ?? 0))
            {
                return Fail("no team skips left");
            }
            if (owners.Count < 2)
            {
                return Fail("no other guild mate's team to skip to");
            }
            const int Coins = 2;
            long coins = P.currency.TryGetValue(Coins, out long c) ? c : 0;
            if (coins < cost)
            {
                return Fail("not enough coins for a team skip: " + coins + " of " + cost);
            }
            P.currency[Coins] = coins - cost;
            skips.used++;
            skips.teamUserID = (owners.FirstOrDefault(p => p.userID > current.userID) ?? owners[0]).userID;
            JObject answer = RaidAnswer(raidID);
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        // ---- the arena challenge: while it runs, each PvP kill of the day up to its kill_max gives one of its
        // event_item (for its store: ArenaChallengeButtons' gacha box); the day's kills are the PvP day's
        // (pvpDailyKills, this match's already counted). The items given, as pvp.matchOver's itemsAdded.
        JArray ArenaChallengeKills(int kills)
        {
            var itemsAdded = new Dictionary<int, int>();
            foreach (JObject arena in Rows("ArenaChallengeEvent").OfType<JObject>().Where(e => PhaseOf(ScheduleOf((string)e["id"])) == "main"))
            {
                int max = (int?)arena["kill_max"] ?? 0;
                int given = Math.Min(P.pvpDailyKills, max) - Math.Min(Math.Max(0, P.pvpDailyKills - kills), max);
                if (given > 0)
                {
                    ChangeItem((int)arena["event_item"], given, itemsAdded);
                }
            }
            return ItemsAdded(itemsAdded);
        }

        // ---- personal events: the schedule entries whose linking id names the personal event
        // (GSPersonalEvent), for the player from the first time it was asked, lasting their
        // personalDurationHours.

        [Message("village.getPersonalEventSchedule")]
        JObject GetPersonalEventSchedule(JObject msg)
        {
            string id = (string)msg["personalEventID"];
            if (id == null || DataSet("PersonalEvent")[id] == null)
            {
                return Fail("no personal event " + id);
            }
            if (!P.personalEvents.TryGetValue(id, out long started))
            {
                started = PlayerStore.Now();
                P.personalEvents[id] = started;
            }
            var schedule = new JObject();
            foreach (JObject entry in Schedule().Where(s => (bool?)s["isPersonal"] == true && (string)s["linkingId"] == id))
            {
                var mine = (JObject)entry.DeepClone();
                DateTime start = DateTimeOffset.FromUnixTimeSeconds(started).UtcDateTime;
                mine["start"] = start;
                mine["end"] = start.AddHours((double?)entry["personalDurationHours"] ?? 0);
                schedule[(string)entry["id"]] = mine;
            }
            var answer = Ok();
            answer["personalEventSchedule"] = schedule;
            return answer;
        }
    }
}
