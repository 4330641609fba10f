/*
 * Tints the banner with a character's rarity color and shows its localized rarity name in upper
 * case, for either of two character types.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class RarityBanner : MonoBehaviour {

    public void Initialize( GSCharacter character ) {
        // This overload skips whichever UI reference is not assigned.
        if ( m_BannerImage != null ) m_BannerImage.color = character.rarityColor;
        if ( m_RarityText != null ) m_RarityText.text = character.localizedRarityName.ToUpper();
    }

    public void Initialize( Character character )
    {
        m_BannerImage.color = character.rarityColor;
        m_RarityText.text = character.localizedDisplayRarity.ToUpper();
    }
}
