namespace ServerObjects
{
  public class DungeonWeek
  {
  }
}
