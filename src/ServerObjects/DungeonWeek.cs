/*
 * A plain data record of three int second counts, with no behaviour.
 */
namespace ServerObjects
{
  public class DungeonWeek
  {
    public int leftSecs;
    public int lockWeekSecs;
    public int timeOffsetSecs;
  }
}
