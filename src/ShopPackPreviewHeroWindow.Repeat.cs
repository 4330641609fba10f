/*
 * Hero window for shop pack previews that also shows the upper-cased name and rarity, tinted with
 * the rarity colour.
 */
using UnityEngine;

public class ShopPackPreviewHeroWindow : HeroWindow
{
	public override void LoadHero(GSCharacter character)
	{
		base.LoadHero(character);

		m_HeroNameText.text = character.localizedName.ToUpper();
		m_HeroRarityText.color = character.rarityColor;
		m_HeroRarityText.text = character.localizedRarityName.ToUpper();
	}
}
