namespace ServerObjects
{
  public class DungeonPlayer
  {
  }
}
