using System;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The brawl end screen's scene references and state: the league and the player's final rank, the
// ended brawl's ranking, and the reward chest.
public partial class subMenu_TournamentEnd
{
	public Text txtLeageName;
	public SpriteSwapper leagueHeader;
	public SpriteSwapper rankImage;
	public Text rankNumberText;
	public Text trophyCountText;
	public ScrollBox2 scrollBox;
	public GameObject leaderboardUserPrefab;
	public Button collectRewardsButton;
	public UIAnimationSequence chestIdleAnimationSequence;
	public UIAnimationSequence chestDespawnAnimationSequence;

	private ServerObj_Response response;
	private Action onClose;
	private int playerIndex;
}
