using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ServerObjects;
using UnityEngine;
using Xunit;

[Collection("game")]
public class DailyTests
{
    readonly GameRun game;

    public DailyTests(GameRun game)
    {
        this.game = game;
    }

    // The day's reward is claimed from the mail menu's daily rewards; the claimed day is not offered again and
    // the server refuses a second claim of it the same day.
    [Fact]
    public void The_days_reward_is_claimed_once()
    {
        Assert.True(game.ToVillage());
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.userID);
        // The village's checks done (mail, news, the day's rewards), the mail menu opens as a player would
        // (for a new player it opens by itself with the first week's reward) and gets its rewards again.
        Assert.True(game.RunUntil(() => MailManager.GetMail() != null && NewsManager.GetNews() != null, 20));
        game.RunUntil(() => false, 2);
        if (Open<menu_Mail>() == null)
            VillageManager.Instance.ButtonMail();
        Assert.True(game.RunUntil(() => Open<menu_Mail>() != null, 20));
        game.RunUntil(() => false, 2);

        // A cycle with a day to claim today (the first week, else the month), as the server gave it.
        DailyRewardProgress cycle = DailyRewardsManager.GetDailyRewardsResponse().dailyLoginRewards
            .OrderBy(c => c.resetType).First(c => c.daysToClaim != null && c.daysToClaim.Count > 0);
        int day = cycle.daysToClaim[0];
        long coins = player.currency[(int)LocalUser.CurrencyEnum.coins];
        Items(cycle).First(i => i.GetDay() == day).OnCollectButtonClicked();

        GameServer.DailyRewardRecord record = player.dailyRewards[cycle.resetType];
        Assert.True(game.RunUntil(() => record.claimed == day && Open<RewardSequenceScreen>() != null, 20));
        Assert.True(player.currency[(int)LocalUser.CurrencyEnum.coins] > coins);
        Open<RewardSequenceScreen>().SkipButtonPressed();
        Assert.True(game.RunUntil(() => Open<RewardSequenceScreen>() == null, 10));

        // Again the same day: the item offers nothing, and the server refuses the day.
        coins = player.currency[(int)LocalUser.CurrencyEnum.coins];
        Items(cycle).First(i => i.GetDay() == day).OnCollectButtonClicked();
        game.RunUntil(() => false, 2);
        Assert.Equal(day, record.claimed);
        Assert.Equal(coins, player.currency[(int)LocalUser.CurrencyEnum.coins]);
        JObject again = new ServerClient(player.sessionID).Send(new JObject { ["cmd"] = "daily_reward.claimReward", ["dailyRewardID"] = cycle.dailyRewardID, ["day"] = day });
        Assert.False((bool)again["success"]);
        Assert.Equal(coins, player.currency[(int)LocalUser.CurrencyEnum.coins]);

        Open<menu_Mail>().CloseMenu();
        Assert.True(game.RunUntil(() => Open<menu_Mail>() == null, 10));
    }

    // A reached achievement is claimed from the achievements tab for its reward; the server refuses one not reached.
    [Fact]
    public void A_reached_achievement_is_claimed()
    {
        Assert.True(game.ToVillage());
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.userID);
        // The experience items' achievement reached (as using them counts it), the goals fetched again.
        GameServer.AchievementRecord reached = player.achievements.First(a => a.achievementID == "ach_use_exp");
        reached.count = GSAchievement.ByID(reached.achievementID).num;
        QuestManager.Instance.RefreshQuestList();
        Assert.True(game.RunUntil(() => QuestManager.Instance.GetVisibleAchievements().Any(q => q.ID == reached.ID && q.IsComplete()), 10));

        VillageManager.Instance.ButtonDailyQusts();
        Assert.True(game.RunUntil(() => Open<menu_DailyGoalsAndAchievements>() != null, 10));
        Assert.True(GameRun.Press(Open<menu_DailyGoalsAndAchievements>().transform, "m_AchievementsTabButton"));
        listItem_DailyQuest item = null;
        Assert.True(game.RunUntil(() => (item = Open<menu_DailyGoalsAndAchievements>().GetComponentsInChildren<listItem_DailyQuest>()
            .FirstOrDefault(i => i.GetActiveQuest()?.ID == reached.ID)) != null, 5));
        long crowns = player.currency[(int)LocalUser.CurrencyEnum.crowns];
        item.m_CollectButton.Press();
        Assert.True(game.RunUntil(() => reached.collected && !QuestManager.Instance.GetVisibleAchievements().Any(q => q.ID == reached.ID), 10));
        Assert.True(player.currency[(int)LocalUser.CurrencyEnum.crowns] > crowns);
        Assert.True(game.RunUntil(() => BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.crowns] == player.currency[(int)LocalUser.CurrencyEnum.crowns], 5));

        // One not reached: refused, nothing given.
        GameServer.AchievementRecord unreached = player.achievements.First(a => a.count < GSAchievement.ByID(a.achievementID).num);
        crowns = player.currency[(int)LocalUser.CurrencyEnum.crowns];
        JObject refused = new ServerClient(player.sessionID).Send(new JObject { ["cmd"] = "quest.claimRewards", ["userQuestDailyID"] = unreached.ID });
        Assert.False((bool)refused["success"]);
        Assert.False(unreached.collected);
        Assert.Equal(crowns, player.currency[(int)LocalUser.CurrencyEnum.crowns]);

        Open<menu_DailyGoalsAndAchievements>().CloseMenu();
        Assert.True(game.RunUntil(() => Open<menu_DailyGoalsAndAchievements>() == null, 10));
    }

    // The reward list items of the menu of that cycle (the week's or the month's).
    static IEnumerable<listItem_DailyRewards> Items(DailyRewardProgress cycle)
    {
        menu_Mail mail = Open<menu_Mail>();
        menu_DailyRewards list = cycle.resetType == DailyRewardsManager.RESET_TYPE_WEEK ? mail.m_DailyRewardsWeek : mail.m_DailyRewardsMonth;
        return list.GetComponentsInChildren<listItem_DailyRewards>(true);
    }

    static T Open<T>() where T : GameMenu
    {
        return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(m => m.isActiveAndEnabled);
    }
}
