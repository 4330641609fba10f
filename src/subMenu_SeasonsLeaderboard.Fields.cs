using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The season results screen's scene references and state: the brawl and world tabs with the player's
// ranking in each, the top players of the ended brawl, and the reward chest.
public partial class subMenu_SeasonsLeaderboard
{
	// The tabs, named as menu_PvpLeaderboard names its boards.
	private const string BRAWL_STATE = "brawl";
	private const string WORLD_STATE = "world";

	public Text m_BannerText;
	public Transform m_ActiveTabParent;
	public Transform m_InactiveTabParent;
	public GameObject m_BrawlTab;
	public Image m_BrawlTabImage;
	public GameObject m_WorldTab;
	public Image m_WorldTabImage;

	public Text m_RankTitleText;
	public Text m_RankValueText;
	public Text m_PointsValueText;
	public GameObject m_GoldOverlay;
	public GameObject m_LeaderboardItemPrefab;
	public Transform m_LeaderboardItemParent;
	public Button m_ViewLeaderboardsButton;

	public Button m_CollectRewardsButton;
	public UIAnimationSequence m_ChestSpawnSequence;
	public UIAnimationSequence m_ChestDespawnSequence;

	private string m_State;
	private ServerObj_Response m_BrawlLeaderboardResponse;
	private ServerObj_Response m_WorldLeaderboardResponse;
	private ServerObj_Response m_CollectRewardResponse;
	private LeaderboardRanking m_BrawlRanking;
	private LeaderboardRanking m_WorldRanking;
	private bool m_BrawlRewardCollected;
	private bool m_WorldRewardCollected;
	private bool m_ChestIsDespawned;
	private bool m_InCollectSequence;
	private int m_Trophies;
	private int m_MaxLeaderboardItems;
}
