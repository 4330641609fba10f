/*
 * Fills one tooltip row with a benefit's short and long localized text and sets both text rects'
 * size delta to zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class VipTooltipItem : MonoBehaviour 
{
	public void Setup(GSVipBenefit benefit)
	{
		m_TitleText.text = benefit.GetLocalizedDescription();
		m_DescriptionText.text = benefit.GetLocalizedLongDescription();
		((m_TitleText.transform as RectTransform)).sizeDelta = Vector2.zero;
		((m_DescriptionText.transform as RectTransform)).sizeDelta = Vector2.zero;
	}
}
