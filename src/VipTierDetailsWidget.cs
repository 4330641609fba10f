/*
 * Fills the benefits panel for one VIP tier. A null tier means level zero and shows instead a
 * description of the points needed to reach the first tier. Setup stores the tier and the
 * info-button callback and then builds the min-level text, header and benefit rows. Rebuild
 * refreshes only the min-level text, whose point count comes from VipManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class VipTierDetailsWidget : MonoBehaviour
{
	[SerializeField] private Text		m_HeaderText;
	[SerializeField] private Button		m_InfoButton;
	[SerializeField] private GameObject	m_MinLevelContainer;
	[SerializeField] private Text		m_MinLevelDescriptionText;
	[SerializeField] private Text		m_BenefitTextExample;
	[SerializeField] private RectTransform m_BenefitTextParent;

	private GSVipTier			m_TierData;
	private GSTooltip			m_InfoTooltip;
	private System.Action<GSVipTier, RectTransform>	m_InfoButtonClickedCallback;

	private void Awake()
	{
		m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
	}

	public void Setup(GSVipTier tier, System.Action<GSVipTier, RectTransform> infoButtonClickedCallback)
	{
		m_TierData                   = tier;
		// A null tier (level zero) hides the info button.
		m_InfoButton.gameObject.SetActive(m_TierData != null);
		m_InfoButtonClickedCallback  = infoButtonClickedCallback;

		SetupMinLevelText();
		SetupHeaderText();
		SetupBenefits();
	}

	public void Rebuild()
	{
		SetupMinLevelText();
	}

	private void SetupMinLevelText()
	{
		m_MinLevelContainer.gameObject.SetActive(m_TierData == null);
		// The text is refreshed even while its container is hidden.
		m_MinLevelDescriptionText.text = LocUtil.Localize("TXT_UI_VipMinLevelDescription_Top", Singleton<VipManager>.Instance.GetPointsToTier(0));
	}

	private void SetupHeaderText()
	{
		if (m_TierData != null)
		{
			// Shown one-based, matching the level badges.
			m_HeaderText.text = LocUtil.Localize("TXT_UI_VipBenefitHeader", m_TierData.GetSortedIndex() + 1);
		}
		else
		{
			m_HeaderText.text = LocUtil.Localize("TXT_UI_VipBenefitZeroHeader");
		}
	}

	private void SetupBenefits()
	{
		// Min Level
		if (m_TierData == null)
		{
			m_BenefitTextExample.gameObject.SetActive(false);
			return;
		}

		// The template is switched on while cloning so the copies start active, then hidden again
		// afterwards.
		m_BenefitTextExample.gameObject.SetActive(true);

		// Gets every display benefit unlocked up to this tier's required points.
		List<GSVipBenefit> benefits = Singleton<VipManager>.Instance.GetSortedUnlockedDisplayBenefits(m_TierData.RequiredPoints);
		for (int i = 0; i < benefits.Count; i++)
		{
			CreateBenefitItem(benefits[i]);
		}

		m_BenefitTextExample.gameObject.SetActive(false);
	}

	private void CreateBenefitItem(GSVipBenefit benefit)
	{
		Text textItem = Instantiate(m_BenefitTextExample, m_BenefitTextParent, false);
		textItem.text = benefit.GetLocalizedDescription();

		// Different Highlighted
		if (benefit.UnlockTier == m_TierData)
		{
			textItem.color = ColorConstants.VipBenefitBlue;
		}
	}

	private void OnInfoButtonClicked()
	{
		// Passes the button's RectTransform so the callback can place its content relative to it.
		m_InfoButtonClickedCallback?.Invoke(m_TierData, m_InfoButton.transform as RectTransform);
	}
}
