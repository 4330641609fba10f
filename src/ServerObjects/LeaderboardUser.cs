namespace ServerObjects
{
  public class LeaderboardUser
  {
  }
}
