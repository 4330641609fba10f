using UnityEngine;
using Xunit;

[Collection("game")]
public class BattleTests
{
    readonly GameRun game;

    public BattleTests(GameRun game)
    {
        this.game = game;
    }

    // A new player's intro battle (PreBattleClearManager loads the battle scene, the map and the models; the
    // player's auto battle plays it) is fought through both waves to a win, and the tutorial then hands the
    // player on to the village. If the run went to the village without it (a test gave the intro battle's
    // key), the game is started again as a new player.
    [Fact]
    public void Intro_battle_is_won_through_both_waves_and_hands_on_to_the_village()
    {
        if (game.IntroBattle == null && game.InVillage())
        {
            PlayerPrefs.DeleteAll();
            StartSceneManager.RestartGame();
            Assert.True(game.RunUntil(() => !game.InVillage(), 10));
        }
        Assert.True(game.ToVillage());
        Assert.Equal((true, 2, 3), game.IntroBattle);
        Assert.Null(BattleManager.Instance());
        Assert.True(PostBattleClearManager.Instance.IsDone());
    }
}
