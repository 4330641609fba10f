/*
 * Describes an invasion event: ID, timing, level bounds, and phases keyed by string.
 */
using System.Collections.Generic;

namespace ServerObjects
{
  public class invasion
  {
    public string event_id;
    public long time_remaining;
    public long time_elapsed;
    public int min_level;
    public int max_level;
    public Dictionary<string, InvasionPhase> phases;
  }
}
