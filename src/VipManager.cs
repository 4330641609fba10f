/*
 * Keeps the player's cached VIP data and derives from its point total the current tier, the
 * unlocked benefits and the rewards that can still be collected. Server updates enter through
 * UpdateCachedDataFromServer, which raises points and tier events and rebuilds the VIP alerts. A
 * reward collection stores the reward and caller callback in two fields, sends a server message,
 * and uses those fields when the response arrives, so only one collection should be in flight at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;

public partial class VipManager : Singleton<VipManager>
{
	public event Action<GSVipTier> OnTierChanged;
	public static event Action<GSVipReward> OnRewardCollected;
	public event Action<int, string> OnPointsChanged; //pointsDelta, source

	private Action<ServerObj_Response> m_CollectRewardCallback = null;
	private GSVipReward m_CollectingRewardData = null;

	// Testing
	private static string s_VIP_Benefits_Test = "VIPBenefitsTest";

	/// <summary>
	/// Reads as 0 when no VIP data has been cached yet, so every points check below treats a
	/// missing cache as zero points.
	/// </summary>
	public int VipPoints
	{
		get
		{
			return VipData == null ? 0 : VipData.Points;
		}
	}

	public List<GSVipBenefit> GetCurrentUnlockedBenefits()
	{
		return GetUnlockedBenefits(VipPoints);
	}

	/// <summary>
	/// Walks every benefit type except NONE: MaxValue types add only the highest benefit the points
	/// reach, Cumulative types add every reached benefit, and any other accumulation type adds
	/// nothing.
	/// </summary>
	public List<GSVipBenefit> GetUnlockedBenefits(int points)
	{
		List<GSVipBenefit> unlockedBenefits = new List<GSVipBenefit>();

		Array enumArray = Enum.GetValues(typeof(GSVipBenefit.BenefitType));
		for (int i = 0; i < enumArray.Length; i++)
		{
			GSVipBenefit.BenefitType benefitTypeChecked = (GSVipBenefit.BenefitType)enumArray.GetValue(i);
			if (benefitTypeChecked == GSVipBenefit.BenefitType.NONE)
			{
				continue;
			}

			GSVipBenefitData benefitData = GSVipBenefitData.ByBenefitType(benefitTypeChecked);

			if (benefitData.Accumulation == GSVipBenefitData.AccumulationType.MaxValue)
			{
				GSVipBenefit unlockedBenefit = GSVipBenefit.GetHighestBenefitOfType(benefitTypeChecked, points);
				if (unlockedBenefit != null)
				{
					unlockedBenefits.Add(unlockedBenefit);
				}
			}
			else if (benefitData.Accumulation == GSVipBenefitData.AccumulationType.Cumulative)
			{
				unlockedBenefits.AddRange(GSVipBenefit.GetCumulativeBenefitsOfType(benefitTypeChecked, points));
			}
		}

		return unlockedBenefits;
	}

	/// <summary>
	/// Same walk as GetUnlockedBenefits, but chosen by DisplayAccumulation, so a type can
	/// accumulate one way for effect and another for display.
	/// </summary>
	public List<GSVipBenefit> GetUnlockedDisplayBenefits(int points)
	{
		List<GSVipBenefit> unlockedBenefits = new List<GSVipBenefit>();

		Array enumArray = Enum.GetValues(typeof(GSVipBenefit.BenefitType));
		for (int i = 0; i < enumArray.Length; i++)
		{
			GSVipBenefit.BenefitType benefitTypeChecked = (GSVipBenefit.BenefitType)enumArray.GetValue(i);
			if (benefitTypeChecked == GSVipBenefit.BenefitType.NONE)
			{
				continue;
			}

			GSVipBenefitData benefitData = GSVipBenefitData.ByBenefitType(benefitTypeChecked);

			if (benefitData.DisplayAccumulation == GSVipBenefitData.AccumulationType.MaxValue)
			{
				GSVipBenefit unlockedBenefit = GSVipBenefit.GetHighestBenefitOfType(benefitTypeChecked, points);
				if (unlockedBenefit != null)
				{
					unlockedBenefits.Add(unlockedBenefit);
				}
			}
			else if (benefitData.DisplayAccumulation == GSVipBenefitData.AccumulationType.Cumulative)
			{
				unlockedBenefits.AddRange(GSVipBenefit.GetCumulativeBenefitsOfType(benefitTypeChecked, points));
			}
		}

		return unlockedBenefits;
	}

	public List<GSVipBenefit> GetSortedUnlockedDisplayBenefits(int points)
	{
		List<GSVipBenefit> unlockedBenefits = GetUnlockedDisplayBenefits(points);

		unlockedBenefits.Sort(delegate (GSVipBenefit x, GSVipBenefit y)
		{
			return GSVipBenefit.Compare(x, y);
		});

		return unlockedBenefits;
	}

	/// <summary>
	/// Scans the tiers from the last one backward and returns the first whose RequiredPoints the
	/// points reach; with tiers ordered 0, 100, 250, 500 and 300 points, the scan skips 500 and 250
	/// and returns 100. Returns null if none is reached or no tiers exist.
	/// </summary>
	public GSVipTier GetCurrentTier()
	{
		int points = VipPoints;
		GSVipTier[] sortedTiers = GSVipTier.GetSortedTiers();

		if (sortedTiers != null)
		{
			for (int i = sortedTiers.Length - 1; i >= 0; --i)
			{
				if (points >= sortedTiers[i].RequiredPoints)
				{
					return sortedTiers[i];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// One-based level, so 0 means no tier is reached.
	/// </summary>
	public int GetCurrentTierLevel()
	{
		GSVipTier tier = GetCurrentTier();
		if (tier != null)
		{
			return tier.GetSortedIndex() + 1;
		}

		return 0;
	}

	public int GetPointsToTier(int index)
	{
		return GetPointsToTier(GSVipTier.GetTierByIndex(index));
	}

	/// <summary>
	/// Clamped at zero: a 300-point tier with 120 points gives 180, and with 400 points gives 0; a
	/// null tier also gives 0.
	/// </summary>
	public int GetPointsToTier(GSVipTier tier)
	{
		if (tier == null)
		{
			return 0;
		}

		return Mathf.Max(0, tier.RequiredPoints - VipPoints);
	}

	public bool CanCollectReward(string rewardID)
	{
		GSVipReward rewardData = GSStaticData<GSVipReward>.ByID(rewardID);
		if (rewardData == null)
		{
			Debug.LogWarningFormat("GSVipReward with id {0} does not exist", rewardID);
			return false;
		}
		return CanCollectReward(rewardData);
	}

	/// <summary>
	/// True only for a reward that exists, whose RequiredPoints are reached and that the cached
	/// data does not already mark as collected.
	/// </summary>
	public bool CanCollectReward(GSVipReward rewardData)
	{
		return rewardData != null &&
			VipPoints >= rewardData.RequiredPoints &&
			VipData != null &&
			!VipData.IsRewardCollected(rewardData.id);
	}

	public bool IsRewardCollected(GSVipReward rewardData)
	{
		return rewardData != null && IsRewardCollected(rewardData.id);
	}

	public bool IsRewardCollected(string rewardID)
	{
		return VipData != null && VipData.IsRewardCollected(rewardID);
	}

	public GSVipReward[] GetUncollectedRewards()
	{
		List<GSVipReward> result = new List<GSVipReward>();
		GSVipReward[] allRewards = GSVipReward.GetSortedRewards();

		for (int i = 0; i < allRewards.Length; ++i)
		{
			if (CanCollectReward(allRewards[i]))
			{
				result.Add(allRewards[i]);
			}
		}

		return result.ToArray();
	}

	/// <summary>
	/// On refusal the stored reward is cleared and the callback gets null, so callers must handle a
	/// null response.
	/// </summary>
	public void CollectReward(string rewardID, Action<ServerObj_Response> callback)
	{
		m_CollectingRewardData = GSStaticData<GSVipReward>.ByID(rewardID);
		if (!CanCollectReward(m_CollectingRewardData))
		{
			Debug.LogWarningFormat("Can't collect reward with id {0}", rewardID);
			m_CollectingRewardData = null;
			if (callback != null)
			{
				callback(null);
			}
			return;
		}

		m_CollectRewardCallback = callback;
		ServerManager.Instance.SendMSG_CollectVipReward(rewardID, OnCollectRewardResponseReceived);
	}

	public void GiveFreePoints(Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GiveFreeVipPoints(callback);
	}

	public void UpdateCachedDataFromServer(VipData vipData, string source)
	{
		//if vip data is null, init it
		if (VipData == null)
		{
			VipData = vipData;
		}

		// The old total is read before the merge so the points delta and the tier check compare
		// before and after.
		int oldPoints = VipData.Points;
		VipData.UpdateFromServer(vipData);
		InvokePointsUpdated(oldPoints, VipData.Points, source);
		TryInvokeTierChangedEvent(oldPoints, VipData.Points);

		UpdateNotifications();
	}

	/// <summary>
	/// Raises the static event with the stored reward whatever the response holds, then clears that
	/// reward before passing the response on.
	/// </summary>
	private void OnCollectRewardResponseReceived(ServerObj_Response response)
	{
		if (OnRewardCollected != null)
		{
			OnRewardCollected(m_CollectingRewardData);
		}

		m_CollectingRewardData = null;
		if (m_CollectRewardCallback != null)
		{
			m_CollectRewardCallback(response);
		}
	}

	/// <summary>
	/// Tiers are compared as object references, which bypasses any overloaded equality on
	/// GSVipTier.
	/// </summary>
	private void TryInvokeTierChangedEvent(int oldPoints, int newPoints)
	{
		if (oldPoints == newPoints)
		{
			return;
		}
		GSVipTier oldTier = GSVipTier.GetTierForPoints(oldPoints);
		GSVipTier newTier = GSVipTier.GetTierForPoints(newPoints);

		if ((object)oldTier != (object)newTier && OnTierChanged != null)
		{
			OnTierChanged(newTier);
		}
	}

	private void InvokePointsUpdated(int oldPoints, int newPoints, string source)
	{
		// The delta is new minus old: going from 120 to 150 points reports +30.
		if (oldPoints != newPoints && OnPointsChanged != null)
		{
			OnPointsChanged(newPoints - oldPoints, source);
		}
	}

	private void UpdateNotifications()
	{
		// Both VIP alert types are cleared first so the counts set below replace any earlier ones.
		AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.VIP);
		AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New, AlertManager.AlertCategory.VIP);

		GSVipReward[] unUncollectedRewards = GetUncollectedRewards();
		// While free points are uncollected, a single New alert is shown and pending rewards are
		// not counted.
		if (!VipData.CollectedFreeVipPoints) 
		{
			
				AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, 1, AlertManager.AlertType.New, AlertManager.AlertCategory.VIP);
		}
		else if (unUncollectedRewards.Length > 0)
		{
			// Any tier reward among the pending ones makes the alert ActionAvailable; otherwise it
			// is New, with the count of all pending rewards.
			AlertManager.AlertType alertType = CountTierRewards(unUncollectedRewards) > 0 ? AlertManager.AlertType.ActionAvailable : AlertManager.AlertType.New;

			AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, unUncollectedRewards.Length, alertType, AlertManager.AlertCategory.VIP);
		}
	}

	private int CountTierRewards(GSVipReward[] rewards)
	{
		if (rewards == null)
		{
			return 0;
		}

		int count = 0;
		for (int i = 0; i < rewards.Length; i++)
		{
			if (rewards[i] != null && rewards[i].IsTierReward)
			{
				++count;
			}
		}

		return count;
	}
}
