namespace ServerObjects
{
  public class DungeonLastWeek
  {
  }
}
