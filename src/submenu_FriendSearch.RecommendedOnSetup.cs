/*
 * Fills a scroll box with friend candidates, either server recommendations or results of a search
 * by text and numeric ID. Users who are already friends and the current user are filtered out.
 * Candidates with a pending request appear in request state with accept and reject handlers, the
 * rest with a send-request handler. Static FriendManager events, held from Awake to OnDestroy,
 * remove accepted rows or switch rejected rows back to search state in place.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class submenu_FriendSearch : submenu_FriendsBase
{
    private void Awake()
    {
        // These are static events, so OnDestroy must unsubscribe them or they would keep calling
        // into a destroyed panel.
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

    public void Initialize()
    {
        m_SearchButton.onClick.AddListener(OnSearchButtonClicked);
        m_RecommendedFriendsHeader.SetActive(true);
    }

    public void Setup()
    {
        // A null last-search string means nothing has loaded yet. Setting it to empty fetches
        // recommendations only on the first Setup.
        if (m_LastSearchString == null)
        {
            m_LastSearchString = string.Empty;
            Singleton<FriendManager>.Instance.GetRecommendedFriends(OnRecommendedFriendsReceived);
        }
    }

    public void RemoveFriendRequest(Friend friend)
    {
        m_ScrollBox.Remove<FriendDataSource>(match => match.Friend.UserID == friend.UserID);
    }

    private void OnSearchButtonClicked()
    {
        // Don't search the same thing twice. Store last search string.
        if (m_LastSearchString == m_SearchInputField.text)
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        m_LastSearchString = m_SearchInputField.text;

        if (string.IsNullOrEmpty(m_SearchInputField.text))
        {
            Singleton<FriendManager>.Instance.GetRecommendedFriends(OnRecommendedFriendsReceived);
        }
        else
        {
            // Non-numeric text leaves the ID at 0, e.g. "12345" sends 12345 and "Bob" sends 0; the
            // raw text is always sent too.
            int.TryParse(m_SearchInputField.text, out int searchFriendId);
            Singleton<FriendManager>.Instance.SearchFriends(searchFriendId, m_SearchInputField.text, OnFriendSearchComplete);
        }
    }

    private void OnRequestFriendButtonClicked(Friend friend)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        Singleton<FriendManager>.Instance.SendFriendRequest(
            friend.UserID, null, friend.UserLevel, "friendsearch");
    }

    private void OnRecommendedFriendsReceived(Friend[] friends)
    {
        m_RecommendedFriendsHeader.SetActive(true);
        HandleFriendsReceived(friends);
    }

    private void OnFriendSearchComplete(Friend[] friends)
    {
        m_RecommendedFriendsHeader.SetActive(false);
        HandleFriendsReceived(friends);
    }

    private void HandleFriendsReceived(Friend[] friends)
    {
        List<FriendDataSource> dataSources = new List<FriendDataSource>();

        // e.g. three results that are all existing friends leave the list empty and show the
        // no-results container.
        for (int i = 0; i < friends.Length; i++)
        {
            // don't show search results for the current player or their friends.
            if (Singleton<FriendManager>.Instance.IsUserFriend(friends[i].UserID)
            ||  BlitzHelper.currentUser.ID == friends[i].UserID)
            {
                continue;
            }
            else
            {
                FriendDataSource dataSource = CreateDataSource(friends[i]);
                dataSources.Add(dataSource);
            }
        }

        // Each response replaces the whole list instead of appending to it.
        m_ScrollBox.Clear();
        m_ScrollBox.AddItems<FriendDataSource>(dataSources, m_FriendPrefab, false);

        m_NoSearchResultsContainer.SetActive(dataSources.Count == 0);
    }

    private FriendDataSource CreateDataSource(Friend friend)
    {
        FriendDataSource dataSource = null;

        // Pending requests get accept and reject buttons instead of a send button.
        if (!Singleton<FriendManager>.Instance.IsRequestPending(friend.UserID))
        {
            dataSource = new FriendDataSource(friend, FriendDataSource.State.Search);
            dataSource.OnSendFriendRequestButtonClicked = OnSendRequestButtonClicked;
        }
        else
        {
            // A friend may be excluded from search on the server,
            // in which case they will send a pending request that we
            // should show even it's in the search results.
            dataSource = new FriendDataSource(friend, FriendDataSource.State.FriendRequest);
            dataSource.OnAcceptFriendRequestButtonClicked = OnAcceptFriendRequestButtonClicked;
            dataSource.OnRejectFriendRequestButtonClicked = OnRejectFriendRequestButtonClicked;
        }

        return dataSource;
    }

    private void OnSendRequestButtonClicked(Friend friend)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        Singleton<FriendManager>.Instance.SendFriendRequest(
            friend.UserID, null, friend.UserLevel, "friendsearch");
    }

    private void OnAcceptFriendRequestButtonClicked(Friend friend)
    {
        // When the list is full, nothing happens: no sound, no removal and no request.
        if (Singleton<FriendManager>.Instance.IsListFull())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Optimistically remove from UI.
        OnFriendRequestAccepted(friend);

        // The server's success callback runs the same removal again.
        Singleton<FriendManager>.Instance.AcceptFriendRequest(
            friend.UserID,
            () => { OnFriendRequestAccepted(friend); },
            friend.UserLevel
            );
    }

    private void OnRejectFriendRequestButtonClicked(Friend friend)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        GSConfirmationPopupData confirmationData = GSStaticData<GSConfirmationPopupData>.ByID("Friends_DeclineFriendConfirm");
        // Only confirming acts; declining passes null. The friend's name fills the popup text.
        PopupManager.Instance().NewConfirmationPopup(confirmationData,
            () => { OnRejectFriendConfirmed(friend); }, null, // what to do when confirm/decline is pressed
            friend.UserName); // parameters for the text
    }

    private void OnRejectFriendConfirmed(Friend friend)
    {
        // Optimistically remove from UI.
        OnFriendRequestRejected(friend);

        // No completion callback is passed, so the row's reset does not wait on the server.
        Singleton<FriendManager>.Instance.RejectFriendRequest(
            friend.UserID,
            null,
            friend.UserLevel);
    }

    private void OnFriendRequestAccepted(Friend friend)
    {
        m_ScrollBox.Remove<FriendDataSource>(match => match.Friend.UserID == friend.UserID);
    }

    private void OnFriendRequestRejected(Friend friend)
    {
        SwitchItemFromRequestToSearch(friend);
    }

    private void OnAllFriendRequestsRejected(Friend[] friends)
    {
        for (int i = 0; i < friends.Length; i++)
        {
            SwitchItemFromRequestToSearch(friends[i]);
        }
    }

    private void SwitchItemFromRequestToSearch(Friend friend)
    {
        // Only rows still in request state are replaced. Each is replaced at the same index by a
        // new search-state row, which keeps its position; missing rows are ignored.
        int itemIndex = m_ScrollBox.FindIndex<FriendDataSource>(match => match.Friend.UserID == friend.UserID);
        if (itemIndex >= 0)
        {
            FriendDataSource oldDataSource = m_ScrollBox.GetData<FriendDataSource>(itemIndex);
            if (oldDataSource.ObjectState == FriendDataSource.State.FriendRequest)
            {
                m_ScrollBox.RemoveAt(itemIndex);
                FriendDataSource dataSource = new FriendDataSource(friend, FriendDataSource.State.Search);
                dataSource.OnSendFriendRequestButtonClicked = OnSendRequestButtonClicked;
                m_ScrollBox.Insert<FriendDataSource>(itemIndex, dataSource, m_FriendPrefab, false);
            }
        }
    }
}
