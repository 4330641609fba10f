/*
 * Holds one user's numeric ID, username, password and level as public fields.
 */
namespace ServerObjects
{
  public class FbUser
  {
    public int id;
    public string password;
    public string username;
    public int level;
  }
}
