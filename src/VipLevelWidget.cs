/*
 * A clickable badge at one end of a VIP tier range. It shows the tier's one-based level and
 * required points, or a fixed state for level zero or the maximum. A click opens a tooltip: fixed
 * tooltip IDs for the min and max states, otherwise a reward tooltip listing the items of the
 * tier's reward. Through IVipRewardWidget, callers can open that tooltip above the badge or play
 * the reward effect.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity; 


public partial class VipLevelWidget : MonoBehaviour, IVipRewardWidget
{
	[SerializeField] private Button		m_Button;
	[SerializeField] private Text		m_LevelText;
	[SerializeField] private Text		m_PointsText;
	[SerializeField] private GameObject	m_MaxPointsImage;
	[SerializeField] private SkeletonGraphic m_RewardFX;

	private bool		m_MinLevel = false;
	private bool		m_MaxLevel = false;
	private GSVipTier	m_TierData;
	private GSVipReward	m_RewardData;

	GSVipReward IVipRewardWidget.RewardData { get { return m_RewardData; } }

	[SerializeField]
	private float m_RewardToolipOffsetY = 20f;

	private void Awake()
	{
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void	Setup(GSVipTier tier)
	{
		m_TierData = tier;

		m_LevelText.gameObject.SetActive(true);
		// The sorted index is zero-based, so index 0 is shown as "1".
		m_LevelText.text = (m_TierData.GetSortedIndex() + 1).ToString();
		m_PointsText.text = m_TierData.RequiredPoints.ToString();
		m_MaxPointsImage.SetActive(false);
		m_RewardFX.gameObject.SetActive(false);

		// This may be null; ShowTooltip then shows nothing for a normal tier.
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
		// Null lets the tooltip pick its own position.
		ShowTooltip(null);
	}

	private void ShowTooltip(Vector2? overridePosition)
	{
		// The min and max flags are checked first and are only ever set to true, so a badge once
		// set up that way keeps its fixed tooltip even after Setup.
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

		string rewardItemMpName = m_RewardData.RewardItemMpNameID;
		// Expands the multipurpose item ID into the entries the reward tooltip lists.
		var qcs = DB.CraftingDB.FlattenMultipurposeQC(rewardItemMpName);
		string titleText = LocUtil.Localize("TXT_UI_VipRewardTooltipTitle", m_RewardData.RequiredPoints);

		RewardTooltip.Get().OpenTooltip(qcs, titleText, overridePosition);
	}

	#region IVipRewardWidget

	void IVipRewardWidget.MarkRewardCollected()
	{
	}

	void IVipRewardWidget.ShowTooltip()
	{
		RectTransform rt = transform as RectTransform;
		Vector2 position = rt.GetScreenPosition();
		// Lifts the tooltip above the badge by a serialized offset.
		position.y += m_RewardToolipOffsetY;

		ShowTooltip(position);
	}

	float IVipRewardWidget.PlayRewardFX()
	{
		// Play Audio FX
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_victorypanel_character_levelup", false);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_collect", false);
		m_RewardFX.gameObject.SetActive(true);
		m_RewardFX.AnimationState.SetAnimation(0, "Sheen_FX_V2", false);
		// A fixed 0.5 is returned whatever the animation's real length.
		return 0.5f;
	}

	[ContextMenu("TEST")]
	private void Test()
	{
		m_RewardFX.AnimationState.SetAnimation(0, "Sheen_FX_V2", true);
	}

	#endregion IVipRewardWidget
}
