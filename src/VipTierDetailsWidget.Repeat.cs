/*
 * Fills the details panel for one VIP tier, or for the zero-points state when the tier is null.
 * The panel holds a header, an info button that reports the tier and its transform to a
 * caller-supplied callback, a minimum-level description, and one text line per benefit unlocked at
 * that tier's points. Setup must run before Rebuild, which only refreshes the minimum-level text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class VipTierDetailsWidget : MonoBehaviour 
{	
	private void Awake()
	{
		m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
	}

	public void Setup(GSVipTier tier, Action<GSVipTier, RectTransform> infoButtonClickedCallback)
	{
		m_TierData = tier;
		m_InfoButton.gameObject.SetActive(m_TierData != null);
		m_InfoButtonClickedCallback = infoButtonClickedCallback;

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
		// The text is set even while the container is hidden, using the points needed to reach
		// tier index 0.
		m_MinLevelDescriptionText.text = LocUtil.Localize("TXT_UI_VipMinLevelDescription_Top", Singleton<VipManager>.Instance.GetPointsToTier(0));
	}

    private void SetupHeaderText()
    {
        if(m_TierData != null)
        {
            m_HeaderText.text = LocUtil.Localize("TXT_UI_VipBenefitHeader", m_TierData.GetSortedIndex() + 1);
        }
        else
        {
            m_HeaderText.text = LocUtil.Localize("TXT_UI_VipBenefitZeroHeader");
        }
    }

	private void SetupBenefits()
	{
		if (m_TierData == null)
		{
			m_BenefitTextExample.gameObject.SetActive(false);
			return;
		}

		// The template is active only while cloning, so the copies start active, and it is hidden
		// again afterwards.
		m_BenefitTextExample.gameObject.SetActive(true);

        var benefits = Singleton<VipManager>.Instance.GetSortedUnlockedDisplayBenefits(m_TierData.RequiredPoints);

        for(int i = 0; i < benefits.Count; ++i)
		{
            CreateBenefitItem(benefits[i]);
		}

		m_BenefitTextExample.gameObject.SetActive(false);
	}

    private void CreateBenefitItem(GSVipBenefit benefit)
    {
        Text benefitItem = GameObject.Instantiate(m_BenefitTextExample, m_BenefitTextParent, false);
        benefitItem.text = benefit.GetLocalizedDescription();

        // Benefits first unlocked by this exact tier are tinted blue; older ones keep the template
        // colour.
        if (benefit.UnlockTier == m_TierData)
        {
            benefitItem.color = ColorConstants.VipBenefitBlue;
        }
    }

	private void OnInfoButtonClicked()
	{
		if (m_InfoButtonClickedCallback != null)
		{
			m_InfoButtonClickedCallback(m_TierData, m_InfoButton.transform as RectTransform);
		}
	}
}
