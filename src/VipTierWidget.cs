/*
 * Builds one row of the VIP track from a tier (null meaning level zero) and the tier after it. The
 * row has level badges at both ends, a slider showing the player's progress between their required
 * points with a points label that follows the slider, and the non-tier rewards whose points fall
 * in that range. Setup builds everything and sets the data fields that the later steps read.
 * Rebuild refreshes only the points label, the slider and the details panel's min-level text.
 * m_RewardWidgets collects the right-hand badge and each created reward item so GetRewardWidget
 * can find the view for a given reward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class VipTierWidget : MonoBehaviour
{
	[SerializeField] private VipLevelWidget m_LeftHandTierLevelWidget;
	[SerializeField] private VipLevelWidget m_RightHandTierLevelWidget;
	[SerializeField] private GameObject m_RewardItemExample;
	[SerializeField] private RectTransform m_RewardItemParent;
	[SerializeField] private Slider m_PointsSlider;
	[SerializeField] private GameObject m_PointsContainer;
	[SerializeField] private Text m_PointsText;
	[SerializeField] private VipTierDetailsWidget m_TierDetailsWidget;

	private GSVipTier m_TierData;
	private GSVipTier m_NextTierData;
	private List<IVipRewardWidget> m_RewardWidgets;

	/// <summary>
	/// Level zero starts at 0 points.
	/// </summary>
	public int MinTierPoints { get { return (m_TierData != null) ? m_TierData.RequiredPoints : 0; } }
	/// <summary>
	/// On the last tier, both ends use that tier's required points.
	/// </summary>
	public int MaxTierPoints { get { return (m_NextTierData != null) ? m_NextTierData.RequiredPoints : m_TierData.RequiredPoints; } }

	/// <summary>
	/// Creates the list when the object is built, so it exists before Setup adds to it.
	/// </summary>
	private VipTierWidget()
	{
		m_RewardWidgets = new List<IVipRewardWidget>();
	}

	public void Setup(GSVipTier tier, System.Action<GSVipTier, RectTransform> onInfoButtonClickedCallback)
	{
		m_TierDetailsWidget.Setup(tier, onInfoButtonClickedCallback);

		// Rewards - Add once so it can be scrolled in
		m_RewardWidgets.Add(m_RightHandTierLevelWidget);

		// Create Views
		SetupTierData(tier);
		// These steps read m_TierData and m_NextTierData, so SetupTierData has to come first.
		SetupTierLevelWidgets();
		SetupPointsText();
		SetupPointsSlider();
		SetupRewards();
	}

	public void Rebuild()
	{
		m_TierDetailsWidget.Rebuild();

		// Update Data
		SetupPointsText();
		SetupPointsSlider();
	}

	public IVipRewardWidget GetRewardWidget(GSVipReward reward)
	{
		for (int i = 0; i < m_RewardWidgets.Count; i++)
		{
			// Compares by reference and returns the first match.
			if (m_RewardWidgets[i].RewardData == reward)
				return m_RewardWidgets[i];
		}

		return null;
	}

	public void SetProgressBarValue(float value)
	{
		m_PointsSlider.value = value;
	}

	// Data
	private void SetupTierData(GSVipTier tier)
	{
		// Data
		m_TierData = tier;

		if (m_TierData != null)
		{
			m_NextTierData = m_TierData.GetNextTier();
		}
		else
		{
			// Level zero leads up to the first tier.
			m_NextTierData = GSVipTier.GetTierByIndex(0);
		}
	}

	// Tier Levels
	private void SetupTierLevelWidgets()
	{
		// If both tiers are null, no branch matches and the badges are left as they were.
		if (m_TierData != null && m_NextTierData != null)
		{
			m_LeftHandTierLevelWidget.Setup(m_TierData);
			m_RightHandTierLevelWidget.Setup(m_NextTierData);
		}
		else if (m_TierData == null && m_NextTierData != null)
		{
			// Set Left Hand to min level
			m_LeftHandTierLevelWidget.SetupAsMinLevel();
			m_RightHandTierLevelWidget.Setup(m_NextTierData);
		}
		else if (m_TierData != null && m_NextTierData == null)
		{
			m_LeftHandTierLevelWidget.Setup(m_TierData);
			m_RightHandTierLevelWidget.SetupAsMaxLevel();
		}
	}

	// Points
	private void SetupPointsText()
	{
		// Min Level and no points
		if (m_TierData == null && Singleton<VipManager>.Instance.VipPoints == 0)
		{
			m_PointsContainer.SetActive(false);
		}
		else if (Singleton<VipManager>.Instance.GetCurrentTier() == m_TierData)
		{
			m_PointsContainer.SetActive(true);
			m_PointsText.text = Singleton<VipManager>.Instance.VipPoints.ToString();
		}
		else
		{
			m_PointsContainer.SetActive(false);
		}
	}

	private void SetupPointsSlider()
	{
		m_PointsSlider.value = GetSliderValue();

		// Points Text is offset to the slider value
		RectTransform rtsSlider = m_PointsSlider.GetComponent<RectTransform>();
		RectTransform rtsPointsContainer = m_PointsContainer.GetComponent<RectTransform>();

		// Maps the slider value from 0..1 onto -half..half of the slider width, so the label's x
		// is measured from the slider's centre.
		float half = rtsSlider.rect.width / 2f;
		float x = MathUtil.ConvertRange(m_PointsSlider.value, 0f, 1f, -half, half);

		Vector2 pos = rtsPointsContainer.anchoredPosition;
		pos.x = x;
		rtsPointsContainer.anchoredPosition = pos;
	}

	// Rewards
	private void SetupRewards()
	{
		// Create the rewards the player has earned
		GSVipReward[] rewards = GSVipReward.GetRewardsInRange(MinTierPoints, MaxTierPoints);
		// The template is switched on while cloning so the copies start active, then hidden again
		// afterwards.
		m_RewardItemExample.SetActive(true);
		for(int i = 0; i < rewards.Length; i++)
		{
			// Ignore tier rewards, since they getting displayed
			if (rewards[i].IsTierReward == false)
			{
				CreateRewardItem(rewards[i]);
			}
		}

		m_RewardItemExample.SetActive(false);
	}

	private void CreateRewardItem(GSVipReward reward)
	{
		GameObject rewardWidgetGO = Instantiate(m_RewardItemExample, m_RewardItemParent, false);
		VipRewardWidget rewardWidget = rewardWidgetGO.GetComponent<VipRewardWidget>();
		// Passes the row's point range, along with the reward.
		rewardWidget.Setup(reward, MinTierPoints, MaxTierPoints);

		m_RewardWidgets.Add(rewardWidget);
	}

	// Helpers
	private float GetSliderValue()
	{
		int vipPoints = Singleton<VipManager>.Instance.VipPoints;
		if (m_TierData != null && m_NextTierData != null)
		{
			int min = m_TierData.RequiredPoints;
			int max = m_NextTierData.RequiredPoints;
			// Converts the player's points from the range between the two tiers' required points
			// into 0..1.
			return MathUtil.ConvertRange(vipPoints, min, max, 0, 1);
		}
		else if (m_TierData == null && m_NextTierData != null)
		{
			int min = 0;
			int max = m_NextTierData.RequiredPoints;
			return MathUtil.ConvertRange(vipPoints, min, max, 0, 1);
		}
		else if (m_TierData != null && m_NextTierData == null)
		{
			// Player has max level
			if (vipPoints < m_TierData.RequiredPoints)
			{
				return 0;
			}

			// Player has over max level
			return 1;
		}
		
		// Reached only when both tiers are null.
		return 0;
	}
}
