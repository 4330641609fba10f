using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The battle options menu: its buttons and their icons and titles, the progress panel, the
// developer panel, and the settings it keeps (auto battle, cut scenes, game speed).
public partial class menu_BattleOptions
{
	private static menu_BattleOptions s_Singleton;
	public static bool s_FullDamageBreakdownOn;

	// The speeds the speed button cycles through; membership benefits add their own speeds at Start.
	private static List<float> GAME_SPEEDS = new List<float> { 1f, 2f };
	private static List<float> VIP_SPEEDS = new List<float>();

	public UITintable m_Tintable;
	public Image m_Overlay;
	public Canvas m_StatusBarCanvas;
	public GameObject[] m_HiddenButtons = new GameObject[0];
	public Color m_ActiveMenuButtonColor = Color.white;
	public StatusEffectsHelpPopup statusEffectsHelpPopup;

	public Button m_OpenMenuButton;
	public GameObject m_OpenMenuButtonIcon;
	public SpriteSwapper m_OpenMenuIcon;
	public Button m_CloseMenuButton;
	public Button m_InfoButton;
	public Button m_QuitButton;
	public Button m_AutoBattleButton;
	public Image m_AutoBattleIcon;
	public Button m_GameSpeedButton;
	public SpriteSwapper m_GameSpeedImage;
	public Text m_GameSpeedText;
	public Image VIP_Shield;
	public Button m_MusicButton;
	public Text m_MusicButtonTitle;
	public Image m_MusicMenuIcon;
	public Button m_SFXButton;
	public Text m_SFXButtonTitle;
	public Image m_SFXMenuIcon;

	public GameObject m_ProgressPanel;
	public Text m_ProgressText;
	public TooltipButton m_ProgressTooltip;

	// Developer options
	public GameObject[] m_DevObjects;
	public GameObject m_DevMenuPanel;
	public Button m_DEVCloseDebugOptionsButton;
	public Button m_DEVFleeButton;
	public Toggle m_DEVCutSceneToggle;
	public Button m_DEVCrashGameButton;
	public Toggle m_DEVFullDamageBreakdownToggle;

	private BattleUIManager m_BattleUIManager;
	private bool m_AutoBattleOn;
	private bool m_CutScenesOn = true;
	private int m_GameSpeedIndex;
	private bool m_IsMenuOpen;
}
