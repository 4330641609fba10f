// Stand-in for the GameSparks backend SDK (GameSparks.Core). The code names the namespace only
// (subMenu_PvpTournamentRewards.2.cs); nothing in it is called.
namespace GameSparks.Core
{
    public static class GS
    {
    }
}
