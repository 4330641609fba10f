using System.Collections.Generic;

// The friend lists that FriendManager keeps (friends and open requests by user ID), what was done
// this session, and the keys under which seen requests and acceptances are remembered.
public partial class FriendManager
{
	private static readonly string FRIEND_REQUEST_SEEN_KEY = "FRIEND_REQUEST_SEEN_KEY";
	private static readonly string FRIEND_ACCEPTED_SEEN_KEY = "FRIEND_ACCEPTED_SEEN_KEY";

	private Dictionary<int, Friend> m_Friends;
	private Dictionary<int, FriendRequest> m_Requests;
	private HashSet<int> m_RequestsSentThisSession;
	private HashSet<int> m_FriendCoinsCollectedThisSession;
}
