/*
 * Ad unit settings: each JSON key fills a private field, and read-only properties marked
 * JsonIgnore expose those values without serializing them again.
 */
using System.Linq;
using Newtonsoft.Json;

[System.Serializable]
public class GSAdUnit : GSStaticData<GSAdUnit>
{
	[JsonProperty("adsPerPeriod")]
	int	m_AdsPerPeriod;
	[JsonProperty("refreshPeriod")]
	int	m_RefreshPeriod;
	[JsonProperty("rewardCrowns")]
	int	m_RewardCrowns;
	[JsonProperty("rewardCoins")]
	int	m_RewardCoins;
	[JsonProperty("rewardItemMpNameID")]
	string	m_RewardItemMpNameID = string.Empty;

	[ JsonIgnore ]
	public int AdsPerPeriod { get { return m_AdsPerPeriod; } }
	[ JsonIgnore ]
	public int RefreshPeriod { get { return m_RefreshPeriod; } }
	[ JsonIgnore ]
	public int RewardCrowns { get { return m_RewardCrowns; } }
	[ JsonIgnore ]
	public int RewardCoins { get { return m_RewardCoins; } }
	[ JsonIgnore ]
	public string RewardItemMpNameID { get { return m_RewardItemMpNameID; } }

    /// <summary>
    /// Gets every multipurpose item matching the reward name ID and returns them as an array.
    /// </summary>
    public GSItemMultipurpose[] GetRewardItemMultipurpose() => GSItemMultipurpose.ByNameID(m_RewardItemMpNameID).ToArray();
}
