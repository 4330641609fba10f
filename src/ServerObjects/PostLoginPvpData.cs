/*
 * Carries PvP state after login: defenders, trophies, daily kills, tier and chest reset timestamp.
 */
namespace ServerObjects
{
  public class PostLoginPvpData
  {
    public int [] pvpDefenders;
    public int numTrophies;
    public int pvpDailyKills;
    public long pvpChestResetTS;
    public int pvpTier;
  }
}
