using UnityEngine;
using UnityEngine.UI;

// The arena season panel's scene references and state: the season's title, the player's rank and
// trophies, the season rewards, and the countdown to the season's end.
public partial class submenu_PvpSeasonRewards
{
	public Text m_TitleText;
	public Text m_RankText;
	public Text m_TrophyText;
	public Text m_FooterText;
	public Text m_TimerText;
	public Button m_LeaderboardButton;
	public GameObject m_RewardPrefab;
	public RectTransform m_RewardsParent;
	public ScrollRect m_RewardsScrollRect;

	private menu_Pvp m_ParentMenu;
	private long m_SeasonEndTimestamp;
	private float m_Timer;
}
