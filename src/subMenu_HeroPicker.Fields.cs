using System;
using UnityEngine;
using UnityEngine.UI;

// The hero picker before a battle: the game mode and mission it was set up for, the scroll boxes of
// the player's heroes and of the enemies, the hero windows of the map, the dice of the dice event,
// the buttons and texts, the fight and back callbacks, and the tutorial's locks and marks.
public partial class subMenu_HeroPicker
{
	private bool doneAwake;
	private bool m_Init;
	private bool m_SetUp;
	private bool m_IsPvp;
	private bool m_IsEvent;
	private int m_SelectedUnitCount;
	private int m_NextLoadingKey;
	private int m_WhiteDice;
	private int m_GoldDice;
	private bool m_DiceRollResponsePending;
	private bool m_InTouch;
	private int m_TouchedWindowIndex;
	private MapHeroWindows m_MapHeroWindows;
	private Action fightPressed;
	private Action backPressed;

	public GameMode HeroPickerForGameMode;
	public menu_Map.MapLocation.Mission m_SelectedMission;
	public bool tutorialLock;
	public bool tutorialFightLock;
	public bool tutorialSlotDone;
	public bool tutorialFourthSlotDone;

	public ScrollBox2 m_ScrollBox;
	public MapHeroPanel m_UnitPanelPrefab;
	public ScrollBox m_EnemyScrollBox;
	public MapHeroPanel m_EnemyPanelPrefab;
	public SimpleCharacterPortrait m_DraggableUnitTile;
	public Image m_LeftEdgeGradient;
	public Image m_RightEdgeGradient;
	public Material m_DesaturateMaterial;
	public Button m_StartGameButton;
	public Image m_TutorialFightGlow;
	public GameObject OutOfKitsune;
	public Text m_TeamPowerText;
	public Text m_UnitCountText;
	public Text m_EnemyPowerText;
	public Text m_LocationNameText;
	public Text m_MissionNameText;
	public GameObject m_FightButtonFXEvent;
	public Text m_FightButtonEventText;
}
