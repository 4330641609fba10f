/*
 * Sets a gauntlet chest's tooltip and shows exactly one of its collected and not-collected panels.
 */
using I2.Loc;
using UnityEngine;

public partial class listitem_GauntletChest : MonoBehaviour 
{
	public void Initialize(int chestNumber, int killsRequired, bool collected)
	{
		if (collected)
		{
			m_TooltipButton.SetCustomTooltip(string.Format(ScriptLocalization.Data_GSTooltip_headerText_GauntletChestCollected, chestNumber), ScriptLocalization.Data_GSTooltip_infoText_GauntletChestCollected);
		}
		else
		{
			// Uncollected chests add the required kill count to the info text, while collected
			// chests show fixed info text.
			m_TooltipButton.SetCustomTooltip(string.Format(ScriptLocalization.Data_GSTooltip_headerText_GauntletChestRequirements, chestNumber), string.Format(ScriptLocalization.Data_GSTooltip_infoText_GauntletChestRequirements, killsRequired));
		}

		m_NotCollectedPanel.SetActive(!collected);
		m_CollectedPanel.SetActive(collected);
	}
}
