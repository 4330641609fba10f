/*
 * A plain data record; points is a long, while rank and rankDelta are ints.
 */
namespace ServerObjects
{
  public class LeaderboardGuild
  {
    public int guildID;
    public string name;
    public int level;
    public int flag;
    public long points;
    public int rank;
    public int rankDelta;
    public int index;
  }
}
