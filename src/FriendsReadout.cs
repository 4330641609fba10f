using UnityEngine;
using UnityEngine.UI;

public class FriendsReadout : MonoBehaviour {
    private const int FRIEND_COIN_ITEM_ID = 24;

    [SerializeField] private Text m_FriendsText;
    
    /// <summary>
    /// Refreshes the text before subscribing, so a change in friends made while the component was
    /// disabled still shows as soon as it is enabled again.
    /// </summary>
    private void OnEnable() {
        UpdateFriendCountReadout();
        FriendManager.OnFriendRequestAccepted += OnFriendRequestAccepted;
        FriendManager.OnFriendRemoved += OnFriendRemoved;
    }

    /// <summary>
    /// Unsubscribes from the static events so that a disabled or destroyed readout is not called.
    /// </summary>
    private void OnDisable() {
        FriendManager.OnFriendRequestAccepted -= OnFriendRequestAccepted;
        FriendManager.OnFriendRemoved -= OnFriendRemoved;
    }

    private void OnFriendRequestAccepted(Friend friend) {
        UpdateFriendCountReadout();
    }

    private void OnFriendRemoved(Friend friend) {
        UpdateFriendCountReadout();
    }

    private void UpdateFriendCountReadout() {
        int friendCount = Singleton<FriendManager>.Instance.FriendCount;
        int maxFriends = Singleton<FriendManager>.Instance.GetMaxFriendCount();
        string stringFormat = GSProperties.ByIdAsString("friends_readout_format");
        // The friend count fills {0} and the maximum fills {1}; a format of "{0}/{1}" with 3
        // friends and a maximum of 10 shows "3/10".
        m_FriendsText.text = string.Format(stringFormat, friendCount, maxFriends);
    }
}
