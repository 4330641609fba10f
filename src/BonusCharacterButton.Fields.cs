using UnityEngine.UI;

// An event bonus button: its picture and rarity mark, the rule it shows (or the brawl tiers), and
// the tooltip opened on a tap.
public partial class BonusCharacterButton
{
    public SpriteSwapper m_MainImage;
    public SpriteSwapper m_RarityImage;
    public Button m_Button;

    private GSEventPointRules m_Rule;
    private System.Collections.Generic.List<GSEventPointRules> m_BrawlTierRules;
    private GSTooltip m_Tooltip;
}
