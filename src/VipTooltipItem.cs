/*
 * Fills one tooltip row with a benefit's short and long localized text, then zeroes both text
 * rects' sizeDelta so they take their size from their anchors alone.
 */
using UnityEngine;
using UnityEngine.UI;

public class VipTooltipItem : MonoBehaviour
{
   [SerializeField]
   private Text m_TitleText;
   [SerializeField]
   private Text m_DescriptionText;

   public void Setup(GSVipBenefit benefit) {
      this.m_TitleText.text = benefit.GetLocalizedDescription();
      this.m_DescriptionText.text = benefit.GetLocalizedLongDescription();
      ((RectTransform)this.m_TitleText.transform).sizeDelta = Vector2.zero;
      ((RectTransform)this.m_DescriptionText.transform).sizeDelta = Vector2.zero;
   }
}
