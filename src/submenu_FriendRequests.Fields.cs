using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The friend requests sub-menu's scene references and state: the friend and hero request tabs with
// their lists, and the open requests it shows.
public partial class submenu_FriendRequests
{
	private partial class RequestButton
	{
		[SerializeField] private Button m_Button;
		[SerializeField] private GameObject[] m_ActiveObjects;
	}

	[SerializeField] private RequestButton m_FriendRequestsButton;
	[SerializeField] private RequestButton m_HeroRequestsButton;
	[SerializeField] private GameObject m_FriendPrefab;
	[SerializeField] private ScrollBox2 m_FriendRequestsScrollBox;
	[SerializeField] private GameObject m_NoFriendRequestsContainer;
	[SerializeField] private GameObject m_RejectAllRequestsButtonContainer;
	[SerializeField] private Button m_RejectAllRequestsButton;
	[SerializeField] private ScrollBox2 m_HeroRequestsScrollBox;
	[SerializeField] private GameObject m_NoHeroRequestsContainer;

	private Dictionary<int, FriendRequest> m_FriendRequests;
	private Dictionary<int, RequestedUnit> m_RequestedUnits;
}
