/*
 * Labels one rage meter tier marker with that tier's minimum level and keeps the raid event.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_EventRaidBoostMarker : MonoBehaviour
{
	public void Setup(RaidEvent raidEvent, GSRaidEventBoostTier tier)
	{
		m_Event = raidEvent;
		m_MultiplierLabel.text = tier.MinLevel.ToString();
	}
}
