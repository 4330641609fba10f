/*
 * Declares the state Menu_EventRaidHeroPicker works from, with no behaviour of its own. It holds
 * class-wide static values and keys, and serialized references to MapHeroPanel arrays, buttons,
 * texts, gradients and the scroll box that the inspector assigns. It also keeps per-instance
 * state: the chosen and ally characters, the drag in progress, touch tracking and refresh timing,
 * which the other partial parts read and update between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of Menu_EventRaidHeroPicker that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class Menu_EventRaidHeroPicker
{
	/// <summary>
	/// Static fields are shared by every instance of the picker. Those declared without an
	/// initializer here keep their type's default unless other code assigns them.
	/// </summary>
	private static int INVALID_ID;

	private static int MAX_ALLY_UNITS;

	private static int MAX_LOADED_UNITS;

	private static int MAX_SELECTABLE_UNITS;

	private static int MAX_UNITS;

	private static int MIN_UNITS;

	private static readonly string REMEMBER_SELECTED_UNIT_KEY;

	private static readonly string SKIP_TEAM_TOOLTIP_KEY = "RaidSkipTeamTooltipSeen";

	/// <summary>
	/// The ally, enemy and selected panels are three separate MapHeroPanel arrays, all assigned in
	/// the inspector alongside the single m_Titan panel.
	/// </summary>
	[SerializeField]
	private MapHeroPanel[] m_AllyPanels;

	/// <summary>
	/// Elements of a new reference array start as null, so an empty slot reads as null.
	/// </summary>
	private Character[] m_AllyUnits;

	[SerializeField]
	private submenu_BoostItems m_BoostItemsMenu;

	[SerializeField]
	private SimpleCharacterPortrait m_DraggableUnitTile;

	private bool m_Dragging;

	private int m_DraggingUnitID;

	[SerializeField]
	private MapHeroPanel[] m_EnemyPanels;

	private ProgressionEventProgress m_EventProgress;

	private Dictionary<int, MapHeroPanelData> m_HeroPanelData;

	private bool m_InTouch;

	/// <summary>
	/// Serialized although it is touch state, so the prefab's stored value is its starting value.
	/// It is a Vector3, unlike the Vector2 in MapHeroPanel.
	/// </summary>
	[SerializeField]
	private Vector3 m_InitialTouchPosition;

	private float m_LastDailyActionsRefreshTime;

	[SerializeField]
	private Image m_LeftEdgeGradient;

	[SerializeField]
	private EventRaidRageBoostMeter m_RageMeter;

	private RaidEvent m_RaidEvent;

	private RaidEventData m_RaidEventData;

	[SerializeField]
	private SpriteSwapper m_RaidTicketImage;

	[SerializeField]
	private Text m_RaidTickets;

	private float m_RefreshTextTimer;

	[SerializeField]
	private Text m_RefreshTimerText;

	private bool m_RefreshingDailyActions;

	[SerializeField]
	private Image m_RightEdgeGradient;

	[SerializeField]
	private ScrollBox2 m_ScrollBox;

	[SerializeField]
	private MapHeroPanel[] m_SelectedPanels;

	/// <summary>
	/// Kept beside m_SelectedPanels, and its slots are null until a character is stored in them.
	/// </summary>
	private Character[] m_SelectedUnits;

	[SerializeField]
	private Button m_StartGameButton;

	[SerializeField]
	private Button m_TeamSkipButton;

	[SerializeField]
	private GameObject m_TeamSkipCostIcon;

	[SerializeField]
	private Text m_TeamSkipCostText;

	[SerializeField]
	private GameObject m_TeamSkipTooltipContainer;

	[SerializeField]
	private Text m_TeamSkipTooltipHeaderText;

	[SerializeField]
	private Text m_TeamSkipTooltipInfoText;

	[SerializeField]
	private Text m_TextAllyName;

	[SerializeField]
	private MapHeroPanel m_Titan;

	private int m_TouchedWindowIndex;

	[SerializeField]
	private GameObject m_UnitPanelPrefab;
}
