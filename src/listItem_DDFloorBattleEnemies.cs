/*
 * Fills one battle row. It sets the localized battle label, rebuilds one portrait per character by
 * cloning a hidden template next to it, and shows the characters' summed power.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class listItem_DDFloorBattleEnemies : MonoBehaviour
{
    public Text m_BattleText;
    public Text m_PowerText;
    public SimpleCharacterPortrait m_PortraitSource;
    private List<SimpleCharacterPortrait> m_Portraits = new List<SimpleCharacterPortrait>(5);

    public void Initialize(int battleNumber, List<Character> characters)
    {
        m_BattleText.text = LocUtil.Localize("TXT_UI_DraftDungeon_Battle") + " " + battleNumber;

        // The template stays hidden, and each clone is activated on its own.
        m_PortraitSource.gameObject.SetActive(false);

        // Old clones are destroyed first, so calling Initialize again never stacks portraits.
        foreach (var portrait in m_Portraits)
        {
            Destroy(portrait.gameObject);
        }
        m_Portraits.Clear();

        int power = 0;
        foreach (var character in characters)
        {
            var portrait = Instantiate(m_PortraitSource);
            portrait.gameObject.SetActive(true);
            portrait.transform.SetParent(m_PortraitSource.transform.parent, false);
            portrait.InitializeStaticCharacter(character);

            m_Portraits.Add(portrait);
            // Each power is rounded before summing. For example, 10.4 and 10.4 give 20, where
            // rounding the 20.8 total would give 21.
            power += Mathf.RoundToInt(character.power);
        }

        m_PowerText.text = power.ToString();
    }
}
