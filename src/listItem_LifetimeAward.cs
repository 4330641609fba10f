/*
 * Fills a lifetime award badge from server award data. It looks up the award's static data and
 * sets the icon, background, optional effect, rank text and tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_LifetimeAward : MonoBehaviour
{
    [SerializeField]
    private TooltipButton m_Tooltip;
    [SerializeField]
    private SpriteSwapper m_IconImage;
    [SerializeField]
    private SpriteSwapper m_BackgroundImage;
    [SerializeField]
    private RectTransform m_FxParent;
    [SerializeField]
    private Text m_Text;

    private ServerObjects.LifetimeAward m_Award;
    private GSLifetimeAward m_AwardData;
    
    public void Setup(ServerObjects.LifetimeAward award)
    {
        m_Award = award;
        m_AwardData = m_Award.GetAwardData();

        // Missing static data logs a warning and returns, leaving every visual and the tooltip as
        // they were.
        if(m_AwardData == null)
        {
            Debug.LogWarningFormat("Could not find GSLifetimeAward data for {0} at rank {1}", m_Award.LinkingID, m_Award.Rank);
            return;
        }

        m_IconImage.SetSprite(m_AwardData.IconImage);
        m_BackgroundImage.SetSprite(m_AwardData.BackgroundImage);
        
        var fx = m_AwardData.FxPrefab;
        if(fx != null)
        {
            // A new effect is created under m_FxParent on every Setup call, and none of the
            // earlier ones are removed.
            GameObject.Instantiate(fx, m_FxParent, false);
        }

        // The short text is formatted with the data's minimum rank, while the tooltip uses the
        // player's own rank and award date.
        m_Text.text = string.Format(m_AwardData.LocalizedShortText, m_AwardData.MinRank);
        m_Text.color = m_AwardData.RankTextColor;

        GSTooltip tooltip = new GSTooltip()
        {
            localizedHeaderText = m_AwardData.LocalizedName,
            localizedInfoText = string.Format(m_AwardData.LocalizedDescription, m_Award.Rank, m_Award.Timestamp.ToString("MM/dd/yyyy"))
        };
        
        m_Tooltip.SetCustomTooltip(tooltip);        
    }
}
