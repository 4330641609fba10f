using System.Collections.Generic;
using UnityEngine;

// The friends menu's scene references and state: its tab buttons with the sub-menu each opens, and
// the time of the last friends request.
public partial class menu_Friends
{
	private partial class FriendMenuButton
	{
		[SerializeField] private UnityEngine.UI.Button m_Button;
		[SerializeField] private GameObject m_ActiveObject;
		[SerializeField] private submenu_FriendsBase m_SubMenu;
	}

	// The friend shop, named as the other feature shops are (menu_Tower's "tower_shop").
	private static readonly string FRIEND_SHOP_ID = "friend_shop";

	// The friend coin: the currency of the friend shop.
	private static int FRIEND_COIN_ID
	{
		get
		{
			GSShop shop = GSStaticData<GSShop>.ByID(FRIEND_SHOP_ID);
			return shop == null || shop.CurrencyItem == null ? -1 : shop.CurrencyItem.ID;
		}
	}

	[SerializeField] private submenu_Friends m_FriendsSubMenu;
	[SerializeField] private submenu_FriendSearch m_FriendSearchSubMenu;
	[SerializeField] private submenu_FriendRequests m_FriendRequestsSubMenu;

	[SerializeField] private UnityEngine.UI.Button m_RulesButton;
	[SerializeField] private FriendMenuButton m_FriendsButton;
	[SerializeField] private FriendMenuButton m_SearchButton;
	[SerializeField] private FriendMenuButton m_RequestsButton;
	[SerializeField] private FriendMenuButton m_ShopButton;
	[SerializeField] private FriendMenuButton m_ShareButton;
	[SerializeField] private FriendMenuButton m_MessagesButton;

	private FriendMenuButton[] m_Buttons;
	private List<submenu_FriendsBase> m_SubMenus;
	private long m_LastGetFriendsRequestTime;
}
