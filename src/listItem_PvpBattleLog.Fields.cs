using UnityEngine;
using UnityEngine.UI;

// A PvP battle log row's scene references and state: the opponent, the outcome and trophy change,
// the opponent's heroes, and the log it shows.
public partial class listItem_PvpBattleLog
{
	public Image rowBackground;
	public SpriteSwapper m_PlayerAvatar;
	public Text opponentUsername;
	public Text opponentLevel;
	public Text opponentGuildName;
	public SpriteSwapper m_GuildIcon;
	public Text timeSinceText;
	public Text trophyChange;
	public Color positiveTrophyColor;
	public Color negativeTrophyColor;
	public Image attackWinIcon;
	public Image attackLossIcon;
	public Image defenceWinIcon;
	public Image defenceLoseIcon;
	public Button statsButton;
	public GameObject unitsParent;
	public GameObject m_UnitPvpPrefab;

	private DB.PvpDB.BattleLog log;
	private menu_PvpBattleLogs battleLogsMenu;
	private int index;
}
