using UnityEngine;

// A gauntlet chest marker's scene references: its tooltip and the collected and not collected looks.
public partial class listitem_GauntletChest
{
	[SerializeField] private TooltipButton m_TooltipButton;
	[SerializeField] private GameObject m_CollectedPanel;
	[SerializeField] private GameObject m_NotCollectedPanel;
}
