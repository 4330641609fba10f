using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of subMenu_DraftDungeonLeaderBoard that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class subMenu_DraftDungeonLeaderBoard
{
	public ListItem_DDLeaderboardPanel currentSelected;

	[SerializeField]
	private GameObject ddlp_Original;

	// Made from guildMemberModifyPrefab by SetUpContextMenu when it is first needed.
	private GuildMemberModify guildMemberModify;

	[SerializeField]
	private GuildMemberModify guildMemberModifyPrefab;

	[SerializeField]
	private Transform m_ContextMenuParent;

	[SerializeField]
	private Image m_GradientBot;

	[SerializeField]
	private Image m_GradientTop;

	public SpriteSwapper m_LeagueIcon;

	private List<ListItem_DDLeaderboardPanel> m_Panels;

	private bool m_WaitingOnRankings;

	private bool m_tappedthisframe;

	[SerializeField]
	private ScrollRect scrollRect;

	[SerializeField]
	private ScrollBox2 scroller;

	[SerializeField]
	private RectTransform scrolltransform;
}
