namespace ServerObjects
{
  // The friendship experience two hero classes have gained together.
  public class FriendshipObj
  {
    public int classID1;
    public int classID2;
    public int exp;
  }
}
