/*
 * Shows two lists inside the requests tab, incoming friend requests and heroes that friends asked
 * to borrow, switched by two RequestButton tabs. Friend requests come from FriendManager's cache,
 * skip senders who are already friends, and are kept in m_FriendRequests, keyed by user ID, beside
 * their scroll box rows. Hero requests come from UnitBorrowingManager into m_RequestedUnits, which
 * the send button looks up. Static FriendManager events, subscribed in Awake and removed in
 * OnDestroy, keep the rows in step, and local accept and reject clicks call the same removal
 * handlers. After each change the empty-state containers and the reject-all button are toggled
 * from the row count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class submenu_FriendRequests : submenu_FriendsBase
{
    [Serializable]
    private partial class RequestButton
    {
        public Button Button { get { return m_Button; } }

        /// <summary>
        /// Toggles every non-null entry in m_ActiveObjects and skips null slots.
        /// </summary>
        public void SetActive(bool active)
        {
            for (int i = 0; i < m_ActiveObjects.Length; ++i)
            {
                if (m_ActiveObjects[i] == null)
                    continue;

                m_ActiveObjects[i].SetActive(active);
            }
        }
    }

    #region Monobehaviours
    /// <summary>
    /// Creates both maps here so they exist before any setup or event handler touches them.
    /// </summary>
    private submenu_FriendRequests()
    {
        m_FriendRequests = new Dictionary<int, FriendRequest>();
        m_RequestedUnits = new Dictionary<int, RequestedUnit>();
    }
    private void Awake()
    {
        FriendManager.OnFriendRequestAccepted += OnFriendRequestAccepted;
        FriendManager.OnFriendRequestRejected += OnFriendRequestRejected;
        FriendManager.OnFriendRemoved += OnFriendRemoved;
    }
    /// <summary>
    /// The events are static and hold references to this instance, so the handlers are removed when
    /// it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        FriendManager.OnFriendRequestAccepted -= OnFriendRequestAccepted;
        FriendManager.OnFriendRequestRejected -= OnFriendRequestRejected;
        FriendManager.OnFriendRemoved -= OnFriendRemoved;
    }
    #endregion

    public void Initialize()
    {
        m_HeroRequestsButton.Button.onClick.AddListener(OnHeroRequestsButtonClicked);
        m_FriendRequestsButton.Button.onClick.AddListener(OnFriendRequestsButtonClicked);

        m_RejectAllRequestsButton.onClick.AddListener(OnRejectAllRequestsButtonClicked);

        // Starts on the friend-requests sub-tab.
        m_HeroRequestsButton.SetActive(false);
        m_FriendRequestsButton.SetActive(true);

        NotificationHandler.SetAssociatedID(m_HeroRequestsButton.Button.gameObject, AlertManager.AlertCategory.HeroShareRequestFriend, 0);
    }
    public void Setup()
    {
        SetupFriendRequests();
        SetupRequestedUnits();
    }
    /// <summary>
    /// Asynchronous refresh. The callback rebuilds through SetupRequestedUnits, which reads the
    /// manager again instead of using the dictionary passed in.
    /// </summary>
    public void UpdateRequestedUnits()
    {
        Singleton<UnitBorrowingManager>.Instance.GetFriendRequestedUnits(OnRequestedUnitsReceived);
    }
    public void SetupFriendRequests()
    {
        // Both the rows and the map are rebuilt from scratch on each call. The cached requests are
        // expected to have distinct sender IDs, because Dictionary.Add throws on a repeated key.
        FriendRequest[] friendRequests = Singleton<FriendManager>.Instance.GetCachedRequests();
        List<FriendDataSource> friends = new List<FriendDataSource>();
        m_FriendRequestsScrollBox.Clear();
        m_FriendRequests.Clear();
        for (int i = 0; i < friendRequests.Length; ++i)
        {
            if (Singleton<FriendManager>.Instance.IsUserFriend(friendRequests[i].Friend.UserID))
                continue;

            FriendDataSource dataSource = new FriendDataSource(friendRequests[i].Friend, FriendDataSource.State.FriendRequest);
            dataSource.FriendRequest = friendRequests[i];
            dataSource.OnAcceptFriendRequestButtonClicked = OnAcceptFriendRequestButtonClicked;
            dataSource.OnRejectFriendRequestButtonClicked = OnRejectFriendRequestButtonClicked;
            friends.Add(dataSource);
            m_FriendRequests.Add(friendRequests[i].Friend.UserID, friendRequests[i]);
        }
        m_FriendRequestsScrollBox.AddItems(friends, m_FriendPrefab, false);
        // Example: 3 cached requests, one from someone already a friend, give 2 rows, so the empty
        // state is hidden and reject-all is shown.
        m_NoFriendRequestsContainer.SetActive(m_FriendRequestsScrollBox.GetCount() == 0);
        m_RejectAllRequestsButtonContainer.SetActive(m_FriendRequestsScrollBox.GetCount() > 0);
    }
    public void SetupRequestedUnits()
    {
        // The out parameter replaces m_RequestedUnits, discarding the dictionary made in the
        // constructor.
        Singleton<UnitBorrowingManager>.Instance.TryGetRequestedUnits(BorrowedUnitData.UserType.Friend, out m_RequestedUnits);
        // A null result counts as an empty set, so the send handler always has a dictionary and
        // the hero list is rebuilt empty.
        if (m_RequestedUnits == null)
            m_RequestedUnits = new Dictionary<int, RequestedUnit>();

        List<FriendDataSource> friendHeroes = new List<FriendDataSource>();
        // A request whose user is not in the friend list is logged and gets no row, but it stays
        // in m_RequestedUnits.
        foreach (KeyValuePair<int, RequestedUnit> requested in m_RequestedUnits)
        {
            Friend friend = null;
            if (!Singleton<FriendManager>.Instance.TryGetFriend(requested.Value.UserID, out friend))
            {
                Debug.LogWarningFormat("Received requested unit for friend that does not exist: {0}", requested.Value.UserID);
                continue;
            }

            FriendDataSource dataSource = new FriendDataSource(friend, FriendDataSource.State.HeroRequest);
            dataSource.RequestedUnit = requested.Value;
            dataSource.OnSendRequestedUnitButtonClicked = OnSendRequestedUnitButtonClicked;
            friendHeroes.Add(dataSource);
        }
        m_HeroRequestsScrollBox.Clear();
        m_HeroRequestsScrollBox.AddItems(friendHeroes, m_FriendPrefab, false);
        // Sorted newest request first.
        m_HeroRequestsScrollBox.Sort(CompareHeroRequests);
        m_NoHeroRequestsContainer.SetActive(m_HeroRequestsScrollBox.GetCount() == 0);
    }
    /// <summary>
    /// Entries that are not FriendDataSource sort after the rest. Otherwise the operands are
    /// swapped so the order is descending: if a was requested earlier than b, b.CompareTo(a) is
    /// positive and a goes after b.
    /// </summary>
    private int CompareHeroRequests(ScrollBox2DataSource a, ScrollBox2DataSource b)
    {
        FriendDataSource aa = a as FriendDataSource;
        FriendDataSource bb = b as FriendDataSource;

        if (aa == null)
            return 1;
        if (bb == null)
            return -1;

        return bb.RequestedUnit.RequestedDateTime.CompareTo(aa.RequestedUnit.RequestedDateTime);
    }

    private void OnHeroRequestsButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
        m_HeroRequestsButton.SetActive(true);
        m_FriendRequestsButton.SetActive(false);
        // Only the hero sub-tab marks anything as seen, here the friend-requested units.
        Singleton<UnitBorrowingManager>.Instance.MarkRequestedUnitsSeen(BorrowedUnitData.UserType.Friend);
    }
    private void OnFriendRequestsButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
        m_HeroRequestsButton.SetActive(false);
        m_FriendRequestsButton.SetActive(true);
    }
    private void OnRejectAllRequestsButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        GSConfirmationPopupData data = GSStaticData<GSConfirmationPopupData>.ByID("Friends_DeclineAllFriendsConfirm");
        // Rejecting everything runs only from the popup's confirm callback.
        PopupManager.Instance().NewConfirmationPopup(data, OnRejectAllFriendsConfirmed, null);
    }
    private void OnAcceptFriendRequestButtonClicked(Friend friend)
    {
        // If user has full friend list, we will just ignore clicks on the accept button until one spot has been cleared
        if (Singleton<FriendManager>.Instance.IsListFull()) { return; }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The request row is removed at once by the local handler, without waiting for a server
        // reply, since no callback is passed.
        Singleton<FriendManager>.Instance.AcceptFriendRequest(friend.UserID, null, friend.UserLevel);

        OnFriendRequestAccepted(friend);
    }
    private void OnRejectFriendRequestButtonClicked(Friend friend)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        GSConfirmationPopupData data = GSStaticData<GSConfirmationPopupData>.ByID("Friends_DeclineFriendConfirm");
        // The friend is captured by the lambda, so confirming rejects exactly this request. The
        // name goes to the popup as an extra argument.
        PopupManager.Instance().NewConfirmationPopup(data, () =>
        {
            OnRejectFriendConfirmed(friend);
        }, null, friend.UserName);
    }
    private void OnSendRequestedUnitButtonClicked(Friend friend)
    {
        RequestedUnit requestedUnit = null;
        // Clicks for a friend with no stored request, or for a request the local user cannot
        // fulfil, are ignored without a sound.
        if (!m_RequestedUnits.TryGetValue(friend.UserID, out requestedUnit))
            return;

        if (!requestedUnit.CanLocalUserFulfillRequest())
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        Singleton<UnitBorrowingManager>.Instance.RespondToRequestedUnit(requestedUnit, () =>
        {
            // After a successful response only the visible rows refresh their state; the list is
            // not rebuilt.
            m_HeroRequestsScrollBox.PerformActionOnEachVisibleData<listItem_UserFriend>((item) =>
            {
                item.UpdateState();
            });
        });
    }

    private void OnFriendRequestsReceived()
    {
        SetupFriendRequests();
    }
    /// <summary>
    /// The parameterless overload refreshes hero requests, not friend-request rows.
    /// </summary>
    private void OnFriendRequestAccepted()
    {
        UpdateRequestedUnits();
    }
    private void OnRequestedUnitsReceived(Dictionary<int, RequestedUnit> requestedUnits)
    {
        SetupRequestedUnits();
    }

    private void OnRejectFriendConfirmed(Friend friend)
    {
        Singleton<FriendManager>.Instance.RejectFriendRequest(friend.UserID, null, friend.UserLevel);

        OnFriendRequestRejected(friend);
    }
    private void OnRejectAllFriendsConfirmed()
    {
        // Local state is cleared straight away and the empty state is forced on, without reading
        // the row count.
        Singleton<FriendManager>.Instance.RejectAllCurrentRequests(null);
        m_FriendRequests.Clear();
        m_FriendRequestsScrollBox.Clear();
        m_NoFriendRequestsContainer.SetActive(true);
        m_RejectAllRequestsButtonContainer.SetActive(false);
    }

    /// <summary>
    /// Matches on user ID, dropping the map entry and the row, then recomputes both containers from
    /// what remains. The rejected handler below does the same.
    /// </summary>
    private void OnFriendRequestAccepted(Friend friend)
    {
        m_FriendRequests.Remove(friend.UserID);
        m_FriendRequestsScrollBox.Remove<FriendDataSource>(match => match.Friend.UserID == friend.UserID);
        m_NoFriendRequestsContainer.SetActive(m_FriendRequestsScrollBox.GetCount() == 0);
        m_RejectAllRequestsButtonContainer.SetActive(m_FriendRequestsScrollBox.GetCount() > 0);
    }
    private void OnFriendRequestRejected(Friend friend)
    {
        m_FriendRequests.Remove(friend.UserID);
        m_FriendRequestsScrollBox.Remove<FriendDataSource>(match => match.Friend.UserID == friend.UserID);
        m_NoFriendRequestsContainer.SetActive(m_FriendRequestsScrollBox.GetCount() == 0);
        m_RejectAllRequestsButtonContainer.SetActive(m_FriendRequestsScrollBox.GetCount() > 0);
    }
    private void OnFriendRemoved(Friend friend)
    {
        // A removed friend affects only the hero-request rows; the friend-request list is left
        // untouched.
        m_HeroRequestsScrollBox.Remove<FriendDataSource>(match => match.Friend.UserID == friend.UserID);
        m_NoHeroRequestsContainer.SetActive(m_HeroRequestsScrollBox.GetCount() == 0);
    }
}
