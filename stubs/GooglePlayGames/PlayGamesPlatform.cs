// Stand-in for Google Play Games for Unity (GooglePlayGames). The code names the namespace only
// (VillageManager.cs); nothing in it is called.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
    }
}
