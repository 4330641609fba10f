using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The profile's lifetime awards page: the award count, the award tiles, and the profile shown.
public partial class submenu_PlayerProfileLifetimeAwards
{
	public Text m_AwardCountText;
	public GameObject m_LifetimeAwardPrefab;
	public Transform m_LifetimeAwardsParent;

	private PlayerProfile m_Profile;
}
