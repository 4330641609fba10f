using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_EventTournament that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_EventTournament
{
	[SerializeField]
	private SpriteSwapper m_ButtonStaminaIcon;

	[SerializeField]
	private Text m_ButtonText;

	[SerializeField]
	private GameObject m_DraftDungeonWeekEndPrefab;

	[SerializeField]
	private Text m_GuildRank;

	[SerializeField]
	private Text m_GuildTrophies;

	private bool m_IsMatchmaking;

	[SerializeField]
	private Text m_KillStreak;

	[SerializeField]
	private Text m_KillStreakNum;

	[SerializeField]
	private GameObject m_KillStreakObj;

	[SerializeField]
	private TooltipButton m_MultiplierTT;

	[SerializeField]
	private Text m_PlayerRank;

	[SerializeField]
	private GameObject m_PlayerRankPanel;

	[SerializeField]
	private Text m_PlayerTrophies;

	private bool m_Ranked;

	[SerializeField]
	private Text m_RefillTimer;

	[SerializeField]
	private Text m_Stamina;

	[SerializeField]
	private SpriteSwapper m_StaminaIcon;

	[SerializeField]
	private TooltipButton[] m_StaminaTTs;

	[SerializeField]
	private Text m_UnderGuildRank;

	[SerializeField]
	private Text m_WinStreak;

	[SerializeField]
	private bool m_showingMainPhase;
}
