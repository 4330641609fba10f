/*
 * Holds the player's VIP points, the IDs of collected rewards and whether the free points were
 * taken. Newtonsoft fills the private fields from the JSON names shown. UpdateFromServer merges a
 * server copy into this one.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

[System.Serializable]
public class VipData
{
	[JsonProperty("points")]
	private int			m_Points;
	[JsonProperty("collectedRewards")]
	private List<string> m_CollectedRewards;
	[JsonProperty("collectedFreePoints")]
	private bool			m_CollectedFreeVipPoints;

	public int				Points { get { return m_Points; } }
	public bool				CollectedFreeVipPoints { get { return m_CollectedFreeVipPoints; } }

	public bool				IsRewardCollected(string rewardID)
	{
		return m_CollectedRewards.Contains(rewardID);
	}

	/// <summary>
	/// The merge only moves forward. Points are overwritten only by a positive value, the reward
	/// list is replaced only by a non-empty list (copied), and the free-points flag only goes from
	/// false to true. For example, local 120 with server 0 stays 120.
	/// </summary>
	public void				UpdateFromServer(VipData vipData)
	{
		if (vipData.m_Points > 0)
		{
			m_Points = vipData.m_Points;
		}

		if ((vipData.m_CollectedRewards != null) && (vipData.m_CollectedRewards.Count > 0))
		{
			m_CollectedRewards = new List<string>(vipData.m_CollectedRewards);
		}

		if (vipData.CollectedFreeVipPoints && !m_CollectedFreeVipPoints)
		{
			m_CollectedFreeVipPoints = vipData.m_CollectedFreeVipPoints;
		}
	}

	/// <summary>
	/// A missing or null collectedRewards becomes an empty list, so IsRewardCollected can call
	/// Contains safely.
	/// </summary>
	[OnDeserialized]
	private void			OnDeserialized(StreamingContext context)
	{
		if (m_CollectedRewards == null)
		{
			m_CollectedRewards = new List<string>();
		}
	}

	public void				ResetRewardData()
	{
	}

	public void				ForceUpdatePoints(int points)
	{
	}

	public void				ForceUpdateCollectedFreePoints(bool value)
	{
	}
}
