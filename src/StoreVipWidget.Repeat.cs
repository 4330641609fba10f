/*
 * Shows a player's VIP progress toward the next tier as a slider, a points/required text and a
 * level number, or a max-level badge when no next tier exists. Setup reads the current tier from
 * VipManager and derives the next tier, storing both in fields that GetSliderValue and the tooltip
 * handler read later. While enabled, the widget listens for point changes and reruns Setup on each
 * one. The tooltip button opens the reward list of the next tier.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using DB;

public partial class StoreVipWidget : MonoBehaviour
{
	#region Unity Methods

	void Awake()
	{
		m_TooltipButton.onClick.AddListener(OnTooltipButtonClicked);
	}

	void OnEnable()
	{
		if (VipManager.Instance != null)
		{
			// Subscribing here and removing in OnDisable pairs each subscription with its removal;
			// if the manager is null at enable time, the widget does not refresh on point changes.
			VipManager.Instance.OnPointsChanged += OnVipPointsChanged;
		}
	}

	void OnDisable()
	{
		if (VipManager.Instance != null)
		{
			VipManager.Instance.OnPointsChanged -= OnVipPointsChanged;
		}
	}

	#endregion

	#region Public Methods

	public void Setup()
	{
        m_CurrentTier = VipManager.Instance.GetCurrentTier();

        if (m_CurrentTier == null)
        {
            // A player with no tier yet works toward the first tier, at index 0.
            m_NextTier = GSVipTier.GetTierByIndex(0);
        }
        else
        {
            m_NextTier = m_CurrentTier.GetNextTier();
        }
        
        // This runs after both tier fields are set, because GetSliderValue reads them.
        m_Slider.value = GetSliderValue();

		if (m_NextTier != null)
		{
			m_ProgressText.text = string.Format("{0}/{1}", VipManager.Instance.VipPoints, m_NextTier.RequiredPoints);

			m_LevelText.gameObject.SetActive(true);
			// Displays the current tier level plus one, so a player at level 2 sees 3.
			m_LevelText.text = (VipManager.Instance.GetCurrentTierLevel() + 1).ToString();
			m_MaxLevelImage.SetActive(false);

            // The reward is only refreshed while a next tier exists; at max tier the tooltip
            // handler returns before reading it.
            m_RewardData = m_NextTier.GetTierReward();
		}
		else
		{
			m_ProgressText.text = "MAX";
			m_LevelText.gameObject.SetActive(false);
			m_MaxLevelImage.SetActive(true);
		}
	}

	#endregion

	#region Private Methods

	private float GetSliderValue()
	{
		int currentPoints	= VipManager.Instance.VipPoints;

		// In between tiers
		if (m_CurrentTier != null && m_NextTier != null)
		{
			int minPoints	= m_CurrentTier.RequiredPoints;
			int maxPoints	= m_NextTier.RequiredPoints;
			
			// Measures progress only within the band between the current tier's threshold and the
			// next tier's threshold, not from zero.
			return MathUtil.ConvertRange(currentPoints, minPoints, maxPoints, 0f, 1f);
		}

		// Havent reached the first tier yet
		if (m_CurrentTier == null && m_NextTier != null)
		{
			return MathUtil.ConvertRange(currentPoints, 0, m_NextTier.RequiredPoints, 0f, 1f);
		}

		// Reached the max tier
		if (m_CurrentTier != null && m_NextTier == null)
		{
			// At max tier the bar is either empty or full, depending on whether points still meet
			// the current tier's requirement.
			if (currentPoints < m_CurrentTier.RequiredPoints)	return 0f;
			return 1f;
		}

		return 0f;
	}

	private void OnVipPointsChanged(int pointsChange, string source)
	{
		// Both arguments are ignored; the widget is rebuilt from the manager's current state.
		Setup();
	}

	private void OnTooltipButtonClicked()
	{
		if (m_NextTier == null)	return;

		string multiPurposeRewardName				= m_RewardData.RewardItemMpNameID;
		List<CraftingDB.QuantityChanceItem> toolTipItems	= CraftingDB.FlattenMultipurposeQC(multiPurposeRewardName);

        string tooltipTitle							= LocUtil.Localize("TXT_UI_VipRewardTooltipTitle", m_RewardData.RequiredPoints);

		RewardTooltip.Get().OpenTooltip(toolTipItems, tooltipTitle);
	}

	#endregion
}
