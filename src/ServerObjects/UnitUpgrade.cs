using System.Collections.Generic;

namespace ServerObjects
{
  public class UnitUpgrade
  {
    public int unitID;
    public int awakenedLevel;
    public int talentLevel;
    public int talentPoints;
    public UnitUpgradeData upgrades;
  }

  public class UnitUpgradeData
  {
    /// <summary>
    /// Talent levels keyed by talent name.
    /// </summary>
    public Dictionary<string, int> talents;
    /// <summary>
    /// Gear levels keyed by gear slot name.
    /// </summary>
    public Dictionary<string, int> gear;
  }
}
