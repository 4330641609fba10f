/*
 * Describes one invasion phase: its battle, wave, enemy list, ally, difficulty data, and a story
 * point bounded by start and end IDs.
 */
using System.Collections.Generic;

namespace ServerObjects
{
  public class InvasionPhase
  {
    public List<string> enemies;
    public int battle_id;
    public string battle_name;
    public int wave;
    public int max_difficulty;
    public string ally_id;
    public InvasionStoryPoint story;
    public bool[] battleDifficulties;
  }

  public class InvasionStoryPoint
  {
    public int startId;
    public int endId;
  }
}
