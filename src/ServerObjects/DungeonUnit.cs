using System.Collections.Generic;

namespace ServerObjects
{
  // A hero's state in the draft dungeon: its health, whether it fell or was set aside, and the
  // cooldowns of its skills by skill id.
  public class DungeonUnit
  {
    public int unitID;
    public float hpPct = 1f;
    public bool died;
    public bool discarded;
    public Dictionary<string, int> skills = new Dictionary<string, int>();

    public static DungeonUnit Clone(DungeonUnit unit)
    {
      DungeonUnit clone = new DungeonUnit();
      clone.unitID = unit.unitID;
      clone.hpPct = unit.hpPct;
      clone.died = unit.died;
      clone.discarded = unit.discarded;
      clone.skills = unit.skills != null ? new Dictionary<string, int>(unit.skills) : null;
      return clone;
    }
  }
}
