/*
 * Friend search panel. The search button asks FriendManager for recommended friends when the input
 * is empty, or otherwise searches by the text. Results leave out existing friends and the current
 * user, then fill the scroll box with send-request rows, or with accept/reject rows for pending
 * requests. FriendManager events keep rows in step: accepted requests are removed, and rejected
 * ones turn back into search rows at the same position. Initialize wires the button, and Setup
 * gives the last search string a non-null start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class submenu_FriendSearch : submenu_FriendsBase
{
    [SerializeField]
    private InputField m_SearchInputField;

    [SerializeField]
    private Button m_SearchButton;

    [SerializeField]
    private GameObject m_RecommendedFriendsHeader;

    [SerializeField]
    private ScrollBox2 m_ScrollBox;

    [SerializeField]
    private GameObject m_FriendPrefab;

    [SerializeField]
    private GameObject m_NoSearchResultsContainer;

    private string m_LastSearchString;

    /// <summary>
    /// Handlers stay subscribed from Awake to OnDestroy, so events are handled even while the panel
    /// is inactive.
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

    public void Initialize()
    {
        m_SearchButton.onClick.AddListener(OnSearchButtonClicked);
        m_RecommendedFriendsHeader.SetActive(true);
    }

    public void Setup()
    {
        // Without this, an empty first search would differ from null and fetch recommendations.
        // Once it is set to empty, an empty first search is ignored.
        if (m_LastSearchString == null)
        {
            m_LastSearchString = string.Empty;
        }
    }

    public void RemoveFriendRequest(Friend friend)
    {
        m_ScrollBox.Remove<FriendDataSource>(match => match.Friend.UserID == friend.UserID);
    }

    private void OnSearchButtonClicked()
    {
        // Repeating the previous text does nothing, not even the click sound.
        if (m_LastSearchString == m_SearchInputField.text)
        {
            return;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        m_LastSearchString = m_SearchInputField.text;

        if (string.IsNullOrEmpty(m_SearchInputField.text))
        {
            FriendManager.Instance.GetRecommendedFriends(OnRecommendedFriendsReceived);
        }
        else
        {
            // Text that is not a number leaves userID at 0. For example, "abc" searches with ID 0
            // and the name text "abc".
            int userID = 0;
            int.TryParse(m_SearchInputField.text, out userID);
            FriendManager.Instance.SearchFriends(userID, m_SearchInputField.text, OnFriendSearchComplete);
        }
    }

    private void OnRequestFriendButtonClicked(Friend friend)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        FriendManager.Instance.SendFriendRequest(friend.UserID, null, friend.UserLevel, "friendsearch");
    }

    public void OnRecommendedFriendsReceived(Friend[] friends)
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
        List<FriendDataSource> friendDataSources = new List<FriendDataSource>();

        for (int index = 0; index < friends.Length; ++index)
        {
            // After this filtering, an empty list shows the no-results container.
            if (FriendManager.Instance.IsUserFriend(friends[index].UserID) || BlitzHelper.currentUser.ID == friends[index].UserID)
            {
                continue;
            }

            FriendDataSource dataSource = CreateDataSource(friends[index]);
            friendDataSources.Add(dataSource);
        }

        // The scroll box is fully replaced by the new results, not merged with them.
        m_ScrollBox.Clear();
        m_ScrollBox.AddItems<FriendDataSource>(friendDataSources, m_FriendPrefab);
        m_NoSearchResultsContainer.SetActive(friendDataSources.Count == 0);
    }

    private FriendDataSource CreateDataSource(Friend friend)
    {
        FriendDataSource dataSource = null;
        // A pending request gets accept and reject callbacks; any other user gets a send-request
        // callback.
        if (!FriendManager.Instance.IsRequestPending(friend.UserID))
        {
            dataSource = new FriendDataSource(friend, FriendDataSource.State.Search);
            dataSource.OnSendFriendRequestButtonClicked = OnSendRequestButtonClicked;
        }
        else
        {
            dataSource = new FriendDataSource(friend, FriendDataSource.State.FriendRequest);
            dataSource.OnAcceptFriendRequestButtonClicked = OnAcceptFriendRequestButtonClicked;
            dataSource.OnRejectFriendRequestButtonClicked = OnRejectFriendRequestButtonClicked;
        }

        return dataSource;
    }

    private void OnSendRequestButtonClicked(Friend friend)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        FriendManager.Instance.SendFriendRequest(friend.UserID, null, friend.UserLevel, "friendsearch");
    }

    private void OnAcceptFriendRequestButtonClicked(Friend friend)
    {
        // With a full friend list the accept click is ignored, without a sound.
        if (FriendManager.Instance.IsListFull())
        {
            return;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // The row is removed at once, and the success callback repeats the same removal by user
        // ID.
        OnFriendRequestAccepted(friend);
        FriendManager.Instance.AcceptFriendRequest(friend.UserID, () => OnFriendRequestAccepted(friend), friend.UserLevel);
    }

    private void OnRejectFriendRequestButtonClicked(Friend friend)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        var confirmationData = GSStaticData<GSConfirmationPopupData>.ByID("Friends_DeclineFriendConfirm");
        // The rejection only runs if the popup is confirmed. The friend's name goes to the popup.
        PopupManager.Instance().NewConfirmationPopup(confirmationData, () => OnRejectFriendConfirmed(friend), null, friend.UserName);
    }

    private void OnRejectFriendConfirmed(Friend friend)
    {
        // The row is turned back into a search row before the server call, without waiting for its
        // response.
        OnFriendRequestRejected(friend);
        FriendManager.Instance.RejectFriendRequest(friend.UserID, null, friend.UserLevel);
    }

    private void OnFriendRequestAccepted(Friend friend)
    {
        m_ScrollBox.Remove<FriendDataSource>(match => match.Friend.UserID == friend.UserID);
    }

    private void OnFriendRequestRejected(Friend friend)
    {
        SwitchItemFromRequestToSearch(friend);
    }

    /// <summary>
    /// Applies the same request-to-search swap to every friend passed in.
    /// </summary>
    private void OnAllFriendRequestsRejected(Friend[] friends)
    {
        for (int index = 0; index < friends.Length; ++index)
        {
            SwitchItemFromRequestToSearch(friends[index]);
        }
    }

    private void SwitchItemFromRequestToSearch(Friend friend)
    {
        // Only rows still in FriendRequest state are swapped. A search row, or a user not in the
        // list (index below 0), is left unchanged.
        int index = m_ScrollBox.FindIndex<FriendDataSource>(match => match.Friend.UserID == friend.UserID);
        if (index >= 0)
        {
            FriendDataSource friendRequestData = m_ScrollBox.GetData<FriendDataSource>(index);
            if (friendRequestData.ObjectState == FriendDataSource.State.FriendRequest)
            {
                m_ScrollBox.RemoveAt(index);

                FriendDataSource dataSource = new FriendDataSource(friend, FriendDataSource.State.Search);
                dataSource.OnSendFriendRequestButtonClicked = OnSendRequestButtonClicked;

                // Inserting at the same index keeps the row in its place in the list.
                m_ScrollBox.Insert<FriendDataSource>(index, dataSource, m_FriendPrefab);
            }
        }
    }
}
