using System.Collections.Generic;

namespace ServerObjects
{
  public class UnitUpgrade
  {
    public int unitID;
    public int awakenedLevel;
    public int talentLevel;
    public int talentPoints;
    /// <summary>
    /// Talent levels keyed by talent name.
    /// </summary>
    public UnitUpgradeData upgrades;
  }

  public class UnitUpgradeData
  {
    public Dictionary<string, int> talents;
  }
}
