/*
 * Friend search tab. The search button requests recommended friends when the input is empty;
 * otherwise it searches by the text and by its numeric value. Results exclude existing friends and
 * the current user. Each result becomes a row in Search state, or in FriendRequest state when a
 * request from that user is pending. Accept and reject change the rows locally as well as calling
 * FriendManager, and static FriendManager events keep the rows in step while the object exists.
 */
using System;
using System.Collections.Generic;


public partial class submenu_FriendSearch : submenu_FriendsBase
{
    #region Unity:

    /// <summary>
    /// The events are static, so subscribing here and unsubscribing in OnDestroy ties the handlers
    /// to this object's lifetime.
    /// </summary>
    private void Awake()
    {
        FriendManager.OnFriendRequestAccepted += OnFriendRequestAccepted;
        FriendManager.OnFriendRequestRejected += OnFriendRequestRejected;
        FriendManager.OnAllFriendRequestsRejected += OnAllFriendRequestsRejected;
    }

    private void OnDestroy()
    {
        FriendManager.OnFriendRequestAccepted -= OnFriendRequestAccepted;
        FriendManager.OnFriendRequestRejected -= OnFriendRequestRejected;
        FriendManager.OnAllFriendRequestsRejected -= OnAllFriendRequestsRejected;
    }

    #endregion

    #region Public:

    public void Initialize()
    {
        m_SearchButton.onClick.AddListener(OnSearchButtonClicked);

        // The recommended header is shown by default until a search result replaces it.
        m_RecommendedFriendsHeader.SetActive(true);
    }

    /// <summary>
    /// With the last search stored as empty, a click on an empty field returns early, so the button
    /// does not request recommendations until some other text has been searched.
    /// </summary>
    public void Setup()
    {
        if (m_LastSearchString == null)
        {
            m_LastSearchString = string.Empty;
        }
    }

    public void RemoveFriendRequest(Friend friend)
    {
        // Drops the row whose user ID matches the given friend.
        m_ScrollBox.Remove<FriendDataSource>((match) => match.Friend.UserID == friend.UserID);
    }

    #endregion

    #region Private:
    #region Event Receivers:

    private void OnSearchButtonClicked()
    {
        // Matching the stored text skips both the sound and the request. The text is stored before
        // the reply arrives, so repeat clicks while waiting are also ignored.
        if (m_LastSearchString == m_SearchInputField.text)
        {
            return;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        m_LastSearchString = m_SearchInputField.text;
        if (String.IsNullOrEmpty(m_SearchInputField.text))
        {
            FriendManager.Instance.GetRecommendedFriends(OnRecommendedFriendsReceived);
        }
        else
        {
            // TryParse leaves 0 on non-numeric input, so "123" searches ID 123 while "abc"
            // searches ID 0; the raw text is passed as well.
            int friendID = 0;
            int.TryParse(m_SearchInputField.text, out friendID);
            FriendManager.Instance.SearchFriends(friendID, m_SearchInputField.text, OnFriendSearchComplete);
        }
    }

    private void OnRequestFriendButtonClicked(Friend friend)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Sends the request with no callback, tagged "friendsearch".
        FriendManager.Instance.SendFriendRequest(friend.UserID, null, friend.UserLevel, "friendsearch");
    }

    public void OnRecommendedFriendsReceived(Friend[] friends)
    {
        // Both result handlers rebuild the list; they differ only in whether the recommended
        // header is shown.
        m_RecommendedFriendsHeader.SetActive(true);
        HandleFriendsReceived(friends);
    }

    private void OnFriendSearchComplete(Friend[] friends)
    {
        m_RecommendedFriendsHeader.SetActive(false);
        HandleFriendsReceived(friends);
    }

    /// <summary>
    /// Replaces the whole list. The no-results container also shows when every result was filtered
    /// out.
    /// </summary>
    private void HandleFriendsReceived(Friend[] friends)
    {
        List<FriendDataSource> friendDataSources = new List<FriendDataSource>();
        for (int i = 0; i < friends.Length; ++i)
        {
            if (FriendManager.Instance.IsUserFriend(friends[i].UserID) || BlitzHelper.currentUser.ID == friends[i].UserID)
            {
                continue;
            }

            FriendDataSource dataSource = CreateDataSource(friends[i]);
            friendDataSources.Add(dataSource);
        }

        m_ScrollBox.Clear();
        m_ScrollBox.AddItems(friendDataSources, m_FriendPrefab, false);
        m_NoSearchResultsContainer.SetActive(friendDataSources.Count == 0);
    }

    private FriendDataSource CreateDataSource(Friend friend)
    {
        FriendDataSource friendDataSource = null;
        // A pending request decides the row type: pending rows get accept and reject handlers
        // instead of a send handler.
        if (!FriendManager.Instance.IsRequestPending(friend.UserID))
        {
            friendDataSource = new FriendDataSource(friend, FriendDataSource.State.Search);
            friendDataSource.OnSendFriendRequestButtonClicked = OnSendRequestButtonClicked;
        }
        else
        {
            friendDataSource = new FriendDataSource(friend, FriendDataSource.State.FriendRequest);
            friendDataSource.OnAcceptFriendRequestButtonClicked = OnAcceptFriendRequestButtonClicked;
            friendDataSource.OnRejectFriendRequestButtonClicked = OnRejectFriendRequestButtonClicked;
        }

        return friendDataSource;
    }

    private void OnSendRequestButtonClicked(Friend friend)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        FriendManager.Instance.SendFriendRequest(friend.UserID, null, friend.UserLevel, "friendsearch");
    }

    private void OnAcceptFriendRequestButtonClicked(Friend friend)
    {
        // A full friends list makes the click return silently, without sound or request.
        if (FriendManager.Instance.IsListFull())
        {
            return;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // The row is removed immediately and again from the accept callback, so it disappears
        // before FriendManager responds.
        OnFriendRequestAccepted(friend);
        FriendManager.Instance.AcceptFriendRequest(friend.UserID,
            delegate
            {
                OnFriendRequestAccepted(friend);
            }, friend.UserLevel);
    }

    private void OnRejectFriendRequestButtonClicked(Friend friend)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        GSConfirmationPopupData popup = GSStaticData<GSConfirmationPopupData>.ByID("Friends_DeclineFriendConfirm");
        // Rejection proceeds only on confirm; the user name is passed as a popup argument, and
        // cancel has no handler.
        PopupManager.Instance().NewConfirmationPopup(popup,
            delegate
            {
                OnRejectFriendConfirmed(friend);
            }
        , null, new object[] { friend.UserName });
    }

    private void OnRejectFriendConfirmed(Friend friend)
    {
        // The row is switched back to Search state locally before the rejection request is sent.
        OnFriendRequestRejected(friend);
        FriendManager.Instance.RejectFriendRequest(friend.UserID, null, friend.UserLevel);
    }

    private void OnFriendRequestAccepted(Friend friend)
    {
        m_ScrollBox.Remove<FriendDataSource>((match) => match.Friend.UserID == friend.UserID);
    }

    private void OnFriendRequestRejected(Friend friend)
    {
        SwitchItemFromRequestToSearch(friend);
    }

    private void OnAllFriendRequestsRejected(Friend[] friends)
    {
        // Each friend is handled independently; friends with no matching row are skipped.
        for (int i = 0; i < friends.Length; ++i)
        {
            SwitchItemFromRequestToSearch(friends[i]);
        }
    }

    /// <summary>
    /// Only rows in FriendRequest state are replaced. The new Search row is inserted at the same
    /// index, keeping its position.
    /// </summary>
    private void SwitchItemFromRequestToSearch(Friend friend)
    {
        int index = m_ScrollBox.FindIndex<FriendDataSource>((match) => match.Friend.UserID == friend.UserID);
        if (index >= 0)
        {
            FriendDataSource dataSource = m_ScrollBox.GetData<FriendDataSource>(index);
            if (dataSource.ObjectState == FriendDataSource.State.FriendRequest)
            {
                m_ScrollBox.RemoveAt(index);
                dataSource = new FriendDataSource(friend, FriendDataSource.State.Search);
                dataSource.OnSendFriendRequestButtonClicked = OnSendRequestButtonClicked;
                m_ScrollBox.Insert<FriendDataSource>(index, dataSource, m_FriendPrefab);
            }
        }
    }

    #endregion

    #endregion
}
