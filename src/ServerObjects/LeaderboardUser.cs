/*
 * A plain data record like the guild entry, with user, avatar and guild fields; points is a long.
 */
namespace ServerObjects
{
  public class LeaderboardUser
  {
    public int userID;
    public string username;
    public int level;
    public int avatarID;
    public int vipPoints;
    public string guildName;
    public int guildFlagID;
    public long points;
    public int rank;
    public int rankDelta;
    public int index;
  }
}
