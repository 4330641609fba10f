/*
 * Friends list tab. It builds rows from FriendManager's cached friends, sorts newly accepted
 * friends first, and tracks rows in m_Friends by user ID to drive the empty-list message. It
 * desaturates the send-all and collect-all buttons when nothing is left. Row handlers send or
 * collect coins or open an avatar widget for profile or removal. Static FriendManager events
 * rebuild the list on accept and drop rows on removal.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class submenu_Friends : submenu_FriendsBase
{
    #region Unity:

    /// <summary>
    /// The events are static; the handlers are removed in OnDestroy so a destroyed tab is not
    /// called.
    /// </summary>
    private void Awake()
    {
        FriendManager.OnFriendRequestAccepted += OnFriendRequestAccepted;
        FriendManager.OnFriendRemoved += OnFriendRemoved;
    }

    private void OnDestroy()
    {
        FriendManager.OnFriendRequestAccepted -= OnFriendRequestAccepted;
        FriendManager.OnFriendRemoved -= OnFriendRemoved;
    }

    #endregion

    /// <summary>
    /// Marking happens when the tab goes inactive, so the new flag lasts for this visit and clears
    /// on the next rebuild.
    /// </summary>
    public override void OnBecameInactive()
    {
        FriendManager.Instance.MarkFriendsAcceptedSeen();
    }

    public void Initialize()
    {
        m_CollectAllCoinsButton.onClick.AddListener(OnCollectAllCoinsButtonClicked);
        m_SendAllCoinsButton.onClick.AddListener(OnSendAllCoinsButtonClicked);
        m_FindFriendsButton.onClick.AddListener(OnFindFriendsButtonClicked);

        // The widget gets its profile and remove handlers here and stays hidden until an avatar is
        // clicked.
        m_FriendMenuWidget.Initialize(OnFriendMenuWidgetProfileButtonClicked, OnFriendMenuWidgetRemoveButtonClicked);
        m_FriendMenuWidget.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the rows, then the empty message and both bulk buttons follow the counts: a zero
    /// count desaturates its button.
    /// </summary>
    public void Setup()
    {
        SetupScrollBox();
        m_NoFriendsContainer.SetActive((m_Friends.Count == 0));
        UIDesaturater.SetDesaturated(m_SendAllCoinsButton.gameObject, FriendManager.Instance.GetSendableFriendCountCount() == 0);
        UIDesaturater.SetDesaturated(m_CollectAllCoinsButton.gameObject, FriendManager.Instance.GetCollectableFriendCoinCount() == 0);
    }

    /// <summary>
    /// Animates count coins from fromTransform to the top bar readout. A count of 0 or less, a
    /// missing Friend Coin item or a missing sprite skips both sound and animation, the latter two
    /// with a logged error.
    /// </summary>
    public void PerformCoinExplosion(int count, RectTransform fromTransform)
    {
        if (count <= 0)
        {
            return;
        }

        RectTransform topBarMenuTransform = VillageManager.Instance.TopBarMenu.GetItemReadoutTransform();
        GSItem coinItem = GSItem.ByNameId("Friend Coin");
        if (coinItem == null)
        {
            Debug.LogErrorFormat("Unable to locate Friend Coin GSItem");
            return;
        }

        Sprite coinSprite = DMBundleUtil.LoadAsset<Sprite>(coinItem.img);
        if (coinSprite == null)
        {
            Debug.LogErrorFormat("Unable to find sprite with name: {0}", coinItem.img);
            return;
        }

        AudioManager.Instance.PlaySoundAndForget("ui_shop_newitems_herotokens", false);
        CurrencyExplosionManager.Get().SpawnCurrencyExplosion(fromTransform, topBarMenuTransform, coinSprite, count,
        delegate
        {
        },
        delegate
        {
        });
    }

    #region Private:

    /// <summary>
    /// Keyed by user ID, one entry per row. CreateDataSource uses Dictionary.Add, which throws on a
    /// repeated key, so SetupScrollBox clears this first.
    /// </summary>
    private Dictionary<int, FriendDataSource> m_Friends = new Dictionary<int, FriendDataSource>();

    #region Data:

    private void SetupScrollBox()
    {
        m_Friends.Clear();
        m_ScrollBox.Clear();

        List<FriendDataSource> friendDataSources = new List<FriendDataSource>();
        Friend[] cachedFriends = FriendManager.Instance.GetCachedFriends();
        for (int i = 0; i < cachedFriends.Length; ++i)
        {
            FriendDataSource dataSource = CreateDataSource(cachedFriends[i]);
            friendDataSources.Add(dataSource);
        }
        // List.Sort is unstable, so within the new and old groups the cached order is not
        // guaranteed to be kept.
        friendDataSources.Sort(SortFriendsByNew);
        m_ScrollBox.AddItems(friendDataSources, m_FriendPrefab, false);
    }

    /// <summary>
    /// New sorts before old and equal flags compare as 0. Example: x new and y old gives -1, so x
    /// comes first.
    /// </summary>
    private int SortFriendsByNew(FriendDataSource x, FriendDataSource y)
    {
        if (x.IsNew && !y.IsNew)
        {
            return -1;
        }
        else if (!x.IsNew && y.IsNew)
        {
            return 1;
        }

        return 0;
    }

    #endregion

    #region Event Receivers:

    private void OnSendCoinButtonClicked(Friend friend)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Only the send-all button state is rechecked in the callback.
        FriendManager.Instance.SendFriendCoin(friend.UserID,
            delegate
            {
                UIDesaturater.SetDesaturated(m_SendAllCoinsButton.gameObject, FriendManager.Instance.GetSendableFriendCountCount() == 0);
            }
        );
    }

    private void OnCollectCoinButtonClicked(Friend friend)
    {
        FriendManager.Instance.CollectFriendCoin(friend.UserID,
            delegate
            {
                AudioManager.Instance.PlaySoundAndForget("ui_hero_token_collect", false);
                UIDesaturater.SetDesaturated(m_CollectAllCoinsButton.gameObject, FriendManager.Instance.GetCollectableFriendCoinCount() == 0);
            }
        );
    }

    private void OnAvatarButtonClicked(Friend friend)
    {
        // The widget anchors to the matching item's avatar container; with no matching item the
        // click does nothing.
        listItem_UserFriend item = m_ScrollBox.FindListItem<listItem_UserFriend>((match) => match.FriendID == friend.UserID);
        if (item != null)
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            m_FriendMenuWidget.Setup(item.AvatarContainer, friend);
        }
    }

    private void OnFriendMenuWidgetProfileButtonClicked(Friend friend)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        VillageManager.Instance.OpenPlayerProfile(friend.UserID);
    }

    private void OnFriendMenuWidgetRemoveButtonClicked(Friend friend)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        GSConfirmationPopupData popup = GSStaticData<GSConfirmationPopupData>.ByID("Friends_RemoveFriendConfirm");
        PopupManager.Instance().NewConfirmationPopup(popup,
            delegate
            {
                OnRemoveFriendConfirmed(friend);
            }
        , null, new object[] { friend.UserName });
    }

    private void OnRemoveFriendConfirmed(Friend friend)
    {
        // The row and entry go before RemoveFriend is sent. A later removal event for the same
        // friend repeats this, and Dictionary.Remove on a missing key just returns false.
        RemoveFriendFromScrollBox(friend);
        FriendManager.Instance.RemoveFriend(friend.UserID);
    }

    private void OnCollectAllCoinsButtonClicked()
    {
        // The count is read before collecting so it can size the coin animation; a count of 0
        // plays the notification sound and a tooltip instead.
        int collectCount = FriendManager.Instance.GetCollectableFriendCoinCount();
        if (collectCount <= 0)
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
            Tooltip.Get().OpenTooltip("Friends_AllCoinsCollected");
            return;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Visible rows have their collect buttons greyed at once, before the bulk request is made.
        m_ScrollBox.PerformActionOnEachVisibleData<listItem_UserFriend>((item) =>
        {
            item.DesaturateCollectCoinButton(true);
        });
        FriendManager.Instance.CollectAllFriendCoins();
        UIDesaturater.SetDesaturated(m_CollectAllCoinsButton.gameObject, true);

        PerformCoinExplosion(collectCount, m_CollectAllCoinsButton.transform as RectTransform);
    }

    private void OnSendAllCoinsButtonClicked()
    {
        // Like collect-all but without a coin animation; 0 sendable shows the already-sent
        // tooltip.
        int sendCount = FriendManager.Instance.GetSendableFriendCountCount();
        if (sendCount <= 0)
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
            Tooltip.Get().OpenTooltip("Friends_AllCoinsSent");
            return;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        m_ScrollBox.PerformActionOnEachVisibleData<listItem_UserFriend>((item) =>
        {
            item.DesaturateSendCoinButton(true);
        });
        FriendManager.Instance.SendAllFriendCoins();
        UIDesaturater.SetDesaturated(m_SendAllCoinsButton.gameObject, true);
    }

    private void OnFindFriendsButtonClicked()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Switches to the search tab through the parent menu_Friends.
        GetComponentInParent<menu_Friends>().OpenSearchTab();
    }

    private void OnFriendRequestAccepted(Friend friend)
    {
        // A full rebuild lets the new friend appear, flagged new and sorted first.
        SetupScrollBox();
        m_NoFriendsContainer.SetActive((m_Friends.Count == 0));
        UIDesaturater.SetDesaturated(m_SendAllCoinsButton.gameObject, FriendManager.Instance.GetSendableFriendCountCount() == 0);
        UIDesaturater.SetDesaturated(m_CollectAllCoinsButton.gameObject, FriendManager.Instance.GetCollectableFriendCoinCount() == 0);
    }

    private void OnFriendRemoved(Friend friend)
    {
        RemoveFriendFromScrollBox(friend);
        m_NoFriendsContainer.SetActive((m_Friends.Count == 0));
        UIDesaturater.SetDesaturated(m_SendAllCoinsButton.gameObject, FriendManager.Instance.GetSendableFriendCountCount() == 0);
        UIDesaturater.SetDesaturated(m_CollectAllCoinsButton.gameObject, FriendManager.Instance.GetCollectableFriendCoinCount() == 0);
    }

    #endregion

    #region Utility:

    private FriendDataSource CreateDataSource(Friend friend)
    {
        // Every row here uses Friend state and is flagged new until FriendManager records the
        // acceptance as seen.
        FriendDataSource dataSource = new FriendDataSource(friend, FriendDataSource.State.Friend);
        dataSource.OnCollectCoinButtonClicked = OnCollectCoinButtonClicked;
        dataSource.OnSendCoinButtonClicked = OnSendCoinButtonClicked;
        dataSource.OnAvatarButtonClicked = OnAvatarButtonClicked;
        dataSource.IsNew = !FriendManager.Instance.HasSeenFriendAccepted(friend.UserID);
        m_Friends.Add(friend.UserID, dataSource);
        return dataSource;
    }

    /// <summary>
    /// The dictionary and the scroll box are updated together so m_Friends.Count stays a true row
    /// count.
    /// </summary>
    private void RemoveFriendFromScrollBox(Friend friend)
    {
        m_Friends.Remove(friend.UserID);
        m_ScrollBox.Remove<FriendDataSource>((match) => match.Friend.UserID == friend.UserID);
    }

    #endregion

    #endregion
}
