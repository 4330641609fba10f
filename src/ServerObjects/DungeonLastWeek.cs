/*
 * A plain data record of public fields with no behaviour.
 */
namespace ServerObjects
{
  public class DungeonLastWeek
  {
    public int week;
    public int tier;
    public int deepestFloorIndex;
    public int deepestBattleIndex;
    public bool weeklyRewardAvailable;
  }
}
