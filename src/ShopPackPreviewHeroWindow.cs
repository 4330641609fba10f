using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Derived HeroWindow for Packs with specific data for GSCharacter displayed in the match pack preview window.
/// </summary>
public class ShopPackPreviewHeroWindow : HeroWindow
{
    public Text m_HeroNameText;

    public Text m_HeroRarityText;


    /// <summary>
    /// Overridden to load specific HeroWindow data from GSCharacters.
    /// </summary>
    public override void LoadHero(GSCharacter character)
    {
        // The base load runs first. The name and rarity text are then set in upper case, with the
        // rarity text coloured by the rarity.
        base.LoadHero(character);
        m_HeroNameText.text = character.localizedName.ToUpper();
        m_HeroRarityText.color = character.rarityColor;
        m_HeroRarityText.text = character.localizedRarityName.ToUpper();
    }
}
