/*
 * Fills a row describing one battle. It sets a localized label with the battle number and rebuilds
 * one portrait per character by cloning a hidden template. It then shows the characters' total
 * power.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public partial class listItem_DDFloorBattleEnemies : MonoBehaviour
{
    public void Initialize(int battleNumber, List<Character> characters)
    {
        m_BattleText.text = LocUtil.Localize("TXT_UI_DraftDungeon_Battle") + " " + battleNumber;

        // The template stays hidden and only its clones are shown; earlier clones are destroyed so
        // repeated calls don't pile up portraits.
        m_PortraitSource.gameObject.SetActive(false);
        foreach(SimpleCharacterPortrait portrait in m_Portraits)
        {
            Destroy(portrait.gameObject);
        }
        m_Portraits.Clear();

        int powerSum = 0;
        foreach(Character character in characters)
        {
            SimpleCharacterPortrait portrait = GameObject.Instantiate(m_PortraitSource);
            portrait.gameObject.SetActive(true);
            portrait.transform.SetParent(m_PortraitSource.transform.parent, false);
            portrait.InitializeStaticCharacter(character);
            m_Portraits.Add(portrait);

            // Each power is rounded before summing, so 10.4 + 10.4 gives 20, not the 21 that
            // rounding 20.8 would give.
            powerSum += Mathf.RoundToInt(character.power);
        }
        m_PowerText.text = powerSum.ToString();
    }
}
