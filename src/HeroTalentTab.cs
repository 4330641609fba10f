/*
 * Shows a talent tab only for heroes above Epic rarity. A click either switches the parent
 * collection menu to state 6 or opens a tooltip. OnHeroSelected must run before OnClicked, because
 * it sets both the parent and the unlock flag.
 */
using UnityEngine;
using DB;

public class HeroTalentTab : MonoBehaviour
{
    #region Public Functions

    public void OnHeroSelected(Character hero, menu_HeroCollections parent)
    {
        m_SelectedCharacter = hero;
        m_Parent = parent;

        // Compares the rarity enum values, so the tab is active only for rarities after Epic; an
        // Epic hero hides it.
        gameObject.SetActive(m_SelectedCharacter.rarity > Character.Rarity.Epic);

        TalentTree talentTree = GSTalentPreset.GetTalentTree(m_SelectedCharacter.affinity);
        // The flag is reset before the lookup, so a hero without a tree never keeps the previous
        // hero's unlocked state.
        m_TalentMenuUnlocked = false;

        if(talentTree == null)
        {
            return;
        }

        // Unlocked only when the selected hero's affinity has a talent tree.
        m_TalentMenuUnlocked = true;
    }

    public void OnClicked()
    {
        if(m_TalentMenuUnlocked == true)
        {
            m_Parent.SetMenuState(6);
        }
        else
        {
            Tooltip.Get().OpenTooltip("Talent_HeroLevelTooLow");
        }
    }

    #endregion

    #region Private Data

    menu_HeroCollections m_Parent;
    Character m_SelectedCharacter;

    bool m_TalentMenuUnlocked = false;

    #endregion
}
