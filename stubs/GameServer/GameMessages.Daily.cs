// The game server's daily side (daily_reward.*, quest.*, mail.*, news.*), from the kept player, the
// server's clock and the game data:
// - daily rewards: the cycles of data/server/daily.json ("dailyRewards": a dailyRewardID of
//   bindata/ItemDB_DailyItemRewards and its reset type, 5 the first week, 6 the month, whose hero is the
//   summon key's); one day of a cycle can be claimed per UTC day, in order, and gives that day's item;
//   the month starts again once all its days are claimed, the first week does not;
// - daily goals: each day (UTC, shifted by Properties "UTC offset daily goals" hours) one goal of each
//   type of bindata/QuestDB that fits the player's level, drawn by weight; what the player does
//   (battles won, summons, rank-ups, experience items used: the messages that do it, answered with
//   success) moves them on; a completed goal gives its reward items once;
// - achievements: every record of gsbindata/Achievement, kept for good beside the goals (same list,
//   same claim, an achievementID instead of a questID); the same messages move those of their goal
//   type on, and a reached one gives the reward items of daily.json's "achievementRewards" once;
// - side quests: offers drawn from bindata/SideQuestDB ("sideQuestOffers" of daily.json of them, new
//   ones on a refresh once Properties "side quests refresh interval seconds" have passed); an accepted
//   quest runs its duration with the heroes sent, is won at the chance the team's power gives against
//   the quest's, can be hurried for crowns (Properties "side quest speed up scale" and "exponent", as
//   the game shows it) and gives its reward item and the heroes' experience when collected;
// - mail: the server's letters of daily.json ("mail") reach every account once, when its mailbox is
//   first asked for; a plain letter's attachments come with reading it, a letter with rewards
//   (mail.getMailEx) with claiming them; texts in the language asked for (English when there is none);
// - news: the items of data/server/news.json whose time has come, with the player's read flags.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class DailyRewardRecord
    {
        public int dailyRewardID;
        public int claimed;
        public long lastClaimDay = -1;
    }

    public class DailyGoalRecord
    {
        public int ID;
        public int questID;
        public int count;
        public long expireTs;
        public bool collected;
    }

    public class AchievementRecord
    {
        public int ID;
        public string achievementID;
        public int count;
        public bool collected;
    }

    public class SideQuestRecord
    {
        public int ID;
        public int sideQuestID;
        public long endTS;
        public int complete;
        public int won;
        public int slot = -1;
        public int[] units;
        public float totalPower;
    }

    public class MailRecord
    {
        public int userMailID;
        public int mailID;
        public bool ex;
        public long readTS;
        public bool claimed;
    }

    public partial class Player
    {
        public Dictionary<int, DailyRewardRecord> dailyRewards = new Dictionary<int, DailyRewardRecord>();
        public List<DailyGoalRecord> dailyGoals = new List<DailyGoalRecord>();
        public long dailyGoalsDay = -1;
        public int nextDailyGoalID = 1;
        public List<AchievementRecord> achievements = new List<AchievementRecord>();
        public List<SideQuestRecord> sideQuests = new List<SideQuestRecord>();
        public List<SideQuestRecord> sideQuestOffers = new List<SideQuestRecord>();
        public long sideQuestLastRefresh;
        public int nextSideQuestID = 1;
        public List<MailRecord> mail = new List<MailRecord>();
        public bool mailDelivered;
        public int nextUserMailID = 1;
    }

    public partial class GameMessages
    {
        const long DaySeconds = 24 * 3600;
        const int DailyWeekReset = 5;
        const int DailyMonthReset = 6;
        const int DailyCurrencyItemCategory = 10;
        const int DailyPackItemCategory = 62;

        JObject DailyConfig => Store.ReadData("server/daily.json") as JObject ?? new JObject();

        static long DayNumber(long offsetSeconds = 0)
        {
            return (PlayerStore.Now() - offsetSeconds) / DaySeconds;
        }



        // ---- daily rewards

        [Message("daily_reward.getProgress")]
        JObject GetDailyRewardProgress(JObject msg)
        {
            return DailyRewardAnswer(Ok());
        }

        [Message("daily_reward.claimReward")]
        JObject ClaimDailyReward(JObject msg)
        {
            int dailyRewardID = (int)msg["dailyRewardID"];
            int day = (int)msg["day"];
            JToken cycle = (DailyConfig["dailyRewards"] as JArray ?? new JArray()).FirstOrDefault(c => (int)c["dailyRewardID"] == dailyRewardID);
            if (cycle == null)
            {
                return Fail("unknown daily reward " + dailyRewardID);
            }
            DailyRewardRecord record = DailyRewardState(cycle);
            if (!DaysToClaim(record, DailyRewardDays(dailyRewardID).Count).Contains(day))
            {
                return Fail("day " + day + " of daily reward " + dailyRewardID + " is not to be claimed today");
            }
            JToken row = DailyRewardDays(dailyRewardID).First(r => (int)r["day"] == day);
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            var curAdded = new JArray();
            if (!GiveRewardItem((int?)row["itemID"] ?? 0, 1, itemsAdded, unitsAdded, curAdded, vipDaily: true))
            {
                return Fail("daily reward " + dailyRewardID + " day " + day + " has no item to give");
            }
            record.claimed = day;
            record.lastClaimDay = DayNumber();
            var answer = DailyRewardAnswer(Ok());
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            return WithRewards(answer, itemsAdded, unitsAdded);
        }

        JObject DailyRewardAnswer(JObject answer)
        {
            var list = new JArray();
            foreach (JToken cycle in DailyConfig["dailyRewards"] as JArray ?? new JArray())
            {
                DailyRewardRecord record = DailyRewardState(cycle);
                List<int> toClaim = DaysToClaim(record, DailyRewardDays(record.dailyRewardID).Count);
                list.Add(new JObject
                {
                    ["dailyRewardID"] = record.dailyRewardID,
                    ["resetType"] = cycle["resetType"],
                    ["daysToClaim"] = new JArray(toClaim),
                    ["curDay"] = record.claimed + toClaim.Count,
                    ["summonKeyID"] = cycle["summonKeyID"],
                    ["endTs"] = (DayNumber() + 1) * DaySeconds,
                });
            }
            answer["dailyLoginRewards"] = list;
            return answer;
        }

        // The player's place in a cycle; a month all claimed starts again the next day.
        DailyRewardRecord DailyRewardState(JToken cycle)
        {
            int resetType = (int)cycle["resetType"];
            int dailyRewardID = (int)cycle["dailyRewardID"];
            if (!P.dailyRewards.TryGetValue(resetType, out DailyRewardRecord record) || record.dailyRewardID != dailyRewardID)
            {
                record = new DailyRewardRecord { dailyRewardID = dailyRewardID };
                P.dailyRewards[resetType] = record;
            }
            if (resetType == DailyMonthReset && record.claimed >= DailyRewardDays(dailyRewardID).Count && record.lastClaimDay < DayNumber())
            {
                record.claimed = 0;
            }
            return record;
        }

        static List<int> DaysToClaim(DailyRewardRecord record, int days)
        {
            return record.lastClaimDay < DayNumber() && record.claimed < days ? new List<int> { record.claimed + 1 } : new List<int>();
        }

        List<JToken> DailyRewardDays(int dailyRewardID)
        {
            return (Store.ReadData(Bundles + "bindata/ItemDB_DailyItemRewards.json") as JArray ?? new JArray())
                .Where(r => (int)r["dailyRewardID"] == dailyRewardID).OrderBy(r => (int)r["day"]).ToList();
        }

        // An item as a reward: a currency item (gsbindata/Item category 10) gives its currency amount
        // (its gsbindata/ItemAttributes row: val1 the currency, val2 the amount), a pack its recipe's
        // results, a hero item the hero, any other the item. The daily login's coins and crowns (vipDaily) come
        // times the player's VIP benefit DailyLoginCoins / DailyLoginCrowns (its floatVariable), as the day shows it.
        bool GiveRewardItem(int itemID, int count, Dictionary<int, int> itemsAdded, JObject unitsAdded, JArray curAdded, bool vipDaily = false)
        {
            JToken item = (Store.ReadData(Bundles + "gsbindata/Item.json") as JObject)?[itemID.ToString()];
            if (item == null || count < 1)
            {
                return false;
            }
            int category = (int?)item["category"] ?? 0;
            if (category == DailyCurrencyItemCategory)
            {
                JToken attributes = (Store.ReadData(Bundles + "gsbindata/ItemAttributes.json") as JObject ?? new JObject())
                    .Properties().Select(a => a.Value).FirstOrDefault(a => (int?)a["item_id"] == itemID);
                int type = (int?)attributes?["val1"] ?? 0;
                int amount = ((int?)attributes?["val2"] ?? 0) * count;
                float times = vipDaily && (type == 1 || type == 2) ? (float?)VipBenefitOf(type == 2 ? "DailyLoginCoins" : "DailyLoginCrowns")?["floatVariable"] ?? 0 : 0;
                amount = times > 0 ? (int)(amount * times) : amount;
                if (!IsCurrency(type) || amount <= 0)
                {
                    return false;
                }
                P.currency[type] = (P.currency.TryGetValue(type, out long have) ? have : 0) + amount;
                curAdded.Add(new JObject { ["amount"] = amount, ["currencyType"] = type });
                return true;
            }
            if (category == DailyPackItemCategory)
            {
                for (int n = 0; n < count; n++)
                {
                    GiveCraftResults(CraftResults(itemID), itemsAdded, unitsAdded);
                }
                return true;
            }
            var heroRow = new JArray { new JObject { ["itemID"] = itemID, ["min"] = count, ["max"] = count, ["chance"] = 1.0 } };
            GiveCraftResults(heroRow.ToList(), itemsAdded, unitsAdded);
            return true;
        }

        // ---- daily goals

        const int WinBattleGoal = 0;
        const int SummonGoal = 5;
        const int RankupHeroGoal = 6;
        const int UseExpGoal = 9;

        List<JToken> QuestRows()
        {
            return (Store.ReadData(Bundles + "bindata/QuestDB.json") as JArray ?? new JArray()).ToList();
        }

        long GoalsOffset => (long)PropertyNumber("UTC offset daily goals") * 3600;

        // Today's goals: drawn afresh on the first ask of a new day.
        List<DailyGoalRecord> DailyGoals(Player p)
        {
            long today = DayNumber(GoalsOffset);
            if (p.dailyGoalsDay == today)
            {
                return p.dailyGoals;
            }
            p.dailyGoalsDay = today;
            p.dailyGoals = new List<DailyGoalRecord>();
            int level = AccountLevel(p);
            var fitting = QuestRows().Where(q => (int?)q["minLvl"] <= level && level <= ((int?)q["maxLvl"] ?? int.MaxValue) && ((int?)q["weight"] ?? 0) > 0);
            foreach (var ofType in fitting.GroupBy(q => (int?)q["type"] ?? 0))
            {
                JToken pick = DrawGoalByWeight(ofType.ToList());
                p.dailyGoals.Add(new DailyGoalRecord { ID = p.nextDailyGoalID++, questID = (int)pick["ID"], expireTs = (today + 1) * DaySeconds + GoalsOffset });
            }
            return p.dailyGoals;
        }

        JToken DrawGoalByWeight(List<JToken> rows)
        {
            int roll = random.Next(rows.Sum(r => (int)r["weight"]));
            foreach (JToken row in rows)
            {
                roll -= (int)row["weight"];
                if (roll < 0)
                {
                    return row;
                }
            }
            return rows[rows.Count - 1];
        }

        JObject AchievementRows()
        {
            return Store.ReadData(Bundles + "gsbindata/Achievement.json") as JObject ?? new JObject();
        }

        // The player's achievements: one record for each of the data's, made when first asked for
        // (ids from the goals' own counter, as the client tells them apart by ID).
        List<AchievementRecord> Achievements(Player p)
        {
            foreach (JProperty row in AchievementRows().Properties())
            {
                if (!p.achievements.Any(a => a.achievementID == row.Name))
                {
                    p.achievements.Add(new AchievementRecord { ID = p.nextDailyGoalID++, achievementID = row.Name });
                }
            }
            return p.achievements;
        }

        int AchievementNum(AchievementRecord a)
        {
            return Math.Max(1, (int?)AchievementRows()[a.achievementID]?["num"] ?? 1);
        }

        JArray ActiveQuests(Player p)
        {
            var rows = QuestRows();
            var list = new JArray();
            // An achievement as the game makes one a quest (Achievement.ActiveQuestFromAchievement): no
            // quest row, no end.
            foreach (AchievementRecord a in Achievements(p).Where(a => !a.collected && AchievementRows()[a.achievementID] != null))
            {
                list.Add(new JObject
                {
                    ["ID"] = a.ID,
                    ["questID"] = -1,
                    ["achievementID"] = a.achievementID,
                    ["expireTs"] = int.MaxValue,
                    ["progress"] = Math.Min(1f, (float)a.count / AchievementNum(a)),
                });
            }
            foreach (DailyGoalRecord goal in DailyGoals(p).Where(g => !g.collected))
            {
                int num = Math.Max(1, (int?)rows.FirstOrDefault(q => (int)q["ID"] == goal.questID)?["num"] ?? 1);
                list.Add(new JObject
                {
                    ["ID"] = goal.ID,
                    ["questID"] = goal.questID,
                    ["expireTs"] = goal.expireTs,
                    ["progress"] = Math.Min(1f, (float)goal.count / num),
                });
            }
            return list;
        }

        // The login carries the player's goals (LoginManager reads userData.activeQuests).
        partial void AddDailyToLogin(Player p, JObject answer)
        {
            answer["userData"]["activeQuests"] = ActiveQuests(p);
        }

        [Message("quest.getDailyQuests")]
        JObject GetDailyQuests(JObject msg)
        {
            var answer = Ok();
            answer["activeQuests"] = ActiveQuests(P);
            return answer;
        }

        // The game sets a goal's progress itself only for the tutorial's goal (the tutorial goal id of
        // Properties): that one alone is taken.
        [Message("quest.setProgress")]
        JObject SetDailyGoalProgress(JObject msg)
        {
            int tutorialGoal = (int)PropertyNumber("tutorial goal id");
            foreach (JToken q in msg["quests"] as JArray ?? new JArray())
            {
                DailyGoalRecord goal = DailyGoals(P).FirstOrDefault(g => g.ID == (int?)q["ID"]);
                if (goal == null || goal.questID != tutorialGoal)
                {
                    return Fail("goal " + q["ID"] + " is not the tutorial's");
                }
                int num = (int?)QuestRows().FirstOrDefault(r => (int)r["ID"] == goal.questID)?["num"] ?? 1;
                goal.count = (int)Math.Round(Math.Clamp((float?)q["progress"] ?? 0f, 0f, 1f) * num);
            }
            var answer = Ok();
            answer["activeQuests"] = ActiveQuests(P);
            return answer;
        }

        [Message("quest.claimRewards")]
        JObject ClaimDailyGoal(JObject msg)
        {
            int id = (int)msg["userQuestDailyID"];
            AchievementRecord achievement = Achievements(P).FirstOrDefault(a => a.ID == id && !a.collected);
            if (achievement != null)
            {
                return ClaimAchievement(achievement);
            }
            DailyGoalRecord goal = DailyGoals(P).FirstOrDefault(g => g.ID == id);
            JToken row = goal == null ? null : QuestRows().FirstOrDefault(q => (int)q["ID"] == goal.questID);
            if (goal == null || goal.collected || row == null)
            {
                return Fail("no goal " + id + " to claim");
            }
            if (goal.count < ((int?)row["num"] ?? 1))
            {
                return Fail("goal " + id + " is not complete");
            }
            goal.collected = true;
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            var curAdded = new JArray();
            foreach (int itemID in row["rewardItemIDs"]?.ToObject<int[]>() ?? new int[0])
            {
                GiveRewardItem(itemID, 1, itemsAdded, unitsAdded, curAdded);
            }
            var answer = Ok();
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            answer["activeQuests"] = ActiveQuests(P);
            return WithRewards(answer, itemsAdded, unitsAdded);
        }

        JObject ClaimAchievement(AchievementRecord achievement)
        {
            if (achievement.count < AchievementNum(achievement))
            {
                return Fail("achievement " + achievement.achievementID + " is not reached (" + achievement.count + "/" + AchievementNum(achievement) + ")");
            }
            int[] rewardItemIDs = DailyConfig["achievementRewards"]?[achievement.achievementID]?.ToObject<int[]>() ?? new int[0];
            if (rewardItemIDs.Length == 0)
            {
                return Fail("achievement " + achievement.achievementID + " has no reward");
            }
            achievement.collected = true;
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            var curAdded = new JArray();
            foreach (int itemID in rewardItemIDs)
            {
                GiveRewardItem(itemID, 1, itemsAdded, unitsAdded, curAdded);
            }
            var answer = Ok();
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            answer["activeQuests"] = ActiveQuests(P);
            return WithRewards(answer, itemsAdded, unitsAdded);
        }

        // What a message the player sent did, as the goals and achievements count it (only answers with
        // success); an answer that moved one carries the player's goals.
        partial void OnAnswered(string cmd, JObject msg, JObject answer)
        {
            if (answer["success"]?.Type != JTokenType.Boolean || !(bool)answer["success"])
            {
                return;
            }
            bool moved = false;
            switch (cmd)
            {
                case "battle.battleOver":
                    moved = ((int?)msg["wavesDefeated"] ?? 0) >= 1000 && CountGoal(WinBattleGoal, 1);
                    break;
                case "battle.quickLoot":
                    moved = CountGoal(WinBattleGoal, 1);
                    break;
                case "village.summon":
                    moved = CountGoal(SummonGoal, (int?)msg["q"] ?? 1);
                    break;
                case "village.rankUpUnit":
                    moved = CountGoal(RankupHeroGoal, 1);
                    break;
                case "village.consumeUnitEXPItem":
                    moved = CountGoal(UseExpGoal, 1);
                    break;
                case "village.consumeUnitEXPItemsWithQuantities":
                    moved = CountGoal(UseExpGoal, msg["items"]?.ToObject<Dictionary<int, int>>()?.Values.Sum() ?? 0);
                    break;
            }
            if (moved)
            {
                answer["activeQuests"] = ActiveQuests(P);
            }
        }

        bool CountGoal(int goalType, int amount)
        {
            var rows = QuestRows();
            bool moved = false;
            foreach (DailyGoalRecord goal in DailyGoals(P).Where(g => !g.collected))
            {
                JToken row = rows.FirstOrDefault(q => (int)q["ID"] == goal.questID);
                int num = (int?)row?["num"] ?? 1;
                if (row != null && (int?)row["goalType"] == goalType && goal.count < num && amount > 0)
                {
                    goal.count = Math.Min(num, goal.count + amount);
                    moved = true;
                }
            }
            foreach (AchievementRecord a in Achievements(P).Where(a => !a.collected && amount > 0))
            {
                if ((int?)AchievementRows()[a.achievementID]?["goalType"] == goalType && a.count < AchievementNum(a))
                {
                    a.count = Math.Min(AchievementNum(a), a.count + amount);
                    moved = true;
                }
            }
            return moved;
        }

        // ---- side quests

        List<JToken> SideQuestRows()
        {
            return (Store.ReadData(Bundles + "bindata/SideQuestDB.json") as JArray ?? new JArray()).ToList();
        }

        JToken SideQuestRow(int sideQuestID)
        {
            return SideQuestRows().FirstOrDefault(q => (int)q["ID"] == sideQuestID);
        }

        static JObject SideQuestJson(SideQuestRecord q)
        {
            return new JObject
            {
                ["ID"] = q.ID,
                ["sideQuestID"] = q.sideQuestID,
                ["endTS"] = q.endTS,
                ["complete"] = q.complete,
                ["won"] = q.won,
                ["collected"] = 0,
                ["slot"] = q.slot,
                ["units"] = q.units == null ? null : new JArray(q.units),
            };
        }

        JObject SideQuestsAnswer(IEnumerable<SideQuestRecord> quests)
        {
            var answer = Ok();
            answer["sideQuests"] = new JArray(quests.Select(SideQuestJson));
            answer["sideQuestLastRefresh"] = P.sideQuestLastRefresh;
            return answer;
        }

        [Message("quest.getSideQuests")]
        JObject GetSideQuests(JObject msg)
        {
            return SideQuestsAnswer(P.sideQuests);
        }

        [Message("quest.getSideQuestsToPickFrom")]
        JObject GetSideQuestsToPickFrom(JObject msg)
        {
            if (P.sideQuestOffers.Count == 0)
            {
                DrawSideQuestOffers(false);
            }
            return SideQuestsAnswer(P.sideQuestOffers);
        }

        [Message("quest.refreshSideQuests")]
        JObject RefreshSideQuests(JObject msg)
        {
            long interval = (long)PropertyNumber("side quests refresh interval seconds");
            if (PlayerStore.Now() < P.sideQuestLastRefresh + interval)
            {
                return Fail("side quests can be refreshed again in " + (P.sideQuestLastRefresh + interval - PlayerStore.Now()) + " seconds");
            }
            DrawSideQuestOffers(true);
            return SideQuestsAnswer(P.sideQuestOffers);
        }

        // New offers; a refresh the player asks for starts the wait till the next.
        void DrawSideQuestOffers(bool refresh)
        {
            var rows = SideQuestRows();
            int count = Math.Min(rows.Count, (int?)DailyConfig["sideQuestOffers"] ?? 3);
            P.sideQuestOffers = rows.OrderBy(r => random.Next()).Take(count)
                .Select(r => new SideQuestRecord { ID = P.nextSideQuestID++, sideQuestID = (int)r["ID"] }).ToList();
            if (refresh)
            {
                P.sideQuestLastRefresh = PlayerStore.Now();
            }
        }

        [Message("quest.acceptSideQuest")]
        JObject AcceptSideQuest(JObject msg)
        {
            int id = (int)msg["userSideQuestID"];
            int slot = (int)msg["slot"];
            int[] unitIDs = msg["unitIDs"]?.ToObject<int[]>() ?? new int[0];
            SideQuestRecord offer = P.sideQuestOffers.FirstOrDefault(q => q.ID == id);
            JToken row = offer == null ? null : SideQuestRow(offer.sideQuestID);
            if (row == null)
            {
                return Fail("no side quest " + id + " on offer");
            }
            if (slot < 0 || P.sideQuests.Any(q => q.slot == slot))
            {
                return Fail("side quest slot " + slot + " is not free");
            }
            var busy = P.sideQuests.Where(q => q.complete == 0).SelectMany(q => q.units);
            if (unitIDs.Length == 0 || unitIDs.Length > ((int?)row["heroCount"] ?? 1) || unitIDs.Distinct().Count() != unitIDs.Length
                || unitIDs.Any(u => !P.units.ContainsKey(u) || busy.Contains(u)))
            {
                return Fail("heroes not free for side quest " + id);
            }
            P.sideQuestOffers.Remove(offer);
            offer.slot = slot;
            offer.units = unitIDs;
            offer.totalPower = (float?)msg["totalPower"] ?? 0f;
            offer.endTS = PlayerStore.Now() + (long)Math.Ceiling(((double?)row["duration"] ?? 0) * 3600);
            P.sideQuests.Add(offer);
            return SideQuestsAnswer(P.sideQuests);
        }

        // Ends a quest: won at the chance the team's power gives against the quest's (at most sure).
        void EndSideQuest(SideQuestRecord quest)
        {
            double power = (double?)SideQuestRow(quest.sideQuestID)?["power"] ?? 0;
            quest.complete = 1;
            quest.won = power <= 0 || random.NextDouble() < quest.totalPower / power ? 1 : 0;
        }

        [Message("quest.hurrySideQuest")]
        JObject HurrySideQuest(JObject msg)
        {
            int id = (int)msg["userSideQuestID"];
            SideQuestRecord quest = P.sideQuests.FirstOrDefault(q => q.ID == id);
            if (quest == null || quest.complete != 0)
            {
                return Fail("no side quest " + id + " under way");
            }
            double scale = PropertyNumber("side quest speed up scale");
            double exponent = PropertyNumber("side quest speed up exponent");
            long left = Math.Max(0, quest.endTS - PlayerStore.Now());
            int cost = (int)Math.Ceiling(Math.Max(1, scale * Math.Pow(left, exponent)));
            long crowns = P.currency.TryGetValue(1, out long c) ? c : 0;
            if (crowns < cost)
            {
                return Fail("not enough crowns to hurry side quest " + id + " (" + cost + ")");
            }
            P.currency[1] = crowns - cost;
            quest.endTS = PlayerStore.Now();
            EndSideQuest(quest);
            var answer = SideQuestsAnswer(P.sideQuests);
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        [Message("quest.completeSideQuest")]
        JObject CompleteSideQuest(JObject msg)
        {
            int id = (int)msg["userSideQuestID"];
            SideQuestRecord quest = P.sideQuests.FirstOrDefault(q => q.ID == id);
            if (quest == null || quest.endTS > PlayerStore.Now())
            {
                return Fail("side quest " + id + " is not at its end");
            }
            // A quest hurried to its end is complete already (its frame still asks once its time is up).
            if (quest.complete == 0)
            {
                EndSideQuest(quest);
            }
            return SideQuestsAnswer(P.sideQuests);
        }

        // A won quest gives its reward item and each hero sent its experience; a lost one only frees
        // its slot.
        [Message("quest.collectSideQuest")]
        JObject CollectSideQuest(JObject msg)
        {
            int id = (int)msg["userSideQuestID"];
            SideQuestRecord quest = P.sideQuests.FirstOrDefault(q => q.ID == id);
            if (quest == null || quest.complete == 0)
            {
                return Fail("side quest " + id + " is not complete");
            }
            P.sideQuests.Remove(quest);
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            var curAdded = new JArray();
            JToken row = SideQuestRow(quest.sideQuestID);
            if (quest.won == 1 && row != null)
            {
                GiveRewardItem((int?)row["rewardItemID"] ?? 0, 1, itemsAdded, unitsAdded, curAdded);
                int exp = (int)((float?)row["giveExp"] ?? 0f);
                foreach (int unitID in quest.units.Where(u => P.units.ContainsKey(u)))
                {
                    P.units[unitID].exp += exp;
                }
            }
            var answer = SideQuestsAnswer(P.sideQuests);
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            return WithRewards(answer, itemsAdded, unitsAdded);
        }

        // ---- mail

        void DeliverServerMail()
        {
            if (P.mailDelivered)
            {
                return;
            }
            P.mailDelivered = true;
            foreach (JToken letter in DailyConfig["mail"] as JArray ?? new JArray())
            {
                P.mail.Add(new MailRecord { userMailID = P.nextUserMailID++, mailID = (int)letter["mailID"], ex = (bool?)letter["ex"] ?? false });
            }
        }

        JObject MailAnswer(bool ex, string language)
        {
            DeliverServerMail();
            var letters = (DailyConfig["mail"] as JArray ?? new JArray()).ToList();
            var list = new JArray();
            foreach (MailRecord m in P.mail.Where(m => m.ex == ex && !m.claimed))
            {
                JToken letter = letters.FirstOrDefault(l => (int)l["mailID"] == m.mailID);
                if (letter == null)
                {
                    continue;
                }
                list.Add(new JObject
                {
                    ["mailID"] = m.mailID,
                    ["userMailID"] = m.userMailID,
                    ["readTS"] = m.readTS,
                    ["localizedHead"] = Localized(letter["head"], language),
                    ["localizedBody"] = Localized(letter["body"], language),
                    ["items"] = letter["items"],
                    ["currencies"] = letter["currencies"],
                    ["trophies"] = letter["trophies"] ?? 0,
                    ["exp"] = letter["exp"] ?? 0,
                });
            }
            var answer = Ok();
            answer["mail"] = list;
            return answer;
        }

        static string Localized(JToken texts, string language)
        {
            return (string)(texts?[language ?? "English"] ?? texts?["English"]);
        }

        [Message("mail.getMail")]
        JObject GetMail(JObject msg)
        {
            return MailAnswer(false, (string)msg["lang"]);
        }

        [Message("mail.getMailEx")]
        JObject GetMailEx(JObject msg)
        {
            return MailAnswer(true, (string)msg["lang"]);
        }

        // A plain letter read gives what it carries.
        [Message("mail.setMailRead")]
        JObject SetMailRead(JObject msg)
        {
            int userMailID = int.Parse((string)msg["userMailID"]);
            MailRecord m = P.mail.FirstOrDefault(x => x.userMailID == userMailID && !x.ex);
            if (m == null || m.readTS > 0)
            {
                return Fail("no unread letter " + userMailID);
            }
            m.readTS = PlayerStore.Now();
            return GiveMail(m);
        }

        // A letter with rewards (named by its mailID) gives them once.
        [Message("mail.claimRewards")]
        JObject ClaimMailRewards(JObject msg)
        {
            int mailID = (int)msg["mailID"];
            MailRecord m = P.mail.FirstOrDefault(x => x.mailID == mailID && x.ex && !x.claimed);
            if (m == null)
            {
                return Fail("no rewards of letter " + mailID + " to claim");
            }
            m.readTS = PlayerStore.Now();
            m.claimed = true;
            return GiveMail(m);
        }

        JObject GiveMail(MailRecord m)
        {
            JToken letter = (DailyConfig["mail"] as JArray ?? new JArray()).FirstOrDefault(l => (int)l["mailID"] == m.mailID) ?? new JObject();
            var itemsAdded = new Dictionary<int, int>();
            var unitsAdded = new JObject();
            var curAdded = new JArray();
            foreach (JToken item in letter["items"] as JArray ?? new JArray())
            {
                GiveRewardItem((int)item["itemID"], (int?)item["quantity"] ?? 1, itemsAdded, unitsAdded, curAdded);
            }
            foreach (var kv in letter["currencies"]?.ToObject<Dictionary<int, int>>() ?? new Dictionary<int, int>())
            {
                P.currency[kv.Key] = (P.currency.TryGetValue(kv.Key, out long have) ? have : 0) + kv.Value;
                curAdded.Add(new JObject { ["amount"] = kv.Value, ["currencyType"] = kv.Key });
            }
            P.exp += (long?)letter["exp"] ?? 0;
            var answer = Ok();
            if (curAdded.Count > 0)
            {
                answer["curAdded"] = curAdded;
            }
            return WithRewards(answer, itemsAdded, unitsAdded);
        }

        // ---- news

        [Message("news.getNews")]
        JObject GetNewsWithFlags(JObject msg)
        {
            long now = PlayerStore.Now();
            var list = new JArray();
            foreach (JObject item in Store.ReadData("server/news.json") as JArray ?? new JArray())
            {
                long enable = (long?)item["newsEnableTime"] ?? 0;
                long end = (long?)item["endTime"] ?? 0;
                if (enable > now || (end > 0 && end < now))
                {
                    continue;
                }
                var news = (JObject)item.DeepClone();
                news["isRead"] = P.newsRead.Contains((string)item["id"]);
                list.Add(news);
            }
            var answer = Ok();
            answer["news"] = list;
            return answer;
        }

        [Message("news.setReadFlag")]
        JObject SetNewsReadFlag(JObject msg)
        {
            var known = (Store.ReadData("server/news.json") as JArray ?? new JArray()).Select(n => (string)n["id"]).ToList();
            string[] ids = msg["newsIDs"]?.ToObject<string[]>() ?? new string[0];
            string unknown = ids.FirstOrDefault(id => !known.Contains(id));
            if (unknown != null)
            {
                return Fail("no news " + unknown);
            }
            return SetNewsRead(msg);
        }
    }
}
