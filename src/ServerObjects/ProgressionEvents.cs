using System.Collections.Generic;

namespace ServerObjects
{
  // The player's progress in every progression event, by event id.
  public class ProgressionEvents : Dictionary<string, ProgressionEventProgress>
  {
  }
}
