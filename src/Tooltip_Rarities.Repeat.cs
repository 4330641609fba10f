/*
 * Fills a rarity tooltip when it is enabled and closes it with a zoop on any click or Escape. In
 * static mode it lists every rarity by name and colour. In dynamic mode it reads the unit selected
 * in the hero collections menu and lays out its current rarity ranks followed by the next rarity.
 * Entries before the unit's current rank are dimmed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class Tooltip_Rarities : MonoBehaviour
{
	private void OnEnable()
	{
		if (m_isStaticTooltip)
		{
			SetStaticRarities();
		}
		else
		{
			SetDynamicRarities();
		}
	}

	private void SetStaticRarities()
	{
		// Entry i shows rarity i+1, since the rarity suffix table and colours start at 1.
		for (int i = 0; i < m_TextRarities.Count; i++)
		{
			m_TextRarities[i].text = LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[i + 1]);
			m_TextRarities[i].color = ColorConstants.RarityColor(i + 1);
		}
	}

	/// <summary>
	/// Icons show the sprite for the current rarity (index rarity-1) and for the next one (index
	/// rarity). The header reads "current &gt; next".
	/// </summary>
	private void SetDynamicRarities()
	{
		menu_HeroCollections collectMenu = VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection);

		if (m_IconRarities[0] != null)
		{
			m_IconRarities[0].SetSprite(m_SpriteRarities[(int)collectMenu.m_SelectedUnit.rarity - 1].name, false);
		}
		if (m_IconRarities[1] != null)
		{
			m_IconRarities[1].SetSprite(m_SpriteRarities[(int)collectMenu.m_SelectedUnit.rarity].name, false);
		}

		m_TextHeader.text = collectMenu.m_SelectedUnit.localizedDisplayRarity + " > " + GetDisplayRarity((int)collectMenu.m_SelectedUnit.rarity, 0, true);

		bool currentFound = false;
		// With three entries and rarity 2, the texts are "<rarity 2 name> 1", "<rarity 2 name> 2"
		// and then the rarity 3 name in rarity 3's colour.
		for (int i = 1; i <= m_TextRarities.Count; i++)
		{
			if (i == m_TextRarities.Count)
			{
				m_TextRarities[i - 1].text = GetDisplayRarity((int)collectMenu.m_SelectedUnit.rarity, i, true);
				m_TextRarities[i - 1].color = ColorConstants.RarityColor((int)(collectMenu.m_SelectedUnit.rarity) + 1);
			}
			else
			{
				m_TextRarities[i - 1].text = GetDisplayRarity((int)collectMenu.m_SelectedUnit.rarity, i, false);
				m_TextRarities[i - 1].color = ColorConstants.RarityColor((int)(collectMenu.m_SelectedUnit.rarity));
			}

			// The entry matching the unit's displayed rarity gets the black font. Entries before
			// it stay at 0.4 alpha, and it and all later ones are fully opaque.
			if (collectMenu.m_SelectedUnit.localizedDisplayRarity == m_TextRarities[i - 1].text)
			{
				currentFound = true;
				m_TextRarities[i - 1].font = m_KlintBlack;
			}
			else
			{
				m_TextRarities[i - 1].font = m_KlintBold;
			}

			if (!currentFound)
			{
				m_TextRarities[i - 1].CrossFadeAlpha(0.4f, 0, true);
			}
			else
			{
				m_TextRarities[i - 1].CrossFadeAlpha(1f, 0, true);
			}
		}
	}

	string GetDisplayRarity(int rarity, int rank, bool maxRank)
	{
		// maxRank returns the next rarity's name when that rarity exists; otherwise it falls back
		// to "name rank" for the current rarity. An unknown rarity logs an error and yields an
		// empty string.
		if (maxRank && GSCharacter.localizeRarityIDSuffix.ContainsKey(rarity + 1))
		{
			return LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[rarity + 1]);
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
        // Any left click, including one inside the tooltip, closes it.
        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
        {
			ZoopAnimation.StartZoop(gameObject, false);
		}
	}
}
