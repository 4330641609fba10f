/*
 * Shows a battle modifier's icon and tooltip, looked up by ID.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_BattleModifier : MonoBehaviour
{
	public void Initialize(string battleModifierID)
	{
        GSBattleModifier battleModifier = GSStaticData<GSBattleModifier>.ByID(battleModifierID);
		// An unknown ID leaves the icon and tooltip unchanged.
		if(battleModifier == null)
			return;

		m_Icon.SetSprite(battleModifier.m_Icon, false);

		m_TooltipButton.SetTooltip(battleModifier.m_TooltipID);
	}
}
