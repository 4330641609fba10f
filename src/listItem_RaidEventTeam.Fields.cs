using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of listItem_RaidEventTeam that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class listItem_RaidEventTeam
{
	[SerializeField]
	private string PLACEMENT_IMAGE_FORMAT;

	[SerializeField]
	private Transform m_AvatarParent;

	[SerializeField]
	private SpriteSwapper m_BackgroundImage;

	[SerializeField]
	private Button m_DownvoteButton;

	[SerializeField]
	private GameObject m_DownvoteStateContainer;

	[SerializeField]
	private Text m_DownvoteText;

	[SerializeField]
	private Transform m_HeroPortraitParent;

	[SerializeField]
	private GameObject m_HeroPortraitPrefab;

	[SerializeField]
	private Text m_NameText;

	[SerializeField]
	private SpriteSwapper m_PlacementImage;

	[SerializeField]
	private Text m_PlacementText;

	[SerializeField]
	private PlayerAvatar m_PlayerAvatar;

	[SerializeField]
	private Text m_PowerText;

	[SerializeField]
	private Text m_RankText;

	private RaidEventScrollBoxTeamData m_TeamData;

	[SerializeField]
	private Button m_UpvoteButton;

	[SerializeField]
	private GameObject m_UpvoteStateContainer;

	[SerializeField]
	private Text m_UpvoteText;

	private bool m_WaitingForVoteResponse;
}
