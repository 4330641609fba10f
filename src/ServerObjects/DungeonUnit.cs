namespace ServerObjects
{
  public class DungeonUnit
  {
  }
}
