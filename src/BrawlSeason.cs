using Newtonsoft.Json;
using ServerObjects;

// The season that a brawl week belongs to: weeks StartWeek .. StartWeek + WeeksPerSeason - 1, the
// last of them being the big brawl.
public class BrawlSeason
{
	public int ID;
	public int StartWeek;
	public int WeeksPerSeason;
	public LeaderboardRanking RankInfo;

	[JsonIgnore]
	private Brawl m_Brawl;

	public void Setup(Brawl brawl)
	{
		m_Brawl = brawl;
	}

	[JsonIgnore]
	public bool HasUncollectedRewards
	{
		get { return RankInfo != null && RankInfo.IsRanked && !RankInfo.Collected; }
	}

	public bool BigBrawlIsActive()
	{
		return m_Brawl != null && m_Brawl.week == StartWeek + WeeksPerSeason - 1;
	}

	public long GetEndTimestamp()
	{
		if (m_Brawl == null)
		{
			return 0;
		}

		int weeksLeft = StartWeek + WeeksPerSeason - 1 - m_Brawl.week;
		return m_Brawl.end + weeksLeft * (m_Brawl.end - m_Brawl.start);
	}
}
