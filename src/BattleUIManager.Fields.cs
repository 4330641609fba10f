using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The battle screen's parts: the tints it fades, the options menu and skill panels, the panels over
// each character, the wave and event banners, the opponent's card in PvP, and what it tracks (the
// target, the wave, the draft dungeon timer text).
public partial class BattleUIManager
{
	private static BattleUIManager s_Singleton;

	public Canvas canvas;
	public UITintable battleUITint;
	public UITintable combatUITint;
	public Image pauseBackground;
	public GameObject tapoutsideDetector;

	public menu_BattleOptions battleOptionsMenu;
	public menu_DraftDungeonBattleSelect draftDungeonMenu;
	public SkillSelectionPanelBehaviour skillSelectionPanel;
	public SkillActivationPanelBehaviour skillActivationPanel;
	public TeamPanel bottomPanel;
	public DamageCounter damageCounter;
	public Tooltip mapRulePanel;
	public NotePanel m_NotePanel;
	public WaveIndicatorPanelBehaviour waveIndicatorPanel;
	public WaveIndicatorPanelBehaviour eventBannerPanel;
	public Text combatInfoError;

	// Panels over the characters
	public DMCharacterUIHandler bossCharacterUIHandler;
	public DMCharacterUIHandler titanCharacterUIHandler;
	public DMCharacterUIHandler playerCharacterUIHandlerSource;
	public DMCharacterUIHandler opponentCharacterUIHandlerSource;
	public List<DMCharacterUIHandler> playerCharacterUIHandlers = new List<DMCharacterUIHandler>();
	public List<DMCharacterUIHandler> opponentCharacterUIHandlers = new List<DMCharacterUIHandler>();
	public List<DMCharacterUIHandler> allCharacterUIHandlers = new List<DMCharacterUIHandler>();

	// The opponent in PvP
	public GameObject PvpEnemyInfo;
	public Text PvpEnemyLevel;
	public Text PvpEnemyName;
	public Text PvpEnemyTrophies;
	public SpriteSwapper PvpEnemyTrophyIcon;
	public SpriteSwapper m_PvpEnemyAvatar;

	public BattleCharacter target;
	public BattleCharacter lastEnemyTarget;
	private int currentWave;
	private float m_DDTextUpdateTimer;
	private Coroutine combatInfoErrorAnimationCoroutine;
}
