using Xunit;

[Collection("game")]
public class StartTests
{
    readonly GameRun game;

    public StartTests(GameRun game)
    {
        this.game = game;
    }

    // From the first scene the game fetches its endpoints, downloads its bundles and game data, and
    // hands on to the login scene, which creates the account.
    [Fact]
    public void First_scene_downloads_the_game_data_and_hands_on_to_login()
    {
        Assert.True(game.RunUntil(() => IntroTutorialManager.Instance != null, 60));
        Assert.Equal(1, GSStaticData<GSCharacter>.ByID("1").classID);
        Assert.Single(game.Server.Store.Players);
    }
}
