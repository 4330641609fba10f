/*
 * Shows the player's VIP progress in the store. Setup reads the current and next tier from
 * VipManager and fills the slider, progress text and level label, or switches to a MAX state when
 * there is no next tier. While enabled, the widget reruns Setup on every point change. The tooltip
 * button lists the next tier's reward items, using the reward data cached by the last Setup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DB;

public partial class StoreVipWidget : MonoBehaviour
{
	[SerializeField]
	private Slider m_Slider;
	[SerializeField]
	private Text m_ProgressText;
	[SerializeField]
	private Text m_LevelText;
	[SerializeField]
	private GameObject m_MaxLevelImage;
	[SerializeField]
	private Button m_TooltipButton;

	private GSVipTier m_CurrentTier = null;
	private GSVipTier m_NextTier	= null;
	private GSVipReward m_RewardData = null;

	// Use this for initialization
	void Awake()
	{
		m_TooltipButton.onClick.AddListener (OnTooltipButtonClicked);
	}

	/// <summary>
	/// Paired with the unsubscribe in OnDisable so a disabled widget gets no updates; if VipManager
	/// is absent, nothing is subscribed.
	/// </summary>
	void OnEnable()
	{
		if (VipManager.Instance != null) {
			VipManager.Instance.OnPointsChanged += OnVipPointsChanged; 
		}
	}

	void OnDisable()
	{
		if (VipManager.Instance != null) {
			VipManager.Instance.OnPointsChanged -= OnVipPointsChanged;    
		}
	}
		
	public void Setup()
	{
        m_CurrentTier = VipManager.Instance.GetCurrentTier();
        // With no current tier the player is below the first tier, so the target becomes the tier
        // at index 0.
        m_NextTier    = m_CurrentTier != null ? m_CurrentTier.GetNextTier() : GSVipTier.GetTierByIndex(0); 

		m_Slider.value = GetSliderValue ();

        if (m_NextTier != null) {
			m_ProgressText.text	= string.Format("{0}/{1}", VipManager.Instance.VipPoints, m_NextTier.RequiredPoints);
			m_LevelText.gameObject.SetActive (true);
			// Shows the level being worked towards, one above the current tier level.
			m_LevelText.text    = (VipManager.Instance.GetCurrentTierLevel () + 1).ToString ();
			m_MaxLevelImage.SetActive (false);
			m_RewardData = m_NextTier.GetTierReward();
        } else {
			m_ProgressText.text = "MAX";
			m_LevelText.gameObject.SetActive (false);
			m_MaxLevelImage.SetActive (true);
        }
    }

	private float GetSliderValue()
	{
		int currentPoints = VipManager.Instance.VipPoints;

		//Slider value is reference from 0-1
		if (this.m_CurrentTier != null && this.m_NextTier != null) {
			int lowerBound = this.m_CurrentTier.RequiredPoints;
			int upperBound = this.m_NextTier.RequiredPoints;

			return MathUtil.ConvertRange (currentPoints, lowerBound, upperBound, 0f, 1f);
		} else if (this.m_CurrentTier == null && this.m_NextTier != null) {
			return MathUtil.ConvertRange (currentPoints, 0f, this.m_NextTier.RequiredPoints, 0f, 1f);
		} else if (this.m_CurrentTier != null && this.m_NextTier == null) {
			if (currentPoints < m_CurrentTier.RequiredPoints) {
				return 0f;
			} else {
				return 1f;
			}
		} else {
			return 0f;	
		}
	}

    void OnVipPointsChanged(int pointsChange, string source)
    {
        Setup();
    }

    void OnTooltipButtonClicked()
    {
        // m_RewardData is only set in Setup's next-tier branch, so at max level there is nothing
        // to show.
        if (m_NextTier == null) 
		{
			return;	
		}

        string multipurposeReward = m_RewardData.RewardItemMpNameID;
        List<CraftingDB.QuantityChanceItem> itemList = CraftingDB.FlattenMultipurposeQC(multipurposeReward);

        string rewardText = LocUtil.Localize("TXT_UI_VipRewardTooltipTitle", m_RewardData.RequiredPoints);

        RewardTooltip.Get().OpenTooltip(itemList, rewardText);
    }
}
