/*
 * Public fields only, no methods: a data record whose values are set by whoever fills it.
 */
using System.Collections.Generic;

namespace ServerObjects
{
  public class DailyRewardProgress
  {
    public int dailyRewardID;
    public int resetType;
    public List<int> daysToClaim;
    public int curDay;
    public string summonKeyID;
    public int endTs;
  }
}
