using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_EventRaidTeamSelect that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_EventRaidTeamSelect
{
	private static readonly string EMPTY_HEROES_TOOLTIP_KEY = "RaidEmptyHeroesTooltipSeen";

	private static readonly string MULTI_TEAM_MESSAGE_KEY = "RaidMultiTeamMessageSeen";

	private float m_AutoPhaseSwitchDelay;

	private Action<int[],GSRaidEventPhase.TitanPhase> m_OnTeamUpdatedCallback;

	private Dictionary<GSRaidEventPhase.TitanPhase, List<int>> m_OriginalTeamUnitIDs;

	private GSRaidEventPhase.TitanPhase m_Phase;

	[SerializeField]
	private Text m_PhaseLocksInText;

	[SerializeField]
	private Text m_PhaseText;

	private Dictionary<GSRaidEventPhase.TitanPhase, List<listItem_SelectedRaidEventHero>> m_SelectedUserHeroes;

	private float m_Timer;

	[SerializeField]
	private Transform m_TitanPhaseContainer;

	[SerializeField]
	private GameObject m_TitanPhaseExample;

	private List<RaidEventTitanPhaseWidget> m_TitanPhaseWidgets;
}
