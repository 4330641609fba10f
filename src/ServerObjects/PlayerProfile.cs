namespace ServerObjects
{
  public class PlayerProfile
  {
  }
}
