namespace ServerObjects
{
  public class LeaderboardGuild
  {
  }
}
