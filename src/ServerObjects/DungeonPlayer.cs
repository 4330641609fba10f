/*
 * A plain data record: public fields only, with no behaviour or validation.
 */
namespace ServerObjects
{
  public class DungeonPlayer
  {
    public int userID;
    public string username;
    public int avatarClassID;
    public int vipPoints;
    public string guildname;
    public int guildFlag;
    public int deepestFloorIndex;
    public int deepestBattleIndex;
  }
}
