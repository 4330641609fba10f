using UnityEngine;
using UnityEngine.UI;

// One reward of a gacha box: the reward entry and how often it has been pulled, its item or hero
// display, banners, quantity and tooltip.
public partial class listItem_GachaBoxReward
{
	private GSGachaList m_GachaListItem;
	private int m_MaxPulls;
	private int m_CountPulled;
	private Character m_Character;

	public GameObject m_ExpendedPanel;
	public UITintable m_MainPanel;
	public GameObject m_RareBanner;
	public GameObject m_GenericBanner;
	public Text m_BannerText;
	public GameObject m_ItemPanel;
	public GameObject m_HeroPanel;
	public GameObject m_HeroPieceImage;
	public SpriteSwapper m_ItemImage;
	public Text m_QuantityText;
	public TooltipButton m_Tooltip;
	public UIButtonBloop m_TooltipBloop;
	public SpriteSwapper m_HeroImage;
	public Button m_HeroButton;
	public SimpleCharacterPortrait m_HeroCard;
}
