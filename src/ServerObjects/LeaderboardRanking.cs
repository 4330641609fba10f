/*
 * Holds a leaderboard result whose points, rank, ranked flag and collected flag live in private
 * JSON-mapped fields behind read-only properties. SetCollected is the only member that changes
 * state, and it only sets the collected flag to true.
 */
using Newtonsoft.Json;

namespace ServerObjects
{
  public class LeaderboardRanking
  {
    [JsonProperty("points")]
    private int m_Points;
    [JsonProperty("rank")]
    private int m_Rank;
    [JsonProperty("isRanked")]
    private bool m_IsRanked;
    [JsonProperty("collected")]
    private bool m_Collected;

    public int Points
    {
      get { return m_Points; }
    }

    public int Rank
    {
      get { return m_Rank; }
    }

    public bool IsRanked
    {
      get { return m_IsRanked; }
    }

    public bool Collected
    {
      get { return m_Collected; }
    }

    public void SetCollected()
    {
      m_Collected = true;
    }
  }
}
