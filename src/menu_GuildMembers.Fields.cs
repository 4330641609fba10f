using System;
using UnityEngine;
using UnityEngine.UI;

// The guild members menu's scene references and state: the guild shown, its info panel, its member
// list and the member picked, and the join, leave and edit buttons.
public partial class menu_GuildMembers
{
	public Text guildNameText;
	public Text guildDescription;
	public SpriteSwapper guildFlag;
	public Text guildLevelText;
	public Text guildMembersText;
	public Text guildType;
	public Text languageText;
	public SpriteSwapper guildProperty;
	public SpriteSwapper guildTitanImage;
	public Text guildTitanLevelText;
	public GuildRankInfo guildRankInfo;

	public GameObject guildMemberPrefab;
	public Transform guildMemberTransform;
	public GuildMemberModify guildMemberModifyPrefab;
	public Transform m_FrameParent;

	public GameObject joinButton;
	public GameObject requestJoinButton;
	public GameObject leaveButton;
	public GameObject editButton;

	private Guild guild;
	private Canvas canvas;
	public static GuildMemberItem currentSelected;
	private GSLeaderboardEvent m_OverrideEvent;
	private Action m_CloseCallback;
	private bool m_MembersPopulated;
	private bool hasEditPrivilege;
	private bool isLeader;
	private bool kickInProgress;
}
