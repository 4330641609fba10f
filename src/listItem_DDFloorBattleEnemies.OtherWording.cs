/*
 * Lists one battle's enemy portraits under a localized battle label and shows their combined
 * power.
 */
using UnityEngine;
using ServerObjects;
using I2.Loc;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class listItem_DDFloorBattleEnemies : MonoBehaviour
{
    public void Initialize(int battleNumber, List<Character> characters)
    {
        m_BattleText.text = LocUtil.Localize("TXT_UI_DraftDungeon_Battle") + " " + battleNumber;

        // delete old portraits
        m_PortraitSource.gameObject.SetActive(false);
        // Clones from earlier calls are destroyed and the template stays hidden, so repeated calls
        // do not stack portraits.
        foreach(SimpleCharacterPortrait obj in m_Portraits)
        {
            Destroy(obj.gameObject);
        }
        m_Portraits.Clear();

        int power = 0;
        foreach (Character blitzChar in characters)
        {
            // create portrait
            SimpleCharacterPortrait res = Instantiate(m_PortraitSource);
            res.gameObject.SetActive(true);
            // Passing false keeps the clone's local layout under the template's parent.
            res.transform.SetParent(m_PortraitSource.transform.parent, false);
            res.InitializeStaticCharacter(blitzChar);
            m_Portraits.Add(res);

            // Each power is rounded before summing, e.g. 10.4 and 20.6 give 10 + 21 = 31.
            power += Mathf.RoundToInt(blitzChar.power);
        }

        // set power
        m_PowerText.text = power.ToString();
    }
}
