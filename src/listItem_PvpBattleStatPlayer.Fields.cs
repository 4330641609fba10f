using UnityEngine;
using UnityEngine.UI;

// One side of the PvP battle stats: the player's avatar, name, guild and trophies, his heroes, and
// the battle's figures.
public partial class listItem_PvpBattleStatPlayer
{
	public PlayerAvatar playerIcon;
	public Text playerName;
	public SpriteSwapper playerGuildIcon;
	public Text playerGuildName;
	public Text playerHeader;
	public Text playerTrophies;
	public Text playerTrophyChange;
	public Color winnerColor;
	public Color loserColor;
	public Text playerPower;
	public Text totalDamageDealt;
	public Text bestHero;
	public GameObject unitsParent;
	public GameObject m_UnitPvpPrefab;
	public float heroScaleFactor;

	private bool m_isPlayer;
	private DB.PvpDB.savedOpponent user;
}
