/*
 * Backs the side quest team picker: a scroll box of hero panels, draggable tile, edge gradients,
 * power, title, story and success texts set in the Inspector. Runtime state holds the quest, its
 * side quest entry, selected unit ids, drag and touch state and a tutorial unit id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of submenu_sideQuestTeamSelect that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class submenu_sideQuestTeamSelect
{
	private ServerObjects.UserSideQuest currentQuest;

	/// <summary>
	/// Public, so any class can assign the callback that takes the quest.
	/// </summary>
	public Action<ServerObjects.UserSideQuest> fightButtonCb;

	[SerializeField]
	private GameObject m_Background;

	[SerializeField]
	private SimpleCharacterPortrait m_DraggableUnitTile;

	private bool m_Dragging;

	private int m_DraggingUnitIndex;

	private Func<ScrollBox2DataSource,bool> m_Filter;

	private List<MapHeroPanelData> m_HeroPanelData;

	/// <summary>
	/// Private runtime array, unlike the serialized m_PlayerUnits of the same type.
	/// </summary>
	private MapHeroPanel[] m_HeroPanels;

	private bool m_InTouch;

	private bool m_Init;

	[SerializeField]
	private Vector3 m_InitialTouchPosition;

	[SerializeField]
	private Image m_LeftEdgeGradient;

	[SerializeField]
	private MapHeroPanel[] m_PlayerUnits;

	[SerializeField]
	private Text m_PowerText;

	[SerializeField]
	private Text m_QuestTitleText;

	[SerializeField]
	private Image m_RightEdgeGradient;

	[SerializeField]
	private ScrollBox2 m_ScrollBox;

	private int m_SelectedUnitCount;

	public int[] m_SelectedUnits;

	public Button m_StartGameButton;

	[SerializeField]
	private Text m_StoryText;

	[SerializeField]
	private Text m_SuccessRateText;

	private int m_TouchedWindowIndex;

	private int m_TutorialUnitID;

	[SerializeField]
	private GameObject m_UnitPanelPrefab;

	private DB.SideQuestDB.SideQuest sideQuest;

	[SerializeField]
	private TooltipButton storyInfoButton;

	/// <summary>
	/// A Unity Gradient, set in the Inspector, which maps a value from 0 to 1 to a colour.
	/// </summary>
	[SerializeField]
	private Gradient successGradient;

	/// <summary>
	/// Serialized despite being private, so its value is saved with the prefab.
	/// </summary>
	[SerializeField]
	private bool tutorialLock;
}
