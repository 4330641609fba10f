/*
 * Loads a hero through the base window, then writes the uppercased display name and name, the
 * rarity text and colour, and a rarity gem sprite chosen by the character's rarity.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class DailyRewardsHeroWindow : HeroWindow
{
    public override void LoadHero(GSCharacter character)
    {
        base.LoadHero(character);

        //Set the text fields
        LocUtil.AssignText(m_HeroNameText, character.localizedDisplayName.ToUpper() + " " + character.localizedName.ToUpper());
        m_HeroRarityText.color = character.rarityColor;
        m_HeroRarityText.text = character.localizedRarityName.ToUpper();

        //Gem Rarity
        m_HeroRarityGem.SetSprite(string.Format(c_RarityGemName, character.rarity), false);
    }
}
