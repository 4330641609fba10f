using System.Collections.Generic;

namespace ServerObjects
{
  // The guild gifts waiting for the player.
  public class GGifts : List<GuildGift>
  {
  }
}
