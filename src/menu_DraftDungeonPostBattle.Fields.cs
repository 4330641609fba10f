using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of menu_DraftDungeonPostBattle that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class menu_DraftDungeonPostBattle
{
	[SerializeField]
	private Text m_BattleNumberText;

	[SerializeField]
	private SpriteSwapper m_ChestIcon;

	[SerializeField]
	private GameObject m_FloorCompleteGlow;

	private int m_FloorIndex;

	[SerializeField]
	private Text m_FloorNumberText;

	private bool m_Initialized;

	[SerializeField]
	private Button m_NextButton;

	[SerializeField]
	private Image m_ProgressBar;

	[SerializeField]
	private Text m_ProgressText;

	[SerializeField]
	private Text m_RankText;

	[SerializeField]
	private Text m_RecordText;
}
