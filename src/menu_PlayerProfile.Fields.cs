/*
 * Holds the player profile's Inspector-set widgets and runtime state. All widget and submenu
 * fields are public, so Unity serializes them without SerializeField. Private fields keep the
 * loaded PlayerProfile, the spawned avatar, whether the profile is the local user's, guild state
 * and two award counts.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The player profile's scene references and state: the player's avatar, name, guild, league and
// trophies, favourite heroes and lifetime awards, the friend buttons, and the sub-menus it opens.
public partial class menu_PlayerProfile
{
	public Transform m_PlayerAvatarParent;
	public Text m_PlayerNameText;
	public Button m_EditNameButton;
	/// <summary>
	/// Online and offline are two separate objects rather than one text that changes.
	/// </summary>
	public GameObject m_OnlineText;
	public GameObject m_OfflineText;
	public Button m_VipButton;

	public Text m_PlayerGuildNameText;
	public SpriteSwapper m_PlayerGuildIconImage;
	public GameObject m_NoGuildImage;
	public Button m_ViewGuildButton;

	public SpriteSwapper m_LeagueImage;
	public Text m_LeagueText;
	public Button m_LeagueTooltipButton;
	public Text m_CurrentTrophyCountText;
	public Text m_HighestTrophyCountText;

	/// <summary>
	/// An array, so any number of favourite-hero items can be set in the Inspector.
	/// </summary>
	public listItem_PlayerProfileCharacter[] m_FavoriteHeroes;
	public Text m_HeroesCollectedText;
	public Button m_SeeAllHeroesButton;

	public GameObject m_LifetimeAwardPrefab;
	public Transform m_LifetimeAwardsParent;
	public GameObject m_NoLifetimeAwardsContainer;
	public Button m_LifetimeAwardsButton;

	public Button m_SendFriendRequestButton;
	public Button m_AcceptFriendRequestButton;
	public Button m_RemoveFriendButton;

	public GameObject m_TabSelection;
	public menu_Options02 m_OptionsMenu;
	public subMenu_EditName m_EditNameMenu;
	public subMenu_EditAvatar m_EditAvatarMenu;
	public subMenu_PlayerProfileHeroCollection m_HeroCollectionMenu;
	public submenu_PlayerProfileLifetimeAwards m_LifetimeAwardsMenu;

	private PlayerProfile m_Profile;
	private PlayerAvatar m_PlayerAvatar;
	/// <summary>
	/// Private state, not serialized, kept beside m_IsInGuild and m_GuildMenuIsOpen.
	/// </summary>
	private bool m_IsLocalUser;
	private bool m_IsInGuild;
	private bool m_GuildMenuIsOpen;
	/// <summary>
	/// A count and a display limit held as two ints.
	/// </summary>
	private int m_LifetimeAwardCount;
	private int m_MaxLifetimeAwardsToDisplay;
}
