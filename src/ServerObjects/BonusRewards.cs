/*
 * Holds two int-to-int maps, serialized as "currencies" and "items", for bonus reward amounts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServerObjects
{
  public class BonusRewards
  {
    [JsonProperty("currencies")]
    public Dictionary<int, int> m_Currencies;
    [JsonProperty("items")]
    public Dictionary<int, int> m_Items;
  }
}
