namespace ServerObjects
{
  public class FriendshipObj
  {
  }
}
