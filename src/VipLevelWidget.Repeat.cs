/*
 * Shows one VIP tier badge with its level number and required points, or a fixed minimum or
 * maximum state, and opens a matching tooltip when tapped or when asked through IVipRewardWidget.
 * One of the three Setup methods picks the state. When the tooltip opens, the min and max flags
 * win over any reward data. PlayRewardFX plays two sounds and a sheen animation and returns a
 * fixed 0.5.
 */
using UnityEngine;
using DG.Tweening;

public partial class VipLevelWidget : MonoBehaviour, IVipRewardWidget
{
	private void Awake()
	{
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(GSVipTier tier)
	{
		m_TierData = tier;
		m_LevelText.gameObject.SetActive(true);
		// The level shown is one-based: the tier at sorted index 0 displays 1, while the
		// minimum-level badge shows 0.
		m_LevelText.text = (m_TierData.GetSortedIndex() + 1).ToString();
		m_PointsText.text = m_TierData.RequiredPoints.ToString();
		m_MaxPointsImage.SetActive(false);

		m_RewardFX.gameObject.SetActive(false);
		// May be null, in which case ShowTooltip opens nothing for this badge and RewardData
		// reports null.
		m_RewardData = m_TierData.GetTierReward();
	}

	public void SetupAsMinLevel()
	{
		m_MinLevel = true;
		m_LevelText.gameObject.SetActive(true);
		m_LevelText.text = "0";
		m_PointsText.text = "0";
		m_MaxPointsImage.SetActive(false);
		
		m_RewardFX.gameObject.SetActive(false);
	}

	public void SetupAsMaxLevel()
	{
		m_MaxLevel = true;
		m_LevelText.gameObject.SetActive(false);
		m_PointsText.text = LocUtil.Localize("TXT_UI_VipLevelMax");
		m_MaxPointsImage.SetActive(true);
		
		m_RewardFX.gameObject.SetActive(false);
	}

	private void OnButtonClicked()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		// A null position leaves placement to the tooltip; the interface version passes a screen
		// position instead.
		ShowTooltip(null);
	}

	private void ShowTooltip(Vector2? overridePosition)
	{
		if (m_MinLevel)
		{
			Tooltip.Get().OpenTooltip("VipBadge_MinLevel");
			return;
		}

		if (m_MaxLevel)
		{
			Tooltip.Get().OpenTooltip("VipBadge_MaxLevel");
			return;
		}

		if (m_RewardData == null)
		{
			return;
		}

		string mpName = m_RewardData.RewardItemMpNameID;
		var itemList = DB.CraftingDB.FlattenMultipurposeQC(mpName);
		var tooltipTitle = LocUtil.Localize("TXT_UI_VipRewardTooltipTitle", m_RewardData.RequiredPoints);
		RewardTooltip.Get().OpenTooltip(itemList, tooltipTitle, overridePosition);
	}

	#region IVipRewardWidget
	GSVipReward IVipRewardWidget.RewardData
	{
		get
		{
			return m_RewardData;
		}
	}

	void IVipRewardWidget.MarkRewardCollected()
	{
		//Does nothing. Not collectible.
	}

	void IVipRewardWidget.ShowTooltip()
	{
		RectTransform rewardWidgetTransform = transform as RectTransform;
		Vector2 screenPosition = rewardWidgetTransform.GetScreenPosition();
		// Moves the tooltip vertically from the widget's screen position by a serialized offset.
		screenPosition.y += m_RewardToolipOffsetY;
		ShowTooltip(screenPosition);
	}

	float IVipRewardWidget.PlayRewardFX()
	{
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_victorypanel_character_levelup", false);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_collect", false);
		m_RewardFX.gameObject.SetActive(true);
		m_RewardFX.AnimationState.SetAnimation(0, "Sheen_FX_V2", false);
		// Fixed value returned no matter how long the animation actually runs.
		return 0.5f;
	}
	#endregion IVipRewardWidget

	#region Test
	[ContextMenu("TEST")]
	private void Test()
	{
		m_RewardFX.AnimationState.SetAnimation(0, "Sheen_FX_V2", true);
	}
	#endregion Test
}
