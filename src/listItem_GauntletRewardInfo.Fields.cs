using UnityEngine;
using UnityEngine.UI;

// A gauntlet chest reward row's scene references and state: the item or hero shown, its quantity,
// the chance banner, and the tooltip with the bloop that points at what it explains.
public partial class listItem_GauntletRewardInfo
{
	[SerializeField] private GameObject m_ItemPanel;
	[SerializeField] private SpriteSwapper m_ItemImage;
	[SerializeField] private GameObject m_HeroPanel;
	[SerializeField] private SpriteSwapper m_HeroImage;
	[SerializeField] private SimpleCharacterPortrait m_HeroCard;
	[SerializeField] private GameObject m_HeroPieceImage;
	[SerializeField] private Text m_QuantityText;
	[SerializeField] private Text m_BannerText;
	[SerializeField] private GameObject m_AlwaysBanner;
	[SerializeField] private GameObject m_HighBanner;
	[SerializeField] private GameObject m_LowBanner;
	[SerializeField] private TooltipButton m_Tooltip;
	[SerializeField] private BloopAnimation m_TooltipBloop;

	private GSCharacter m_StaticCharacter;
}
