using UnityEngine;

/**
 * Filename: Hero Talent Tab
 * Description: Deals With Button Layout/functionality inside subMenu_HeroInfo.
 *              Traits: Button for opening up Talent Menu
 */
public partial class HeroTalentTab : MonoBehaviour
{
    // Called when Hero is Selected
    // Toggles visibility depending on Hero Rarity (Hide if Common/Uncommon)
    public void OnHeroSelected(Character hero, menu_HeroCollections parent)
    {
        m_SelectedCharacter = hero;
        m_Parent = parent;
        // Heroes below rare hide the tab, but the unlock flag below is still set when a tree
        // exists.
        gameObject.SetActive(m_SelectedCharacter.rarity >= Character.Rarity.rare);
        TalentTree talentTree = GSTalentPreset.GetTalentTree(m_SelectedCharacter.affinity);
        m_TalentMenuUnlocked = false;

        if (talentTree == null)
        {
            return;
        }

        // Unlocked only when the selected hero's affinity has a talent tree.
        m_TalentMenuUnlocked = true;
    }

    public void OnClicked()
    {
        if (m_TalentMenuUnlocked == true)
        {
            m_Parent.SetMenuState((int)menu_HeroCollections.MenuState.talentState);
        }
        else
        {
            Tooltip.Get().OpenTooltip("Talent_HeroLevelTooLow");
        }
    }
}
