/*
 * Tracks a completed count and a position list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace ServerObjects
{
  public class TieredGachaProgress
  {
    public int num_completed;
    public List<int> positions = new List<int> ();
  }
}
