using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The league rewards sub-menu's scene references and state: the league shown, its week rewards and
// the hero reward with its model.
public partial class subMenu_PvpTournamentRewards
{
	public SpriteSwapper m_LeagueHeader;
	public Text txtTournyName;
	public Text txtTrophyRange;
	public Button buttArrowUp;
	public Button buttArrowDown;
	public ScrollBox listRewards;
	public GameObject m_TourneyWeekRewardItemPrefab;
	public GameObject m_RewardsBox;

	public Text characterName;
	public Text m_CharacterRarity;
	public SpriteSwapper m_RarityGem;
	public RarityBanner m_RarityBanner;
	public GameObject star1;
	public GameObject star2;
	public GameObject star3;
	public GameObject star4;
	public GameObject star5;

	private List<GameObject> stars;
	private int displayedTier;
	private int displayedClassID;
}
