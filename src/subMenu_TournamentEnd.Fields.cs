using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of subMenu_TournamentEnd that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class subMenu_TournamentEnd
{
	[SerializeField]
	private UIAnimationSequence chestDespawnAnimationSequence;

	[SerializeField]
	private UIAnimationSequence chestIdleAnimationSequence;

	[SerializeField]
	private Button collectRewardsButton;

	[SerializeField]
	private GameObject leaderboardUserPrefab;

	[SerializeField]
	private SpriteSwapper leagueHeader;

	private System.Action onClose;

	private int playerIndex;

	[SerializeField]
	private SpriteSwapper rankImage;

	[SerializeField]
	private Text rankNumberText;

	private ServerObjects.ServerObj_Response response;

	[SerializeField]
	private ScrollBox2 scrollBox;

	[SerializeField]
	private Text trophyCountText;

	[SerializeField]
	private Text txtLeageName;
}
