/*
 * Fills a rarity tooltip's text labels each time it is enabled, in one of two modes. Static mode
 * writes one rarity name and its color per label, starting at rarity 1. Dynamic mode reads the
 * hero selected in the hero collection menu and shows the ranks of its current rarity leading up
 * to the next rarity. It also shows icons for both rarities and highlights the current rank. A
 * mouse click or an Escape release closes the tooltip through a zoop animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tooltip_Rarities : MonoBehaviour
{
    public List<Text> m_TextRarities;
    public List<Sprite> m_SpriteRarities;

    public List<SpriteSwapper> m_IconRarities;
    public Text m_TextHeader;
    public Font m_KlintBlack;
    public Font m_KlintBold;

    public bool m_isStaticTooltip = true;

    void OnEnable()
    {
        if (m_isStaticTooltip)
            SetStaticRarities();
        else
            SetDynamicRarities();
    }

    void SetStaticRarities()
    {
        for (int j=0; j<m_TextRarities.Count; j++)
        {
            m_TextRarities[j].text = LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[j+1]);
            m_TextRarities[j].color = ColorConstants.RarityColor(j+1);
        }
    }

    void SetDynamicRarities()
    {
        menu_HeroCollections collections = VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection);

        // Icon 0 shows the current rarity and icon 1 the next one, and sprites are indexed by
        // rarity minus one, so rarity 2 uses sprites 1 and 2.
        if (m_IconRarities[0] != null)
            m_IconRarities[0].SetSprite(m_SpriteRarities[(int)collections.m_SelectedUnit.rarity-1].name, false);
        if (m_IconRarities[1] != null)
            m_IconRarities[1].SetSprite(m_SpriteRarities[(int)collections.m_SelectedUnit.rarity].name, false);
              
        m_TextHeader.text   = collections.m_SelectedUnit.localizedDisplayRarity + " > " + GetDisplayRarity((int)collections.m_SelectedUnit.rarity, 0, true);
        bool current        = false;

        // Each label but the last shows a rank of the current rarity, and the last names the next
        // rarity when one exists. Once a label's text matches the hero's localized rarity, current
        // stays true, so that label and all later ones are shown fully opaque while earlier ones
        // are dimmed to 0.4.
        for (int i=1; i<=m_TextRarities.Count; i++)
        {
            if (i == m_TextRarities.Count)
            {
                m_TextRarities[i-1].text    = GetDisplayRarity((int)collections.m_SelectedUnit.rarity, i, true);
                m_TextRarities[i-1].color   = ColorConstants.RarityColor((int)collections.m_SelectedUnit.rarity + 1);
            }
            else
            {
                m_TextRarities[i-1].text    = GetDisplayRarity((int)collections.m_SelectedUnit.rarity, i, false);
                m_TextRarities[i-1].color   = ColorConstants.RarityColor((int)collections.m_SelectedUnit.rarity);
            }

            if (collections.m_SelectedUnit.localizedDisplayRarity == m_TextRarities[i-1].text)
            {
                current = true;
                m_TextRarities[i-1].font = m_KlintBlack;
            }
            else
            {
                m_TextRarities[i-1].font = m_KlintBold;
            }

            if (current == false)
            {
                m_TextRarities[i-1].CrossFadeAlpha(0.4f, 0f, true);
            }
            else
            {
                m_TextRarities[i-1].CrossFadeAlpha(1f, 0f, true);
            }
        }
    }

    string GetDisplayRarity(int rarity, int rank, bool maxRank)
    {
        // With maxRank set and a next rarity defined, this returns only that rarity's name.
        // Otherwise it returns the current rarity's name and the rank, so rank 2 gives the name
        // followed by " 2".
        if (maxRank && GSCharacter.localizeRarityIDSuffix.ContainsKey(rarity+1))
        {
            return LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[rarity+1]);
        }
        else if (GSCharacter.localizeRarityIDSuffix.ContainsKey(rarity))
        {
            return string.Format("{0} {1}", LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[rarity]), rank);
        }
        else
        {
            Debug.LogError("GSCharacter.localizedDisplayRarity: Failed to localized rarity " + rarity + " of rank " + rank + ".");
            return Core.Str.EMPTY;
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
        {
            ZoopAnimation.StartZoop(gameObject, false, null);
        }
    }
}
