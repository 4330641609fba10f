using UnityEngine;
using UnityEngine.UI;

// The friends list sub-menu's scene references: the list, the coin buttons, the friend widget and
// the empty-list panel.
public partial class submenu_Friends
{
	[SerializeField] private ScrollBox2 m_ScrollBox;
	[SerializeField] private GameObject m_FriendPrefab;
	[SerializeField] private Button m_SendAllCoinsButton;
	[SerializeField] private Button m_CollectAllCoinsButton;
	[SerializeField] private FriendMenuWidget m_FriendMenuWidget;
	[SerializeField] private GameObject m_NoFriendsContainer;
	[SerializeField] private Button m_FindFriendsButton;
}
