using System;
using System.Linq;
using ServerObjects;
using Xunit;

// A dungeon floor through the game's own menus and battle with the server stand-in: the tower's next floor
// is fought with a hero picked in its hero picker and the game's auto battle, and climbed in the server's
// kept state; a lost tower battle is a strike.
[Collection("game")]
public class DungeonTests
{
    readonly GameRun game;

    public DungeonTests(GameRun game)
    {
        this.game = game;
    }

    ServerObj_Response Answer(Action<Action<ServerObj_Response>> send)
    {
        ServerObj_Response answer = null;
        send(r => answer = r);
        Assert.True(game.RunUntil(() => answer != null, 10));
        return answer;
    }

    [Fact]
    public void A_tower_floor_is_climbed_through_its_battle_and_a_defeat_is_a_strike()
    {
        Assert.True(game.ToVillage());
        var player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        var tower = TowerManager.Instance;
        int floor = tower.CurrentFloorIndex;

        VillageManager.Instance.ButtonTower();
        var menu = VillageManager.Instance.GetMenu<menu_Tower>();
        Assert.True(game.RunUntil(() => menu.isActiveAndEnabled, 5));
        menu.ButtonBattle();
        var picker = menu.GetComponentInChildren<subMenu_TowerHeroPicker>();
        var hero = BlitzHelper.currentUser.units.Values.OrderByDescending(u => u.displayPower).First();
        if (!picker.GetSelectedUnits().Contains(hero.unitID)) // a tower floor's restricted slot may hold it already
            picker.ButtonUnitSelected(hero, 0);
        picker.ButtonFight();
        Assert.True(game.RunUntil(() =>
        {
            if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION && !menu_BattleOptions.IsAutoBattleOn())
                GameRun.Press(BattleUIManager.Instance().transform, "m_AutoBattleButton");
            return UnityEngine.Object.FindObjectOfType<RewardSequencePVE>()?.isActiveAndEnabled == true;
        }, 120));
        Assert.Equal(floor + 1, player.tower.floorIndex);
        Assert.Equal(floor + 1, tower.CurrentFloorIndex);
        UnityEngine.Object.FindObjectOfType<RewardSequencePVE>().ButtonVillage();
        // The village opens the progression event's menu first while a reached goal waits to be collected (the
        // earlier tests' battles): closed, the tower's menu follows.
        bool closed = false;
        Assert.True(game.RunUntil(() =>
        {
            menu_EventProgression queued = VillageManager.TryGetMenu<menu_EventProgression>();
            if (!closed && queued != null && queued.isActiveAndEnabled)
            {
                queued.CloseMenu();
                closed = true;
            }
            return game.InVillage() && VillageManager.Instance.GetMenu<menu_Tower>()?.isActiveAndEnabled == true;
        }, 60));
        VillageManager.Instance.GetMenu<menu_Tower>().CloseMenu();

        // A lost battle: the floor stays, a strike is kept until the decay period has run.
        tower.StartBattle(tower.CurrentFloorIndex, new System.Collections.Generic.List<Character> { hero });
        game.RunUntil(() => false, 1);
        Assert.True(Answer(cb => tower.EndBattle(false, cb)).success);
        Assert.True(GameRun.ByTheClock(() => tower.StrikeCount == 1));
        Assert.Equal(floor + 1, player.tower.floorIndex);
        Assert.True(player.tower.strikeCooldownTS > GameServer.PlayerStore.Now());
    }
}
