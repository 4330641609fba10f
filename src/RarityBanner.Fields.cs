using UnityEngine.UI;

// The banner tinted with the hero's rarity colour and its rarity text.
public partial class RarityBanner
{
	public Image m_BannerImage;
	public Text m_RarityText;
}
