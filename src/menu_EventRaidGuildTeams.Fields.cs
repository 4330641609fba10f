using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_EventRaidGuildTeams that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_EventRaidGuildTeams
{
	[SerializeField]
	private Text m_DescriptionText;

	private RaidEventData m_EventData;

	[SerializeField]
	private SpriteSwapper m_GuildBadgeImage;

	[SerializeField]
	private Text m_HeaderText;

	private GSRaidEventPhase.TitanPhase m_Phase;

	[SerializeField]
	private ScrollRect m_ScrollRect;

	[SerializeField]
	private GameObject m_SpacerPrefab;

	[SerializeField]
	private GameObject m_TabContainer;

	[SerializeField]
	private GameObject m_TabExample;

	private List<RaidEventGuildTeamsTab> m_Tabs;

	[SerializeField]
	private GameObject m_TeamPrefab;
}
