/*
 * Builds one row of the VIP progress view for a tier, where null means the zero-points stage. The
 * row has left and right level badges, a slider for the player's progress from this tier's points
 * to the next tier's, a points bubble placed along the slider, and reward markers for the non-tier
 * rewards in that point range. Setup must run once before Rebuild, which refreshes only the points
 * text, slider and details text. The right badge and each created VipRewardWidget go into
 * m_RewardWidgets, so GetRewardWidget can find the widget for a reward.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class VipTierWidget : MonoBehaviour 
{
    #region Public Properties
	public int MinTierPoints { get { return m_TierData == null ? 0 : m_TierData.RequiredPoints; } }
	/// <summary>
	/// With no next tier, the range falls back to this tier's own points, giving an empty range.
	/// </summary>
	public int MaxTierPoints { get { return m_NextTierData == null ? m_TierData.RequiredPoints : m_NextTierData.RequiredPoints; } }
    #endregion Public Properties

	public void Setup(GSVipTier tier, Action<GSVipTier, RectTransform> onInfoButtonClickedCallback)
	{
		m_TierDetailsWidget.Setup(tier, onInfoButtonClickedCallback);
		// The right-hand badge is added first so the next tier's own reward can be found through
		// it.
		m_RewardWidgets.Add(m_RightHandTierLevelWidget);
        SetupTierData(tier);
		SetupTierLevelWidgets();
		SetupPointsText();
		SetupPointsSlider();
		SetupRewards();
	}

	public void Rebuild()
	{
		m_TierDetailsWidget.Rebuild();

		SetupPointsText();
		SetupPointsSlider();
	}

    #region Public Functions
	public IVipRewardWidget GetRewardWidget(GSVipReward reward)
	{
		for (int i = 0; i < m_RewardWidgets.Count; ++i)
		{
			// Compares by reference and returns the first match, or null when no widget holds that
			// reward.
			if (m_RewardWidgets[i].RewardData == reward)
			{
				return m_RewardWidgets[i];
			}
		}

		return null;
	}

	public void SetProgressBarValue(float value)
	{
		m_PointsSlider.value = value;
	}
    #endregion Public Functions

	private void SetupTierData(GSVipTier tier)
	{
		m_TierData = tier;
		if (m_TierData != null)
		{
			m_NextTierData = m_TierData.GetNextTier();
		}
		else
		{
			//For 0 Points we use the first tier's data.
			m_NextTierData = GSVipTier.GetTierByIndex(0);
		}
	}

	private void SetupTierLevelWidgets()
    {
		// Covers normal, zero-points and last-tier rows; if both tiers are null, neither badge is
		// set up.
		if (m_TierData != null && m_NextTierData != null)
		{
			m_LeftHandTierLevelWidget.Setup(m_TierData);
			m_RightHandTierLevelWidget.Setup(m_NextTierData);
		}
		else if (m_TierData == null && m_NextTierData != null)
		{
			m_LeftHandTierLevelWidget.SetupAsMinLevel();
			m_RightHandTierLevelWidget.Setup(m_NextTierData);
		}
		else if (m_TierData != null && m_NextTierData == null)
		{
			m_LeftHandTierLevelWidget.Setup(m_TierData);
			m_RightHandTierLevelWidget.SetupAsMaxLevel();
		}
    }

    private void SetupPointsText()
    {
		// The points bubble shows only on the row for the player's current tier, and never on the
		// zero-points row while the player has no points.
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

        RectTransform sliderTransform = m_PointsSlider.GetComponent<RectTransform>();
        RectTransform pointsBallTransform = m_PointsContainer.GetComponent<RectTransform>();

        float halfSize = sliderTransform.rect.width / 2.0f;
        // Slides the points bubble across the slider width. Treating ConvertRange as linear, value
        // 0 sits at the left edge, 0.5 in the centre and 1 at the right edge.
        float x = MathUtil.ConvertRange(m_PointsSlider.value, 0, 1, -halfSize, halfSize);
        pointsBallTransform.anchoredPosition = new Vector2(x, pointsBallTransform.anchoredPosition.y);
    }

    private void SetupRewards()
    {
		GSVipReward[] rewardsInRange = GSVipReward.GetRewardsInRange(MinTierPoints, MaxTierPoints);

		// The template is active only while cloning so the copies start active.
		m_RewardItemExample.SetActive(true);
        for (int i = 0; i < rewardsInRange.Length; ++i)
        {
            // Tier rewards are skipped here because the level badges carry them.
            if (!rewardsInRange[i].IsTierReward)
            {
				CreateRewardItem(rewardsInRange[i]);
            }
        }
        m_RewardItemExample.SetActive(false);
    }

	private void CreateRewardItem(GSVipReward reward)
	{
		GameObject prefab = GameObject.Instantiate(m_RewardItemExample, m_RewardItemParent, false);
		VipRewardWidget rewardWidget = prefab.GetComponent<VipRewardWidget>();
		rewardWidget.Setup(reward, MinTierPoints, MaxTierPoints);
		m_RewardWidgets.Add(rewardWidget);
	}

	private float GetSliderValue()
	{
		int currentPoints = Singleton<VipManager>.Instance.VipPoints;

		if (m_TierData != null && m_NextTierData != null)
		{
			int minTier = m_TierData.RequiredPoints;
			int maxTier = m_NextTierData.RequiredPoints;
			// With this tier at 100 points, the next at 300 and the player at 200, the slider sits
			// at about 0.5.
			return MathUtil.ConvertRange(currentPoints, minTier, maxTier, 0, 1);
		}
		else if (m_TierData == null && m_NextTierData != null)
		{
			return MathUtil.ConvertRange(currentPoints, 0, m_NextTierData.RequiredPoints, 0, 1);
		}
		else if (m_TierData != null && m_NextTierData == null)
		{
			// On the last tier the bar is either empty or full, depending only on whether its
			// points are reached.
			if (currentPoints < m_TierData.RequiredPoints)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}

		// Reached only when both tiers are null.
		return 0;
	}
}
