/*
 * Keeps a friend-count text in step with FriendManager. It refreshes when enabled and after each
 * accepted request or removal, filling the friend count and the maximum into a format string read
 * from GSProperties. The handlers are added in OnEnable and removed in OnDisable, so a disabled
 * readout gets no updates.
 */
using UnityEngine;

public partial class FriendsReadout : MonoBehaviour
{
    private void OnEnable()
    {
        UpdateFriendCountReadout();
        FriendManager.OnFriendRequestAccepted += OnFriendRequestAccepted;
        FriendManager.OnFriendRemoved += OnFriendRemoved;
    }

    private void OnDisable()
    {
        FriendManager.OnFriendRequestAccepted -= OnFriendRequestAccepted;
        FriendManager.OnFriendRemoved -= OnFriendRemoved;
    }

    private void OnFriendRequestAccepted(Friend friend)
    {
        UpdateFriendCountReadout();
    }

    private void OnFriendRemoved(Friend friend)
    {
        UpdateFriendCountReadout();
    }

    private void UpdateFriendCountReadout()
    {
        int friendCount = FriendManager.Instance.FriendCount;
        int maxFriendCount = FriendManager.Instance.GetMaxFriendCount();
        string readoutFormat = GSProperties.ByIdAsString("friends_readout_format");
        // The format gets the count as {0} and the maximum as {1}; a format such as "{0}/{1}" with
        // 12 and 50 gives "12/50".
        m_FriendsText.text = string.Format(readoutFormat, friendCount, maxFriendCount);
    }
}
