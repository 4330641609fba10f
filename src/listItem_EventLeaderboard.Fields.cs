/*
 * Holds the references and state of one leaderboard row: Inspector-set texts, images and sprite
 * swappers, plus the ranked entry, user record and guild id it keeps at runtime. The user and
 * guild sides each have their own icon, info object, banner and name. Gold, silver and bronze rank
 * icons sit beside up-arrow, down-arrow and no-change rank markers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of listItem_EventLeaderboard that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class listItem_EventLeaderboard
{
	/// <summary>
	/// Not marked SerializeField, so Unity does not save it with the prefab; it is set and held
	/// only while the row runs.
	/// </summary>
	private EventRankedItemData m_EventRankedData;

	[SerializeField]
	private SpriteSwapper m_GuildBanner;

	/// <summary>
	/// The guild is held as an int id, not a reference, unlike the serialized guild widgets around
	/// it.
	/// </summary>
	private int m_GuildID;

	[SerializeField]
	private GameObject m_GuildIcon;

	[SerializeField]
	private GameObject m_GuildInfo;

	[SerializeField]
	private Text m_GuildLevel;

	[SerializeField]
	private Text m_GuildName;

	[SerializeField]
	private PlayerAvatar m_PlayerAvatar;

	[SerializeField]
	private Transform m_PlayerAvatarParent;

	[SerializeField]
	private Image m_PlayerBackground;

	[SerializeField]
	private Image m_RankChangeArrowDown;

	[SerializeField]
	private Image m_RankChangeArrowUp;

	[SerializeField]
	private Image m_RankIconBronze;

	[SerializeField]
	private Image m_RankIconGold;

	[SerializeField]
	private Image m_RankIconSilver;

	[SerializeField]
	private Image m_RankNoChange;

	[SerializeField]
	private Text m_RankingChangeText;

	[SerializeField]
	private Text m_RankingText;

	[SerializeField]
	private Transform m_RewardList;

	[SerializeField]
	private Image m_RowBackground;

	[SerializeField]
	private Text m_TrophyCountText;

	[SerializeField]
	private GameObject m_TrophyDeltaImage;

	[SerializeField]
	private SpriteSwapper m_TrophyImage;

	[SerializeField]
	private TooltipButton m_TrophyTooltip;

	/// <summary>
	/// Runtime state like m_EventRankedData and m_GuildID, kept apart from the Inspector-set user
	/// widgets.
	/// </summary>
	private ServerObjects.LeaderboardUser m_User;

	[SerializeField]
	private SpriteSwapper m_UserGuildBanner;

	[SerializeField]
	private Text m_UserGuildName;

	[SerializeField]
	private GameObject m_UserIcon;

	[SerializeField]
	private GameObject m_UserInfo;

	[SerializeField]
	private Text m_UsernameText;
}
