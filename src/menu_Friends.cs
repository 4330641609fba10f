/*
 * Runs a tabbed friends screen with a row of FriendMenuButton tabs, three sub-menus (friends list,
 * search and requests) and buttons that open other menus or tooltips. Initialize wires the click
 * handlers and fills m_Buttons and m_SubMenus. Tab switches, OnMenuClose and Setup's refresh all
 * rely on those collections, so Initialize has to run first. Friendship data is fetched through
 * GetFriendsAndFriendRequests, which throttles by a configured period and passes its two
 * callbacks' results into the sub-menus. A tab switch shows one sub-menu's GameObject, tells every
 * collected sub-menu whether it became active, and lights only the chosen tab's ActiveObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tweening;

public partial class menu_Friends : GameMenu, IGameMenu
{
    [Serializable]
    private partial class FriendMenuButton
    {
        public UnityEngine.UI.Button Button { get { return m_Button; } }
        public GameObject ActiveObject { get { return m_ActiveObject; } }
        /// <summary>
        /// May be null. Initialize collects only the non-null sub-menus, and OnTabButtonClicked
        /// skips the activate/deactivate pass for a tab without one.
        /// </summary>
        public submenu_FriendsBase SubMenu { get { return m_SubMenu; } }
    }

    #region bool properties
    /// <summary>
    /// Persisted as an int under one key. Any stored value other than 1 reads as false, so the
    /// rules ring keeps pulsing until the button is pressed.
    /// </summary>
    private bool RulesButtonSeen
    {
        get
        {
            return BlitzPlayerPrefs.GetInt("FRIENDS_RULES_SEEN", 0) == 1;
        }
        set
        {
            BlitzPlayerPrefs.SetInt("FRIENDS_RULES_SEEN", value ? 1 : 0);
        }
    }
    #endregion

    #region Menu inherited methods
    public override void Initialize()
    {
        m_FriendsSubMenu.Initialize();
        m_FriendSearchSubMenu.Initialize();
        m_FriendRequestsSubMenu.Initialize();

        m_RulesButton.onClick.AddListener(OnRulesButtonClicked);
        m_FriendsButton.Button.onClick.AddListener(OnFriendsButtonClicked);
        m_ShopButton.Button.onClick.AddListener(OnShopButtonClicked);
        m_SearchButton.Button.onClick.AddListener(OnSearchButtonClicked);
        m_RequestsButton.Button.onClick.AddListener(OnRequestsButtonClicked);
        m_ShareButton.Button.onClick.AddListener(OnShareButtonClicked);
        m_MessagesButton.Button.onClick.AddListener(OnMessagesButtonClicked);

        // Highlighting loops over this array, and m_SubMenus is built from it in the same order
        // with null sub-menus skipped.
        m_Buttons = new[]
        {
            m_FriendsButton,
            m_ShopButton,
            m_SearchButton,
            m_RequestsButton,
            m_ShareButton,
            m_MessagesButton
        };
        m_SubMenus = new List<submenu_FriendsBase>();
        for (int i = 0; i < m_Buttons.Length; ++i)
        {
            if (m_Buttons[i].SubMenu != null)
                m_SubMenus.Add(m_Buttons[i].SubMenu);
        }
        // The opening state shows the friends list, matching the highlighted tab set just below;
        // no OnBecameActive call is made here.
        m_FriendsSubMenu.gameObject.SetActive(true);
        m_FriendSearchSubMenu.gameObject.SetActive(false);
        m_FriendRequestsSubMenu.gameObject.SetActive(false);

        SetActiveTabButton(m_FriendsButton);
        // Fetches at once unless a fetch already happened within the refresh period.
        GetFriendsAndFriendRequests();

        Singleton<FeatureShopManager>.Instance.GetShopData(FRIEND_SHOP_ID, null);
        // The static shop definition supplies the NotificationID that ties the shop tab's
        // highlight object to feature-shop alerts.
        GSShop shop = GSStaticData<GSShop>.ByID(FRIEND_SHOP_ID);

        NotificationHandler.SetAssociatedID(m_ShopButton.ActiveObject.gameObject, AlertManager.AlertCategory.FeatureShop, shop.NotificationID);

        // The messages button is always greyed out; its handler only shows a coming-soon tooltip.
        UIDesaturater.SetDesaturated(m_MessagesButton.Button.gameObject, true);
    }
    public override bool DestroyOnClose()
    {
        return false;
    }
    public override void OnMenuClose()
    {
        base.OnMenuClose();

        // Every collected sub-menu is told it is inactive, whichever tab was showing.
        for (int i = 0; i < m_SubMenus.Count; ++i)
        {
            m_SubMenus[i].OnBecameInactive();
        }
    }
    #endregion

    public void ChangeTopConfig()
    {
        VillageManager.Instance.TopBarMenu.ItemReadout.SetItemID(FRIEND_COIN_ID);
        VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, true, true, true);
    }
    public void Setup()
    {
        m_FriendsSubMenu.Setup();
        m_FriendSearchSubMenu.Setup();
        m_FriendRequestsSubMenu.Setup();
        GetFriendsAndFriendRequests();

        // Pulses the rules button with its ScaleTween until the player has pressed it once. A
        // button without a ScaleTween is tolerated.
        if (!RulesButtonSeen)
        {
            ScaleTween ringTween = m_RulesButton.GetComponent<ScaleTween>();
            if (ringTween != null)
                ringTween.PlayForward();
        }

        // Greyed out while unit sharing is locked. The click handler checks again and shows a
        // tooltip instead of opening the menu.
        UIDesaturater.SetDesaturated(m_ShareButton.Button.gameObject, !Singleton<UnitBorrowingManager>.Instance.IsUnitSharingUnlocked());

        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.FRIENDS);
    }
    public void OpenFriendsTab()
    {
        OnFriendsButtonClicked();
    }
    public void OpenSearchTab()
    {
        OnSearchButtonClicked();
    }

    [ContextMenu("Get Friends")]
    private void GetFriendsAndFriendRequests()
    {
        // Throttle example with a period of 60, a last fetch at 1000 and a call at 1030: 1030 <
        // 1060, so it returns. A call at 1060 proceeds.
        int timeoutSeconds = GSProperties.ByIdAsInt("friend menu refresh period");
        long currentDBTime = DBTimeHelper.GetCurrentDBTimestamp();
        if (currentDBTime < m_LastGetFriendsRequestTime + timeoutSeconds)
            return;

        // The time is stored before the request goes out, so calls made while a fetch is pending
        // are throttled as well.
        m_LastGetFriendsRequestTime = currentDBTime;
        // Recommended friends go to the search sub-menu. Friendship data refreshes the friends
        // list and both request lists.
        Singleton<FriendManager>.Instance.GetFrienshipData(OnRecommendedFriendsReceived, OnFriendshipDataReceived);
    }
    private void OnFriendshipDataReceived()
    {
        m_FriendsSubMenu.Setup();
        m_FriendRequestsSubMenu.SetupFriendRequests();
        m_FriendRequestsSubMenu.SetupRequestedUnits();
    }
    private void OnRecommendedFriendsReceived(Friend[] friends)
    {
        m_FriendSearchSubMenu.OnRecommendedFriendsReceived(friends);
    }

    private void OnRulesButtonClicked()
    {
        if (!RulesButtonSeen)
        {
            ScaleTween ringTween = m_RulesButton.GetComponent<ScaleTween>();
            if (ringTween != null)
                ringTween.Stop();

            RulesButtonSeen = true;
        }
    }
    private void OnFriendsButtonClicked()
    {
        // The friends, search and requests handlers each show exactly one of the three sub-menu
        // objects before running the shared tab logic.
        m_FriendsSubMenu.gameObject.SetActive(true);
        m_FriendSearchSubMenu.gameObject.SetActive(false);
        m_FriendRequestsSubMenu.gameObject.SetActive(false);
        OnTabButtonClicked(m_FriendsButton);
    }
    private void OnShopButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_shop_open", false);
        // The shop menu is pointed at the friend shop in its open callback.
        VillageManager.Instance.OpenMenu<global::menu_FeatureShop>(VillageManager.MenuType.Menu_FeatureShop, (menu) =>
        {
            menu.Setup(FRIEND_SHOP_ID, null);
        });
    }
    private void OnSearchButtonClicked()
    {
        m_FriendsSubMenu.gameObject.SetActive(false);
        m_FriendSearchSubMenu.gameObject.SetActive(true);
        m_FriendRequestsSubMenu.gameObject.SetActive(false);
        OnTabButtonClicked(m_SearchButton);
    }
    private void OnRequestsButtonClicked()
    {
        m_FriendsSubMenu.gameObject.SetActive(false);
        m_FriendSearchSubMenu.gameObject.SetActive(false);
        m_FriendRequestsSubMenu.gameObject.SetActive(true);
        // Opening the requests tab marks the pending friend requests as seen.
        Singleton<FriendManager>.Instance.MarkFriendRequestsSeen();
        OnTabButtonClicked(m_RequestsButton);
    }
    private void OnShareButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        if (!Singleton<UnitBorrowingManager>.Instance.IsUnitSharingUnlocked())
        {
            Tooltip.Get().OpenTooltip("HeroSharing_Locked");
            return;
        }

        VillageManager.Instance.OpenMenu<global::Menu_ShareUnits>(VillageManager.MenuType.Menu_ShareUnits, (menu) =>
        {
            menu.Setup(BorrowedUnitData.UserType.Friend);
        });
    }
    private void OnMessagesButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
        Tooltip.Get().OpenTooltip("Friends_MessagesComingSoon");
    }

    private void OnTabButtonClicked(FriendMenuButton button)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
        // Sub-menus are compared by reference, so only the one owned by this tab receives
        // OnBecameActive.
        if (button.SubMenu != null)
        {
            for (int i = 0; i < m_SubMenus.Count; ++i)
            {
                if (m_SubMenus[i] == button.SubMenu)
                    m_SubMenus[i].OnBecameActive();
                else
                    m_SubMenus[i].OnBecameInactive();
            }
        }
        SetActiveTabButton(button);
    }
    private void SetActiveTabButton(FriendMenuButton button)
    {
        for (int i = 0; i < m_Buttons.Length; ++i)
        {
            // Reference equality lights only the given button. A button missing from m_Buttons
            // leaves every tab unlit.
            m_Buttons[i].ActiveObject.SetActive(m_Buttons[i] == button);
        }
    }
}
