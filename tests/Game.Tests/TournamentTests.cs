/*
 * Checks a full tournament match by driving the game through its UI. It reaches the village,
 * creates a second account on the game's server to be the opponent, and opens the tournament and
 * versus menus. It then adds every hero and fights on auto battle until the PvP reward sequence
 * shows. Tickets, defenders and trophies are checked before the test waits for the village again.
 * The finally block removes the second account from the server store and saves it, so later tests
 * in the shared game collection never see it.
 */
using System.Linq;
using Core.UI;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("game")]
public class TournamentTests
{
    readonly GameRun game;

    public TournamentTests(GameRun game)
    {
        this.game = game;
    }

    // The running tournament's opponent (a second account) opens the team select as the menu's fight does; the
    // team select's capped copies of the player's two heroes each take a slot, the match is fought to its end and
    // moves the tournament trophies of the attacker (kills, win) or of the defender (a defence won).
    [Fact]
    public void A_tournament_match_with_two_heroes_is_fought_to_its_end_against_a_second_account()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        var tournament = TournamentEvent.currentEvent;
        Assert.NotNull(tournament);
        var second = new ServerClient();
        int other = (int)second.Send(new JObject { ["cmd"] = "user.create" })["userID"];
        try
        {
            menu_EventTournament.OpenMenu(tournament);
            Assert.True(game.RunUntil(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_EventTournament), 10));
            var me = store.Find(BlitzHelper.currentUser.ID);
            // Trophies are read before the fight so the check after it can compare. The second
            // account may have no tournament record yet, so its count then starts at 0.
            int mine = me.tournament.trophies, theirs = store.Find(other).tournament?.trophies ?? 0;
            // One stamina item is spent per match, so after the fight exactly tickets - 1 must
            // remain.
            int tickets = BlitzHelper.currentUser.items[tournament.stamina_item_id];
            menu_PvpVersusMenu versus = null;
            ServerManager.Instance.SendMSG_tournamentGetOpponent(resp =>
                versus = VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, menu => menu.Setup(resp, tournament, true)));
            // Waits until the opponent reply has opened the versus menu and the shown name is the
            // second account's, so the team select is known to face that account.
            Assert.True(game.RunUntil(() => versus != null && versus.m_TeamSelect.m_OpponentName.text == store.Find(other).username, 20));
            var heroes = versus.m_TeamSelect.m_ScrollBox.GetComponentsInChildren<ButtonBehaviour>().Where(b => b.gameObject.name == "m_InfoButton").ToArray();
            // Expects one info button per owned unit, so pressing all of them puts every hero into
            // the team.
            Assert.Equal(BlitzHelper.currentUser.units.Count, heroes.Length);
            foreach (var hero in heroes)
                hero.FakePress();
            versus.m_TeamSelect.StartBattle();

            Assert.True(game.RunUntil(() =>
            {
                // Turns auto battle on at the first skill selection so the match plays to its end
                // without input. The predicate runs again on each pass until the PvP reward
                // sequence is active.
                if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION && !menu_BattleOptions.IsAutoBattleOn())
                    GameRun.Press(BattleUIManager.Instance().transform, "m_AutoBattleButton");
                return UnityEngine.Object.FindObjectOfType<RewardSequencePVP2>()?.isActiveAndEnabled == true;
            }, 120));
            Assert.Equal(tickets - 1, BlitzHelper.currentUser.items[tournament.stamina_item_id]);
            // Every owned unit must now be stored as a tournament defender. Both lists are sorted,
            // so their order does not matter.
            Assert.Equal(me.units.Keys.OrderBy(u => u), me.tournament.defenders.OrderBy(u => u));
            bool won = BattleManager.DidPlayerWin();
            Assert.True(won ? me.tournament.trophies > mine : store.Find(other).tournament.trophies > theirs);
            var sequence = UnityEngine.Object.FindObjectOfType<RewardSequencePVP2>();
            sequence.ButtonOkay();
            sequence.ButtonOkay();
            Assert.True(game.RunUntil(() => game.InVillage(), 60));
        }
        finally
        {
            store.State.players.Remove(other);
            store.Save();
        }
    }
}
