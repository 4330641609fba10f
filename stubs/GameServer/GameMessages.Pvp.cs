// The game server's arena (pvp.*): every kept account is in it. An account defends with the team it
// last set (pvp.setPVPDefender: the team it last attacked with) or, before it set one, with its
// strongest heroes (rank, then experience); its opponents are the other accounts, the one nearest in
// trophies first. A match's end moves the trophies of both sides by their difference (gsbindata
// Properties "pvp trophy k factor" and "pvp trophy rating scale", as a rating) and logs it for both.
// The week's brawl is the accounts of the player's league (bindata/PvpDB tiers by trophies), ranked by
// trophies; the world ranking is every account (an ended season's: those who stood in it). Each account
// keeps its trophies of each week it fought in (attacking or defending); once such a week is over,
// pvp.getEndedBrawl reports it once: its league as it stood at the week's end, the player's final rank,
// and the rank's reward (gsbindata TournamentWeekReward: an item, coins, crowns), handed out with it; a
// rank-1 row without an item gives the league's hero of the week (pvp.json's weekHeroes, sent with the brawl).
// The seasons are data/server/pvp.json's (ID, StartWeek, WeeksPerSeason: its weeks, the last of them
// the big brawl); an account stands in a season it fought in, ranked among those who did by its trophies
// at the season's end (so far, while it runs). The brawl carries the season running, or first the
// earliest ended one the player fought in and has not collected, whose rank is then final (isRanked);
// pvp.getEndedBrawl tells of that one too, and pvp.claimBigBrawlRewards hands out its rank's reward once
// (gsbindata BigTournamentWeekReward: the season's first row, in the data's order, whose rankMin is at
// least the rank or is 0, as the game reads it) and keeps the rank's lifetime award.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class PvpMatch
    {
        public int pvpID;
        public int oppID;
        public int stolen;
    }

    // What an account did in one brawl week: its trophies before the week's first match and after its last.
    public class PvpWeekRecord
    {
        public long week;
        public int startTrophies;
        public int trophies;
        public bool collected;
    }

    public partial class Player
    {
        public List<PvpWeekRecord> pvpWeeks = new List<PvpWeekRecord>();
        public List<int> pvpSeasonsCollected = new List<int>();
        public int pvpTrophies;
        public List<int> pvpDefenders = new List<int>();
        public int pvpDailyKills;
        public long pvpChestResetTS;
        public int pvpRefreshCount;
        public int pvpOpponentID;
        public PvpMatch pvpMatch;
        public List<JObject> pvpLogs = new List<JObject>();
    }

    public partial class ServerState
    {
        public int nextPvpID = 1;
    }

    public partial class GameMessages
    {
        const int MaxDefenders = 4;
        const int MaxPvpLogs = 30;
        const long PvpWeek = 7 * 24 * 3600;
        const long PvpDay = 24 * 3600;
        // The season's lifetime awards' linking id (gsbindata LifetimeAward).
        const string PvpSeasonAward = "pvp_season";

        [Message("pvp.postLogin")]
        JObject PvpPostLogin(JObject msg)
        {
            ResetDailyKills(P);
            var answer = Ok();
            answer["postLoginPvpData"] = new JObject
            {
                ["pvpDefenders"] = Arr(Defenders(P)),
                ["numTrophies"] = P.pvpTrophies,
                ["pvpDailyKills"] = P.pvpDailyKills,
                ["pvpChestResetTS"] = P.pvpChestResetTS,
                ["pvpTier"] = PvpTier(P.pvpTrophies),
            };
            return answer;
        }

        [Message("pvp.getBrawl")]
        JObject PvpGetBrawl(JObject msg)
        {
            int tier = PvpTier(P.pvpTrophies);
            if (tier == 0)
            {
                return Fail("no league for " + P.pvpTrophies + " trophies");
            }
            long week = PlayerStore.Now() / PvpWeek;
            var users = RankedUsers(Store.Players.Where(p => PvpTier(p.pvpTrophies) == tier));
            var answer = Ok();
            answer["brawl"] = new JObject
            {
                ["tier"] = tier,
                ["week"] = week,
                ["start"] = week * PvpWeek,
                ["end"] = (week + 1) * PvpWeek,
                ["secondsUntilEnd"] = (week + 1) * PvpWeek - PlayerStore.Now(),
                ["users"] = users,
            };
            JObject season = EndedSeason(P) ?? Seasons().FirstOrDefault(s => (long)s["StartWeek"] <= week && week < SeasonEnd(s));
            if (season != null)
            {
                answer["brawl"]["season"] = SeasonJson(season, P);
            }
            answer["hasEndedBrawl"] = EndedWeek(P) != null;
            answer["pvpTier"] = tier;
            answer["weekHeroRewardIDs"] = WeekHeroes();
            return answer;
        }

        // The player's earliest ended week not yet reported, with its rewards: given once; and the earliest
        // ended season whose rewards are not yet collected.
        [Message("pvp.getEndedBrawl")]
        JObject PvpGetEndedBrawl(JObject msg)
        {
            PvpWeekRecord ended = EndedWeek(P);
            JObject season = EndedSeason(P);
            if (ended == null && season == null)
            {
                return Fail("no ended week's or season's rewards left for this player");
            }
            var answer = Ok();
            answer["week"] = PlayerStore.Now() / PvpWeek;
            if (season != null)
            {
                answer["season"] = SeasonJson(season, P);
            }
            if (ended == null)
            {
                return answer;
            }
            long week = ended.week;
            int tier = PvpTier(ended.trophies);
            var users = RankedUsers(Store.Players.Where(p => p.creationTimestamp < (week + 1) * PvpWeek && PvpTier(TrophiesAtWeekEnd(p, week)) == tier),
                p => TrophiesAtWeekEnd(p, week));
            int rank = (int)users.First(u => (int)u["userID"] == P.userID)["rank"];
            ended.collected = true;
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            var curAdded = Arr();
            JToken reward = Rows("TournamentWeekReward").FirstOrDefault(r => (int)r["tier"] == tier && (int)r["rankMin"] <= rank && rank <= (int)r["rankMax"]);
            if (reward != null)
            {
                GiveItem((int?)reward["itemID"] ?? 0, 1, curAdded, itemsAdded);
                JToken hero = (int?)reward["itemID"] > 0 || (int)reward["rankMax"] != 1 ? null : Data("Character")[(string)WeekHeroes()[tier.ToString()] ?? string.Empty];
                if (hero != null)
                {
                    GiveCraftResults(new List<JToken> { new JObject { ["itemID"] = hero["itemID"] } }, itemsAdded, unitsAdded);
                }
                GiveCurrency(2, (int?)reward["coins"] ?? 0, curAdded);
                GiveCurrency(1, (int?)reward["crowns"] ?? 0, curAdded);
            }
            answer["endedBrawl"] = new JObject
            {
                ["tier"] = tier,
                ["week"] = week,
                ["start"] = week * PvpWeek,
                ["end"] = (week + 1) * PvpWeek,
                ["secondsUntilEnd"] = 0,
                ["users"] = users,
            };
            answer["rank_info"] = new JObject { ["points"] = ended.trophies, ["rank"] = rank, ["isRanked"] = true, ["collected"] = false };
            answer["curAdded"] = curAdded;
            return WithRewards(answer, itemsAdded, unitsAdded);
        }

        [Message("pvp.getBigBrawlRankings")]
        JObject PvpWorldRankings(JObject msg)
        {
            int min = Math.Max(0, (int?)msg["minRank"] ?? 0);
            int max = (int?)msg["maxRank"] ?? 100;
            var rows = Arr();
            JObject season = Seasons().FirstOrDefault(s => (int)s["ID"] == ((int?)msg["seasonID"] ?? 0) && SeasonEnd(s) <= PlayerStore.Now() / PvpWeek);
            foreach (JObject user in season != null ? SeasonUsers(season) : RankedUsers(Store.Players))
            {
                int rank = (int)user["rank"];
                if (rank > min && rank <= Math.Max(max, min + 1))
                {
                    rows.Add(new JObject { ["user"] = user, ["tier"] = PvpTier((int)user["trophies"]), ["index"] = rows.Count });
                }
            }
            var answer = Ok();
            answer["leaderboardUsers"] = rows;
            return answer;
        }

        [Message("pvp.claimBigBrawlRewards")]
        JObject PvpClaimSeasonRewards(JObject msg)
        {
            JObject season = EndedSeason(P);
            if (season == null)
            {
                return Fail("no ended season's rewards left for this player");
            }
            int id = (int)season["ID"];
            int rank = (int)SeasonUsers(season).First(u => (int)u["userID"] == P.userID)["rank"];
            P.pvpSeasonsCollected.Add(id);
            KeepLifetimeAward(PvpSeasonAward, rank);
            var itemsAdded = new Dictionary<int, int>();
            var curAdded = Arr();
            JToken reward = Rows("BigTournamentWeekReward").FirstOrDefault(r => (int)r["seasonID"] == id && (rank <= (int)r["rankMin"] || (int)r["rankMin"] == 0));
            if (reward != null)
            {
                GiveItem((int)reward["itemID"], 1, curAdded, itemsAdded);
            }
            var answer = Ok();
            answer["curAdded"] = curAdded;
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        // The opponent offered stays until a refresh or a match; none when no other account has heroes.
        [Message("pvp.getOpponents")]
        JObject PvpGetOpponents(JObject msg)
        {
            var candidates = OpponentCandidates();
            Player opp = candidates.FirstOrDefault(p => p.userID == P.pvpOpponentID) ?? candidates.FirstOrDefault();
            return OpponentAnswer(opp);
        }

        // A new opponent (the next one by trophies) costs coins: (refreshes ^ exponent + min) * (1 + (level - 1)
        // * multiplier), as the game shows it.
        [Message("pvp.refreshOpponents")]
        JObject PvpRefreshOpponents(JObject msg)
        {
            var candidates = OpponentCandidates();
            if (candidates.Count == 0)
            {
                return OpponentAnswer(null);
            }
            int cost = (int)Math.Ceiling((Math.Pow(P.pvpRefreshCount, PropertyNumber("pvp refresh cost exponent"))
                + PropertyNumber("pvp refresh cost min")) * (1 + (AccountLevel(P) - 1) * PropertyNumber("pvp refresh cost player level multiplier")));
            long coins = P.currency.TryGetValue(2, out long c) ? c : 0;
            if (coins < cost)
            {
                return Fail("not enough coins for a new opponent");
            }
            P.currency[2] = coins - cost;
            P.pvpRefreshCount++;
            int at = candidates.FindIndex(p => p.userID == P.pvpOpponentID);
            var answer = OpponentAnswer(candidates[(at + 1) % candidates.Count]);
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        [Message("pvp.setPVPDefender")]
        JObject PvpSetDefender(JObject msg)
        {
            var defenders = msg["defenders"]?.ToObject<List<int>>() ?? new List<int>();
            if (defenders.Count == 0 || defenders.Count > MaxDefenders || defenders.Distinct().Count() != defenders.Count || defenders.Any(u => !P.units.ContainsKey(u)))
            {
                return Fail("defenders must be 1 to " + MaxDefenders + " owned heroes");
            }
            P.pvpDefenders = defenders;
            return Ok();
        }

        [Message("pvp.startMatch")]
        JObject PvpStartMatch(JObject msg)
        {
            int oppID = (int)msg["oppID"];
            Player opp = OpponentCandidates().FirstOrDefault(p => p.userID == oppID);
            if (opp == null)
            {
                return Fail("no opponent " + oppID);
            }
            P.pvpMatch = new PvpMatch { pvpID = Store.State.nextPvpID++, oppID = oppID };
            var answer = Ok();
            answer["pvpID"] = P.pvpMatch.pvpID;
            answer["stealTokenCounts"] = Arr(P.pvpMatch.stolen);
            return answer;
        }

        // The winner gains k * (1 - his expected score), the loser loses as much (down to none).
        [Message("pvp.matchOver")]
        JObject PvpMatchOver(JObject msg)
        {
            PvpMatch match = P.pvpMatch;
            if (match == null || (int)msg["pvpID"] != match.pvpID || (int)msg["oppID"] != match.oppID)
            {
                return Fail("no match " + msg["pvpID"] + " started");
            }
            Player opp = Store.Find(match.oppID);
            bool win = ((int?)msg["win"] ?? 0) == 1;
            Player winner = win ? P : opp, loser = win ? opp : P;
            double expected = 1 / (1 + Math.Pow(10, (loser.pvpTrophies - winner.pvpTrophies) / PropertyNumber("pvp trophy rating scale")));
            int change = Math.Max(1, (int)Math.Round(PropertyNumber("pvp trophy k factor") * (1 - expected)));
            int lost = Math.Min(loser.pvpTrophies, change);
            NoteWeek(winner, winner.pvpTrophies + change);
            NoteWeek(loser, loser.pvpTrophies - lost);
            int myChange = win ? change : -lost, oppChange = win ? -lost : change;

            ResetDailyKills(P);
            P.pvpDailyKills += msg["defeatedUnitIDs"]?.Count() ?? 0;
            long now = PlayerStore.Now();
            JArray heroes = msg["heroData"] as JArray ?? Arr(), enemies = msg["enemyData"] as JArray ?? Arr();
            AddPvpLog(P, new JObject
            {
                ["status"] = win ? 1 : 0, ["oppID"] = opp.userID, ["username"] = opp.username, ["userlevel"] = AccountLevel(opp),
                ["avatarId"] = opp.avatarClassID, ["vipPoints"] = opp.vipPoints, ["endTime"] = now,
                ["opponent"] = LogSide(enemies, msg["enemyPets"], (string)msg["enemyGuildName"], (int?)msg["enemyGuildFlag"] ?? -1, opp.pvpTrophies, oppChange),
                ["player"] = LogSide(heroes, msg["heroPets"], GuildOf(P)?.name, GuildOf(P)?.flag ?? -1, P.pvpTrophies, myChange),
            });
            AddPvpLog(opp, new JObject
            {
                ["status"] = win ? 0 : 1, ["oppID"] = P.userID, ["username"] = P.username, ["userlevel"] = AccountLevel(P),
                ["avatarId"] = P.avatarClassID, ["vipPoints"] = P.vipPoints, ["endTime"] = now,
                ["opponent"] = LogSide(heroes, msg["heroPets"], GuildOf(P)?.name, GuildOf(P)?.flag ?? -1, P.pvpTrophies, myChange),
                ["player"] = LogSide(enemies, msg["enemyPets"], GuildOf(opp)?.name, GuildOf(opp)?.flag ?? -1, opp.pvpTrophies, oppChange),
            });
            P.pvpMatch = null;
            P.pvpOpponentID = 0;

            var answer = Ok();
            answer["numTrophies"] = P.pvpTrophies;
            answer["pvpDayKills"] = P.pvpDailyKills;
            answer["pvpTier"] = PvpTier(P.pvpTrophies);
            answer["itemsAdded"] = ArenaChallengeKills(msg["defeatedUnitIDs"]?.Count() ?? 0);
            return answer;
        }

        [Message("pvp.getPVPLogs")]
        JObject PvpGetLogs(JObject msg)
        {
            var answer = Ok();
            answer["PVPLogs"] = Arr(P.pvpLogs);
            return answer;
        }

        // A hero of the player's team steals a token of an opposing defender's hero (its tokenItemID in
        // gsbindata/Character) at "pvp steal token chance", up to "pvp steal token limit" a match
        // (error code 1); the defender loses one where he holds it.
        [Message("pvp.stealTokenPVP")]
        JObject PvpStealToken(JObject msg)
        {
            PvpMatch match = P.pvpMatch;
            if (match == null || (int)msg["pvpID"] != match.pvpID || (int)msg["opponentUserID"] != match.oppID)
            {
                return Fail("no match " + msg["pvpID"] + " started");
            }
            Player opp = Store.Find(match.oppID);
            int target = (int)msg["targetUnitID"];
            if (!P.units.ContainsKey((int)msg["attackerUnitID"]) || !Defenders(opp).Contains(target))
            {
                return Fail("unknown hero", 3);
            }
            if (match.stolen >= PropertyNumber("pvp steal token limit"))
            {
                var limited = Fail("steal token limit reached", 1);
                limited["stealTokenCounts"] = Arr(match.stolen);
                return limited;
            }
            var answer = Ok();
            var itemsAdded = new Dictionary<int, int>();
            JToken character = CharacterByClass(opp.units[target].classID);
            int token = (int?)character?["tokenItemID"] ?? 0;
            bool stolen = token > 0 && random.NextDouble() < PropertyNumber("pvp steal token chance");
            if (stolen)
            {
                match.stolen++;
                ChangeItem(token, 1, itemsAdded);
                if (opp.items.TryGetValue(token, out int held) && held > 0)
                {
                    opp.items[token] = held - 1;
                }
            }
            answer["stealTokenResult"] = stolen;
            answer["stealTokenCounts"] = Arr(match.stolen);
            answer["itemsAdded"] = ItemsAdded(itemsAdded);
            return answer;
        }

        // ---- helpers

        static JArray Arr(params object[] items)
        {
            var a = new JArray();
            foreach (object item in items)
            {
                if (item is JToken token)
                {
                    a.Add(token);
                }
                else if (item is IEnumerable<JToken> tokens)
                {
                    foreach (JToken t in tokens) a.Add(t);
                }
                else if (item is IEnumerable<int> ints)
                {
                    foreach (int i in ints) a.Add(i);
                }
                else
                {
                    a.Add(item);
                }
            }
            return a;
        }

        void AddPvpLog(Player p, JObject log)
        {
            p.pvpLogs.Insert(0, log);
            if (p.pvpLogs.Count > MaxPvpLogs)
            {
                p.pvpLogs.RemoveRange(MaxPvpLogs, p.pvpLogs.Count - MaxPvpLogs);
            }
        }

        static JObject LogSide(JArray units, JToken pets, string guildName, int guildFlag, int trophies, int change)
        {
            return new JObject
            {
                ["enemyGuildName"] = guildName ?? string.Empty,
                ["enemyGuildFlag"] = guildFlag,
                ["units"] = Arr(units.Select(u => new JObject
                {
                    ["unitNumber"] = u["teamPosition"], ["classID"] = u["classID"], ["lvl"] = u["level"], ["rank"] = u["rank"],
                    ["awakenedLevel"] = u["awakenedLevel"] ?? 0, ["power"] = u["power"], ["hpPct"] = u["hp"], ["damageDealt"] = u["damage"],
                })),
                ["pets"] = Arr((pets as JArray ?? Arr()).Select(p => new JObject
                {
                    ["attachedUnit"] = p["team_position"], ["itemID"] = p["id"], ["unitID"] = p["unitId"], ["level"] = p["level"],
                    ["primaryStat"] = p["type1"], ["secondaryStat"] = p["type2"], ["tertiaryStat"] = p["type3"],
                })),
                ["trophies"] = trophies,
                ["trophyChange"] = change,
            };
        }

        // The other accounts that have heroes to defend with, nearest in trophies first.
        List<Player> OpponentCandidates()
        {
            return Store.Players.Where(p => p.userID != P.userID && Defenders(p).Count > 0)
                .OrderBy(p => Math.Abs(p.pvpTrophies - P.pvpTrophies)).ThenBy(p => p.userID).ToList();
        }

        JObject OpponentAnswer(Player opp)
        {
            var answer = Ok();
            answer["refreshCount"] = P.pvpRefreshCount;
            if (opp == null)
            {
                return answer;
            }
            P.pvpOpponentID = opp.userID;
            var units = new JObject();
            var defenders = Defenders(opp);
            foreach (int unitID in defenders)
            {
                HeroRecord h = opp.units[unitID];
                units[unitID.ToString()] = new JObject
                {
                    ["unitID"] = unitID, ["classID"] = h.classID, ["rank"] = h.rank, ["exp"] = h.exp,
                    ["unitKeys"] = JObject.FromObject(h.unitKeys), ["name"] = h.name,
                };
            }
            answer["oppData"] = Arr(new JObject
            {
                ["userID"] = opp.userID,
                ["username"] = opp.username,
                ["level"] = AccountLevel(opp),
                ["avatarClassID"] = opp.avatarClassID,
                ["numTrophies"] = opp.pvpTrophies,
                ["pvpDefenders"] = Arr(defenders),
                ["units"] = units,
                ["pets"] = Arr(opp.pets.Values.Where(pet => defenders.Contains(pet.unitID)).Select(pet => PetJson(pet, Store))),
                ["guildID"] = opp.guildID,
                ["guildName"] = GuildOf(opp)?.name ?? string.Empty,
                ["guildFlag"] = GuildOf(opp)?.flag ?? -1,
                ["vipPoints"] = opp.vipPoints,
            });
            return answer;
        }

        // The team set, of heroes still owned; before one is set, the strongest heroes.
        static List<int> Defenders(Player p)
        {
            var set = p.pvpDefenders.Where(p.units.ContainsKey).ToList();
            return set.Count > 0 ? set : p.units.OrderByDescending(u => u.Value.rank).ThenByDescending(u => u.Value.exp).ThenBy(u => u.Key)
                .Take(MaxDefenders).Select(u => u.Key).ToList();
        }

        // Ranked by their trophies (now, or as trophiesOf gives them).
        JArray RankedUsers(IEnumerable<Player> players, Func<Player, int> trophiesOf = null)
        {
            trophiesOf = trophiesOf ?? (p => p.pvpTrophies);
            var users = Arr();
            foreach (Player p in players.OrderByDescending(trophiesOf).ThenBy(p => p.userID))
            {
                users.Add(new JObject
                {
                    ["userID"] = p.userID, ["username"] = p.username, ["level"] = AccountLevel(p), ["avatarId"] = p.avatarClassID,
                    ["vipPoints"] = p.vipPoints, ["rank"] = users.Count + 1, ["trophies"] = trophiesOf(p), ["guildname"] = GuildOf(p)?.name ?? string.Empty, ["guildFlag"] = GuildOf(p)?.flag ?? -1,
                });
            }
            return users;
        }

        GuildRecord GuildOf(Player p)
        {
            return p.guildID != 0 && Store.State.guilds.TryGetValue(p.guildID, out GuildRecord g) ? g : null;
        }

        // The league (bindata/PvpDB tiers) whose trophy range holds the count; 0 for none.
        int PvpTier(int trophies)
        {
            JToken tier = ((Store.ReadData(Bundles + "bindata/PvpDB.json") as JObject)?["tiers"] as JArray ?? Arr())
                .FirstOrDefault(t => trophies >= (int)t["minTrophy"] && trophies <= (int)t["maxTrophy"]);
            return tier == null ? 0 : (int)tier["ID"];
        }

        // A match's trophies, kept as the account's count of this week.
        static void NoteWeek(Player p, int trophies)
        {
            long week = PlayerStore.Now() / PvpWeek;
            PvpWeekRecord record = p.pvpWeeks.FirstOrDefault(w => w.week == week);
            if (record == null)
            {
                record = new PvpWeekRecord { week = week, startTrophies = p.pvpTrophies };
                p.pvpWeeks.Add(record);
            }
            p.pvpHighestTrophies = Math.Max(p.pvpHighestTrophies, Math.Max(p.pvpTrophies, trophies));
            p.pvpTrophies = record.trophies = trophies;
        }

        // The earliest week the account fought in that is over and not yet reported (in a league).
        PvpWeekRecord EndedWeek(Player p)
        {
            long now = PlayerStore.Now() / PvpWeek;
            return p.pvpWeeks.Where(w => w.week < now && !w.collected && PvpTier(w.trophies) > 0).OrderBy(w => w.week).FirstOrDefault();
        }

        // Each league's hero of the week (tier: character ID), data/server/pvp.json's: the rank-1 reward row
        // without an item gives it.
        JObject WeekHeroes()
        {
            return (Store.ReadData("server/pvp.json") as JObject)?["weekHeroes"] as JObject ?? new JObject();
        }

        // The seasons of data/server/pvp.json.
        List<JObject> Seasons()
        {
            return ((Store.ReadData("server/pvp.json") as JObject)?["seasons"] as JArray ?? Arr()).Cast<JObject>().ToList();
        }

        // The week after the season's last.
        static long SeasonEnd(JObject season)
        {
            return (long)season["StartWeek"] + (long)season["WeeksPerSeason"];
        }

        static bool FoughtIn(Player p, JObject season)
        {
            return p.pvpWeeks.Any(w => w.week >= (long)season["StartWeek"] && w.week < SeasonEnd(season));
        }

        // The earliest season over that the account fought in and has not collected.
        JObject EndedSeason(Player p)
        {
            long now = PlayerStore.Now() / PvpWeek;
            return Seasons().Where(s => SeasonEnd(s) <= now && FoughtIn(p, s) && !p.pvpSeasonsCollected.Contains((int)s["ID"]))
                .OrderBy(s => (long)s["StartWeek"]).FirstOrDefault();
        }

        // Those who fought in the season, by their trophies at its end (at this week's, while it runs).
        JArray SeasonUsers(JObject season)
        {
            long week = Math.Min(SeasonEnd(season) - 1, PlayerStore.Now() / PvpWeek);
            return RankedUsers(Store.Players.Where(p => FoughtIn(p, season)), p => TrophiesAtWeekEnd(p, week));
        }

        // The season as the game reads it, with the player's standing in it: final once it is over.
        JObject SeasonJson(JObject season, Player p)
        {
            var json = new JObject { ["ID"] = season["ID"], ["StartWeek"] = season["StartWeek"], ["WeeksPerSeason"] = season["WeeksPerSeason"] };
            JToken me = FoughtIn(p, season) ? SeasonUsers(season).First(u => (int)u["userID"] == p.userID) : null;
            if (me != null)
            {
                json["RankInfo"] = new JObject
                {
                    ["points"] = me["trophies"], ["rank"] = me["rank"],
                    ["isRanked"] = SeasonEnd(season) <= PlayerStore.Now() / PvpWeek, ["collected"] = p.pvpSeasonsCollected.Contains((int)season["ID"]),
                };
            }
            return json;
        }

        // The trophies at a week's end: after the last match up to then, else before the next one.
        static int TrophiesAtWeekEnd(Player p, long week)
        {
            PvpWeekRecord last = p.pvpWeeks.Where(w => w.week <= week).OrderBy(w => w.week).LastOrDefault();
            return last?.trophies ?? p.pvpWeeks.Where(w => w.week > week).OrderBy(w => w.week).FirstOrDefault()?.startTrophies ?? p.pvpTrophies;
        }

        // The day's kills count from the day's start (UTC); the chest resets at its end.
        static void ResetDailyKills(Player p)
        {
            long now = PlayerStore.Now();
            if (now >= p.pvpChestResetTS)
            {
                p.pvpDailyKills = 0;
                p.pvpRefreshCount = 0;
                p.pvpChestResetTS = (now / PvpDay + 1) * PvpDay;
            }
        }

    }
}
