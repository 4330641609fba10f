using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The older PvP result sequence's scene references and state: the winner banners, trophy and rank
// changes, the reward box or chest that the player taps open, and the token fill.
public partial class RewardSequencePVP
{
	public GameObject m_BattleUI;
	public Image m_ImgBlackBG;
	public GameObject m_RewardMenu;
	public PvpTokenFillMenu m_TokenFillMenu;

	public GameObject m_BannerPlayer;
	public GameObject m_BannerOpp;
	public Image m_ImgWinnerBannerUser;
	public Image m_ImgWinnerBannerOpp;
	public GameObject youWinGradient;
	public GameObject enemyWinGradient;
	public GameObject m_PlayerWinnerText;
	public GameObject m_OpponentWinnerText;
	public GameObject m_PlayerTrumpets;
	public GameObject m_OpponentTrumpets;

	public Text txtUsername;
	public Text txtTrophyTotal;
	public Text txtTrophyChange;
	public Text txtRankTotal;
	public Text txtRankChange;
	public GameObject m_RankChangeBox;
	public GameObject m_RankUp;
	public GameObject m_RankDown;
	public Text txtEnemyName;
	public Text txtEnemyTrophyTotal;
	public Text txtEnemyRank;

	public GameObject m_BoxPrefab;
	public GameObject m_ChestPrefab;
	public GameObject m_ButtonBoxOpen;
	public GameObject m_ButtonChestOpen;

	private BattleManager mManager;
	private GameObject m_RewardChestInstance;
	private List<GameObject> m_HeroPieceRewardsItems = new List<GameObject>();
	private bool m_IsRewardBattle;
	private bool m_BoxReadyToClick;
	private bool m_BoxClicked;
	private bool m_ChestReadyToClick;
	private bool m_ChestClicked;
}
