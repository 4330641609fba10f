/*
 * Fills an icon and tooltip from the battle modifier looked up by ID; an unknown ID returns early,
 * leaving previous contents unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_BattleModifier : MonoBehaviour
{
	[SerializeField]
	private SpriteSwapper	m_Icon;

	[SerializeField]
	private TooltipButton	m_TooltipButton;

	public void Initialize( string battleModifierID )
	{
		GSBattleModifier modifier = GSStaticData<GSBattleModifier>.ByID( battleModifierID );
		if( modifier == null )
		{
			return;
		}

		m_Icon.SetSprite( modifier.m_Icon, false );
		m_TooltipButton.SetTooltip( modifier.m_TooltipID );
	}
}
