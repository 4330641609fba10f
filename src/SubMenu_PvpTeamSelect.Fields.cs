/*
 * Public fields are set in the inspector and split into a player group and an opponent group with
 * the same widgets. The private fields track the selection, cached opponent data, costs, and any
 * drag or touch in progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The PvP and tournament team-select screen's scene references and state: the player's and the
// opponent's panels, the hero list, the dragged tile and the opponent the server offered.
public partial class SubMenu_PvpTeamSelect
{
	public ScrollBox2 m_ScrollBox;
	public MapHeroPanel m_UnitPanelPrefab;
	/// <summary>
	/// Fixed arrays of MapHeroPanel, one array per team, assigned in the inspector.
	/// </summary>
	public MapHeroPanel[] m_SelectedPanels;
	public MapHeroPanel[] m_EnemyPanels;
	public SimpleCharacterPortrait m_DraggableUnitTile;
	public GameObject m_LeftEdgeGradient;
	public GameObject m_RightEdgeGradient;
	public Button m_StartGameButton;
	public GameObject m_FightButtonEventFX;
	public Button m_NewEnemyButton;
	public GameObject m_NewEnemyButtonFrame;
	public Text m_NewEnemyCost;
	public Button m_InfoButton;
	public ZoopAnimation m_PropertyTooltipZoop;
	public GameObject m_InYourBrawl;
	public GameObject m_DefendersBonusPanel;
	public Text m_DefendersBonusText;

	public Transform m_PlayerAvatarContainer;
	public Text m_PlayerName;
	public Text m_PlayerGuild;
	public SpriteSwapper m_PlayerGuildFlag;
	public GameObject m_PlayerNoGuildIcon;
	public Text m_PlayerPowerTotal;
	public SpriteSwapper m_PlayerTrophies;
	public TooltipButton m_PlayerTrophiesTooltip;
	public Text m_PlayerTrophyCount;

	public Transform m_OpponentAvatarContainer;
	public Text m_OpponentName;
	public Text m_OpponentGuildName;
	public SpriteSwapper m_OpponentGuildFlag;
	public GameObject m_OpponentNoGuildIcon;
	public Text m_OpponentPowerTotal;
	public SpriteSwapper m_OpponentTrophies;
	public TooltipButton m_OpponentTrophiesTooltip;
	public Text m_OpponentTrophyCount;

	/// <summary>
	/// A fixed array of MAX_UNITS slots; every entry starts null.
	/// </summary>
	private Character[] m_SelectedUnits = new Character[MAX_UNITS];
	private List<Character> m_EnemyUnits = new List<Character>();
	private Dictionary<int, MapHeroPanelData> m_HeroPanelData = new Dictionary<int, MapHeroPanelData>();
	/// <summary>
	/// An array of pvpOppData, null until it is assigned.
	/// </summary>
	private pvpOppData[] m_CachedOppData;
	private TournamentEvent m_Tournament;
	private float m_DefendersBonus;
	private int m_RefreshCost;
	private bool m_MatchStarted;
	private bool m_Dragging;
	/// <summary>
	/// Starts at INVALID_ID, with m_Dragging false.
	/// </summary>
	private int m_DraggingUnitID = INVALID_ID;
	/// <summary>
	/// Touch state: whether a touch is active, where it began and which window index it hit, kept
	/// separate from the drag state above.
	/// </summary>
	private bool m_InTouch;
	private Vector3 m_InitialTouchPosition;
	private int m_TouchedWindowIndex;
}
