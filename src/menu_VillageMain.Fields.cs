using UnityEngine;
using UnityEngine.UI;

// menu_VillageMain's fields (the methods are in menu_VillageMain.cs): the village screen's player
// readouts.
public partial class menu_VillageMain
{
	[SerializeField]
	private Text txtUsername;
	[SerializeField]
	private Text txtUserLevel;
	[SerializeField]
	private Text userEXPText;
	// Its width (anchorMax.x) shows the share of the level reached.
	[SerializeField]
	private Image userLevelProgressBar;
	[SerializeField]
	private Text txtCrowns;
	[SerializeField]
	private Text txtCoins;
	[SerializeField]
	private Text txtStaminaPVE;
	[SerializeField]
	private Text txtQuicklootStamina;

	// The player's avatar, made under m_PlayerAvatarParent.
	[SerializeField]
	private Transform m_PlayerAvatarParent;
	private PlayerAvatar m_PlayerAvatar;
}
