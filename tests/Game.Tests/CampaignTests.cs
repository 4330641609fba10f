using System.Linq;
using Xunit;

[Collection("game")]
public class CampaignTests
{
    readonly GameRun game;

    public CampaignTests(GameRun game)
    {
        this.game = game;
    }

    // A battle of the map, from its team select (a hero tapped in), started on the server (its stamina spent)
    // and won by the auto battle through BattleManager: battleOver's rewards from the battle's data (coins in
    // the reward's range, the win key that opens the next battle) are
    // kept by the server and by the game.
    [Fact]
    public void A_map_battle_is_won_and_its_rewards_kept()
    {
        Assert.True(game.ToVillage());
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        menu_Map map = null;
        int battleID = 0;
        // The first team select may start the conditional tutorials, which close the menus: the map is opened again.
        Assert.True(game.RunUntil(() =>
        {
            map = VillageManager.Instance.GetMenu<menu_Map>();
            if (map == null || !map.isActiveAndEnabled)
                VillageManager.Instance.ButtonMap();
            else if (!map.heroPicker.isActiveAndEnabled && map.GetBattleID() > 0 && !IntroTutorialManager.isTutorial)
            {
                battleID = map.GetBattleID();
                map.ButtonOpenHeroPicker();
            }
            return map != null && map.isActiveAndEnabled && map.heroPicker.isActiveAndEnabled;
        }, 60));
        var battle = DB.BattleDB.GetBattleByID(battleID);
        var reward = DB.BattleDB.GetBattleRewards(battle.ID);
        if (!map.heroPicker.GetSelectedUnits().Any(u => u > 0))
            map.heroPicker.GetComponentsInChildren<MapHeroPanel>().First(p => p.GetCharacter() != null)
                .GetComponentsInChildren<Core.UI.ButtonBehaviour>().First(b => b.name == "m_InfoButton").FakePress();
        Assert.True(game.RunUntil(() => map.heroPicker.GetSelectedUnits().Any(u => u > 0), 5));

        // The battle's cost is taken from the stamina the server counts (its account level's maximum less what
        // is used, regenerating by the clock); what is left is the same on both sides.
        long exp = player.exp, coins = player.currency[(int)LocalUser.CurrencyEnum.coins];
        int max = Singleton<StaminaManager>.Instance.GetStaminaMax();
        double before = System.Math.Min(max, max - player.stamina[1].amountUsed + player.stamina[1].elapsedTime * GSProperties.ByIdAsFloat("stamina regeneration per second"));
        map.heroPicker.ButtonFight();
        Assert.True(game.RunUntil(() => BattleManager.Instance() != null && BattleOverManager.Get() != null, 30));
        int left = (int)Singleton<StaminaManager>.Instance.GetStamina();
        Assert.InRange(left, (int)System.Math.Floor(before - battle.staminaCost), (int)System.Math.Floor(before - battle.staminaCost) + 1);
        Assert.Equal(max - left, player.stamina[1].amountUsed);
        Assert.True(game.RunUntil(() =>
        {
            if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION && !menu_BattleOptions.IsAutoBattleOn())
                GameRun.Press(BattleUIManager.Instance().transform, "m_AutoBattleButton");
            return BattleOverManager.Get() != null && BattleOverManager.Get().BattleOverResponseReceived;
        }, 300));

        Assert.True(BattleManager.DidPlayerWin());
        Assert.True(player.keys.ContainsKey(battle.winKey) && BlitzHelper.currentUser.HasKey(battle.winKey));
        // The stamina cost as player experience, more while the schedule runs an xp event.
        Assert.InRange(player.exp - exp, battle.staminaCost, battle.staminaCost * 2);
        Assert.Equal(player.exp, BlitzHelper.currentUser.exp);
        Assert.InRange(player.currency[(int)LocalUser.CurrencyEnum.coins] - coins, reward.minCurrency, reward.maxCurrency);
        Assert.Equal(player.currency[(int)LocalUser.CurrencyEnum.coins], BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins]);

        // Back to the village, whose menu queue opens the map again after a story battle: the menus are closed.
        UnityEngine.Object.FindObjectOfType<RewardSequencePVE>().ButtonMap();
        Assert.True(game.RunUntil(() => game.InVillage(), 60));
        game.RunUntil(() => { VillageManager.Instance.CloseAllMenus(); return false; }, 3);
    }
}
