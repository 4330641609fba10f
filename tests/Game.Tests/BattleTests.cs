using Xunit;

[Collection("game")]
public class BattleTests
{
    readonly GameRun game;

    public BattleTests(GameRun game)
    {
        this.game = game;
    }

    // The new player's intro battle (PreBattleClearManager loads the battle scene, the map and the models;
    // the player's auto battle plays it) is fought through both waves to a win, and the tutorial then hands
    // the player on to the village.
    [Fact]
    public void Intro_battle_is_won_through_both_waves_and_hands_on_to_the_village()
    {
        Assert.True(game.ToVillage());
        Assert.Equal((true, 2, 3), game.IntroBattle);
        Assert.Null(BattleManager.Instance());
        Assert.True(PostBattleClearManager.Instance.IsDone());
    }
}
