namespace ServerObjects
{
  public class DailyRewardProgress
  {
  }
}
