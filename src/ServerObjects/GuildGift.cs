/*
 * Identifies a guild gift by string and int IDs, with the giver's name.
 */
namespace ServerObjects
{
  public class GuildGift
  {
    public string giftId;
    public string giverName;
    public int guildGiftId;
  }
}
