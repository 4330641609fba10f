/*
 * Sets a battle modifier's icon and tooltip from static data looked up by ID.
 */
using UnityEngine;
using ServerObjects;
using UnityEngine.UI;

public partial class listItem_BattleModifier : MonoBehaviour
{
	public void Initialize(string battleModifierID)
	{
		GSBattleModifier battleModifierData = GSStaticData<GSBattleModifier>.ByID(battleModifierID);
        // An unknown ID leaves the row unchanged.
        if (battleModifierData == null)
		{
			return;
		}

		m_Icon.SetSprite(battleModifierData.m_Icon);
		m_TooltipButton.SetTooltip(battleModifierData.m_TooltipID);
	}
}
