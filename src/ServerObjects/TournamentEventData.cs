/*
 * Public fields only, with no logic; the personal and guild standings each carry their own
 * trophies, rank and reward-available flag.
 */
namespace ServerObjects
{
  // The player's standing in the running tournament.
  public class TournamentEventData
  {
    public int personalTrophies;
    public int personalRank;
    public bool personalRewardAvailable;
    public int guildTrophies;
    public int guildRank;
    public bool guildRewardAvailable;
    public int matchesPlayed;
    public int winStreak;
    public int opponentRank;
    public int guildTrophiesChange;
  }
}
