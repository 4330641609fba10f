/*
 * Keeps a client-side cache of the player's friends and pending friend requests, merges server
 * responses into it, and drives the friend-related alert badges. Public actions update the cache
 * before they send a server message. The message's callback then applies any server data, runs the
 * caller's onComplete and reports analytics on success. The Handle methods merge response lists
 * into the two dictionaries in place. Most changes end in UpdateNotificationBadges, which
 * recomputes the badge counts from the cache and from per-user seen flags kept through
 * BlitzPlayerPrefs. Two session sets stop repeated friend requests and coin collections for the
 * life of this instance.
 */
using System;
using System.Collections.Generic;
using ServerObjects;

public partial class FriendManager : Singleton<FriendManager>
{
    /// <summary>
    /// These events are static, so handlers stay attached independently of the instance, and each
    /// is raised only after a null check. Some fire at the moment of the local change, before the
    /// server replies: coin collected or sent, request sent, and all coins collected or sent.
    /// Others fire inside server callbacks: removed, accepted and rejected.
    /// </summary>
    public static event Action<Friend> OnFriendRemoved;
    public static event Action<int> OnFriendRequestSent;
    public static event Action<Friend> OnFriendRequestAccepted;
    public static event Action<Friend> OnFriendRequestRejected;
    public static event Action<Friend[]> OnAllFriendRequestsRejected;
    public static event Action<Friend> OnFriendCoinCollected;
    public static event Action<Friend> OnFriendCoinSent;
    public static event Action OnAllFriendCoinsCollected;
    public static event Action OnAllFriendCoinsSent;
    public static event Action OnFriendsAcceptedSeen;

    /// <summary>
    /// Counts only accepted friends in the cache. Pending requests are held separately and are not
    /// included.
    /// </summary>
    public int FriendCount { get { return m_Friends.Count; } }

    /// <summary>
    /// Creates the four collections that every other member reads. Nothing here contacts the
    /// server, so the cache stays empty until GetFriends or GetFrienshipData runs. The two session
    /// sets live only in memory, so their contents last as long as this instance.
    /// </summary>
    private FriendManager()
    {
        m_Friends = new Dictionary<int, Friend>();
        m_Requests = new Dictionary<int, FriendRequest>();
        m_RequestsSentThisSession = new HashSet<int>();
        m_FriendCoinsCollectedThisSession = new HashSet<int>();
    }

    /// <summary>
    /// Returns the "buddy max friends" property plus the IntVariable of the highest MaxFriendCount
    /// VIP benefit for the current VIP points. With no benefit, the base is returned unchanged. For
    /// example, a base of 50 and a benefit of 10 give 60.
    /// </summary>
    public int GetMaxFriendCount()
    {
        int friendCount = GSProperties.ByIdAsInt("buddy max friends");
        GSVipBenefit vipBenefit = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.MaxFriendCount, VipManager.Instance.VipPoints);
        if (vipBenefit != null)
        {
            friendCount += vipBenefit.IntVariable;
        }

        return friendCount;
    }

    public bool TryGetFriend(int friendUserID, out Friend friend)
    {
        return m_Friends.TryGetValue(friendUserID, out friend);
    }

    /// <summary>
    /// Uses &gt;=, so the list also counts as full when the cache already holds more friends than
    /// the current limit, for example after the VIP bonus shrinks.
    /// </summary>
    public bool IsListFull()
    {
        return FriendCount >= GetMaxFriendCount();
    }

    /// <summary>
    /// True once SendFriendRequest has been called for this ID in this instance, whether or not the
    /// server accepted it.
    /// </summary>
    public bool HasSentRequestThisSession(int friendUserID)
    {
        return m_RequestsSentThisSession.Contains(friendUserID);
    }

    public bool IsRequestPending(int friendUserID)
    {
        return m_Requests.ContainsKey(friendUserID);
    }

    public bool IsUserFriend(int friendUserID)
    {
        return m_Friends.ContainsKey(friendUserID);
    }

    /// <summary>
    /// Returns a new array on each call. Changing the array does not touch the cache, but the
    /// Friend objects are the same references stored in it.
    /// </summary>
    public Friend[] GetCachedFriends()
    {
        return new List<Friend>(m_Friends.Values).ToArray();
    }

    public FriendRequest[] GetCachedRequests()
    {
        FriendRequest[] requests = new FriendRequest[m_Requests.Count];
        m_Requests.Values.CopyTo(requests, 0);
        return requests;
    }

    /// <summary>
    /// Walks every cached friend and counts those whose CanCollectFriendCoin is true.
    /// UpdateNotificationBadges uses this number for the FriendCoin badge.
    /// </summary>
    public int GetCollectableFriendCoinCount()
    {
        int count = 0;
        foreach (KeyValuePair<int, Friend> kvp in m_Friends)
        {
            if (kvp.Value.CanCollectFriendCoin())
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Does the same walk as GetCollectableFriendCoinCount, but counts friends whose
    /// CanSendFriendCoin is true.
    /// </summary>
    public int GetSendableFriendCountCount()
    {
        int count = 0;
        foreach (KeyValuePair<int, Friend> kvp in m_Friends)
        {
            if (kvp.Value.CanSendFriendCoin())
            {
                count++;
            }
        }

        return count;
    }

    public bool HasCollectedCoinThisSession(int friendUserID)
    {
        return m_FriendCoinsCollectedThisSession.Contains(friendUserID);
    }

    /// <summary>
    /// Stores 1 under a key built from the request prefix and each pending requester's ID, then
    /// recomputes badges so the FriendRequest New badge drops to zero. Requests that arrive later
    /// have no flag and count as unseen.
    /// </summary>
    public void MarkFriendRequestsSeen()
    {
        foreach (KeyValuePair<int, FriendRequest> kvp in m_Requests)
        {
            BlitzPlayerPrefs.SetInt(FRIEND_REQUEST_SEEN_KEY + kvp.Key, 1);
        }

        UpdateNotificationBadges();
    }

    /// <summary>
    /// Flags every current friend as seen, not only recently accepted ones. The FriendAccepted
    /// badge is therefore cleared before OnFriendsAcceptedSeen fires.
    /// </summary>
    public void MarkFriendsAcceptedSeen()
    {
        foreach (KeyValuePair<int, Friend> kvp in m_Friends)
        {
            BlitzPlayerPrefs.SetInt(FRIEND_ACCEPTED_SEEN_KEY + kvp.Key, 1);
        }

        UpdateNotificationBadges();

        if (OnFriendsAcceptedSeen != null)
        {
            OnFriendsAcceptedSeen();
        }
    }

    #region Server Messages
    /// <summary>
    /// Refreshes only the friend list. onComplete runs after HandleGetFriends has merged the
    /// response, even when the response is null and nothing changed.
    /// </summary>
    public void GetFriends(Action onComplete)
    {
        ServerManager.Instance.SendMSG_GetFriends((ServerObj_Response response) =>
            {
                HandleGetFriends(response);

                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }

    /// <summary>
    /// Passes one combined response through four handlers in this order, so
    /// recommendedFriendsCallback runs before onCompleteCallback. Each handler skips its part when
    /// its list is missing.
    /// </summary>
    public void GetFrienshipData(Action<Friend[]> recommendedFriendsCallback, Action onCompleteCallback)
    {
        ServerManager.Instance.SendMSG_GetFriendshipData((ServerObj_Response response) =>
            {
                HandleGetFriends(response);
                HandleGetFriendRequests(response);
                HandleGetRecommendedFriends(response, recommendedFriendsCallback);
                UnitBorrowingManager.Instance.HandleRequestedUnitsResponse(response, BorrowedUnitData.UserType.Friend, null);

                if (onCompleteCallback != null)
                {
                    onCompleteCallback();
                }
            });
    }

    /// <summary>
    /// Checks the session set first. Add returns false for a repeat ID, so a second collect in the
    /// same session only calls onComplete. The ID stays in the set even when it is not a cached
    /// friend, so later calls for it also return early.
    /// </summary>
    public void CollectFriendCoin(int friendUserID, Action onComplete)
    {
        if (!m_FriendCoinsCollectedThisSession.Add(friendUserID))
        {
            if (onComplete != null)
            {
                onComplete();
            }

            return;
        }

        Friend friend = null;
        if (!m_Friends.TryGetValue(friendUserID, out friend))
        {
            if (onComplete != null)
            {
                onComplete();
            }

            return;
        }

        // Local state and OnFriendCoinCollected change before the server replies. The callback
        // does not undo them when response.success is false.
        friend.SetCoinCollected();
        if (OnFriendCoinCollected != null)
        {
            OnFriendCoinCollected(friend);
        }

        ServerManager.Instance.SendMSG_CollectFriendCoin(friendUserID, (ServerObj_Response response) =>
            {
                // The response can carry friendsToRemove, so the cache may lose friends here
                // before the badges are recomputed.
                HandleRemoveFriendsResponse(response);
                UpdateNotificationBadges();

                if (onComplete != null)
                {
                    onComplete();
                }

                if (response.success)
                {
                    AnalyticsManager.Instance.OnFriendCoinExchanged("received", GetCollectableFriendCoinCount(), friendUserID);
                }
            });
    }

    /// <summary>
    /// Records which friends could still be collected, for analytics, then marks every friend as
    /// collected, including friends that were not collectable. The callback captures the recorded
    /// list and makes one analytics call per ID, but only if the server reports success.
    /// </summary>
    public void CollectAllFriendCoins(Action onComplete = null)
    {
        List<int> uncollectedFriendIDs = new List<int>();
        foreach (KeyValuePair<int, Friend> kvp in m_Friends)
        {
            if (kvp.Value.CanCollectFriendCoin())
            {
                uncollectedFriendIDs.Add(kvp.Value.UserID);
            }

            kvp.Value.SetCoinCollected();
        }

        if (OnAllFriendCoinsCollected != null)
        {
            OnAllFriendCoinsCollected();
        }

        ServerManager.Instance.SendMSG_CollectAllFriendCoins((ServerObj_Response response) =>
            {
                UpdateNotificationBadges();

                if (onComplete != null)
                {
                    onComplete();
                }

                if (response.success)
                {
                    foreach (int uncollectedFriendID in uncollectedFriendIDs)
                    {
                        // GetCollectableFriendCoinCount is evaluated at callback time, after the
                        // local marks, so it reports what remains rather than what was collected.
                        AnalyticsManager.Instance.OnFriendCoinExchanged("received", GetCollectableFriendCoinCount(), uncollectedFriendID);
                    }
                }
            });
    }

    /// <summary>
    /// Has no session check, unlike CollectFriendCoin. An unknown ID only runs onComplete.
    /// </summary>
    public void SendFriendCoin(int friendUserID, Action onComplete)
    {
        Friend friend = null;
        if (!m_Friends.TryGetValue(friendUserID, out friend))
        {
            if (onComplete != null)
            {
                onComplete();
            }

            return;
        }

        friend.SetCoinSent();
        if (OnFriendCoinSent != null)
        {
            OnFriendCoinSent(friend);
        }

        ServerManager.Instance.SendMSG_SendFriendCoin(friendUserID, (ServerObj_Response response) =>
            {
                HandleRemoveFriendsResponse(response);
                UpdateNotificationBadges();

                // On success the quest check runs before onComplete, so it has already run when
                // the caller's code continues. Analytics follow after onComplete.
                if (response.success)
                {
                    QuestManager.Instance.CheckForFriendCoinGoal();
                }

                if (onComplete != null)
                {
                    onComplete();
                }

                if (response.success)
                {
                    AnalyticsManager.Instance.OnFriendCoinExchanged("sent", GetCollectableFriendCoinCount(), friendUserID);
                }
            });
    }

    /// <summary>
    /// Works like CollectAllFriendCoins. It records the friends that could receive a coin, marks
    /// all friends as sent and fires OnAllFriendCoinsSent. On success the callback runs the quest
    /// check and makes one analytics call per recorded ID. This callback does not handle
    /// friendsToRemove.
    /// </summary>
    public void SendAllFriendCoins(Action onComplete = null)
    {
        List<int> unsentFriendIDs = new List<int>();
        foreach (KeyValuePair<int, Friend> kvp in m_Friends)
        {
            if (kvp.Value.CanSendFriendCoin())
            {
                unsentFriendIDs.Add(kvp.Value.UserID);
            }

            kvp.Value.SetCoinSent();
        }

        if (OnAllFriendCoinsSent != null)
        {
            OnAllFriendCoinsSent();
        }

        ServerManager.Instance.SendMSG_SendAllFriendCoins((ServerObj_Response response) =>
            {
                UpdateNotificationBadges();

                if (response.success)
                {
                    QuestManager.Instance.CheckForFriendCoinGoal();
                }

                if (onComplete != null)
                {
                    onComplete();
                }

                if (response.success)
                {
                    foreach (int unsentFriendID in unsentFriendIDs)
                    {
                        AnalyticsManager.Instance.OnFriendCoinExchanged("sent", GetCollectableFriendCoinCount(), unsentFriendID);
                    }
                }
            });
    }

    public void GetFriendRequests(Action onComplete)
    {
        ServerManager.Instance.SendMSG_GetFriendRequests((ServerObj_Response response) =>
            {
                HandleGetFriendRequests(response);

                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }

    /// <summary>
    /// Add on the session set blocks a second request to the same ID, and the entry is never
    /// removed. A failed send therefore cannot be retried through this method in the same session.
    /// OnFriendRequestSent fires before the server answers.
    /// </summary>
    public void SendFriendRequest(int friendUserID, Action onComplete, int friendLevel, string source)
    {
        if (!m_RequestsSentThisSession.Add(friendUserID))
        {
            if (onComplete != null)
            {
                onComplete();
            }

            return;
        }

        if (OnFriendRequestSent != null)
        {
            OnFriendRequestSent(friendUserID);
        }

        ServerManager.Instance.SendMSG_SendFriendRequest(friendUserID, (ServerObj_Response response) =>
            {
                if (response.success)
                {
                    // Quest and analytics updates happen only on success, and before onComplete.
                    QuestManager.Instance.CheckForFriendRequestGoal();
                    AnalyticsManager.Instance.OnFriendRequestSent(friendUserID, friendLevel, source);
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }

    /// <summary>
    /// Moves the request's Friend into the friend list and drops the request before the server
    /// answers. Badges are recomputed right after sending, so they show the accepted state
    /// immediately. Dictionary.Add throws if the ID is already a friend.
    /// HandleAcceptFriendRequestResponse later updates that same Friend object in place, so the
    /// cached entry picks up the server's data.
    /// </summary>
    public void AcceptFriendRequest(int friendUserID, Action onComplete, int friendLevel)
    {
        FriendRequest request = null;
        if (!m_Requests.TryGetValue(friendUserID, out request))
        {
            if (onComplete != null)
            {
                onComplete();
            }

            return;
        }

        m_Friends.Add(friendUserID, request.Friend);
        m_Requests.Remove(friendUserID);

        ServerManager.Instance.SendMSG_AcceptFriendRequest(friendUserID, (ServerObj_Response response) =>
            {
                HandleAcceptFriendRequestResponse(request, response);

                if (onComplete != null)
                {
                    onComplete();
                }

                if (response.success)
                {
                    AnalyticsManager.Instance.OnFriendRequestReplied(friendUserID, friendLevel, true);
                }
            });

        UpdateNotificationBadges();
    }

    /// <summary>
    /// Drops the request locally first. OnFriendRequestRejected and onComplete run in the callback
    /// whatever the result; only analytics depend on success.
    /// </summary>
    public void RejectFriendRequest(int friendUserID, Action onComplete, int friendLevel)
    {
        FriendRequest request = null;
        if (!m_Requests.TryGetValue(friendUserID, out request))
        {
            if (onComplete != null)
            {
                onComplete();
            }

            return;
        }

        m_Requests.Remove(friendUserID);

        ServerManager.Instance.SendMSG_RejectFriendRequest(friendUserID, (ServerObj_Response response) =>
            {
                if (OnFriendRequestRejected != null)
                {
                    OnFriendRequestRejected(request.Friend);
                }

                if (onComplete != null)
                {
                    onComplete();
                }

                if (response.success)
                {
                    AnalyticsManager.Instance.OnFriendRequestReplied(friendUserID, friendLevel, false);
                }
            });

        UpdateNotificationBadges();
    }

    public void RejectAllCurrentRequests(Action onComplete)
    {
        // Copies the requesters out before Clear so the callback can still report them. With no
        // pending requests, the message is still sent and the event is raised with an empty array.
        List<Friend> friends = new List<FriendRequest>(m_Requests.Values).ConvertAll((FriendRequest request) => { return request.Friend; });
        m_Requests.Clear();

        ServerManager.Instance.SendMSG_RejectAllFriendRequests((ServerObj_Response response) =>
            {
                if (OnAllFriendRequestsRejected != null)
                {
                    OnAllFriendRequestsRejected(friends.ToArray());
                }

                if (onComplete != null)
                {
                    onComplete();
                }

                if (response.success)
                {
                    foreach (Friend friend in friends)
                    {
                        // Takes the analytics level from each Friend's UserLevel, since a batch
                        // reject has no level supplied by the caller.
                        AnalyticsManager.Instance.OnFriendRequestReplied(friend.UserID, friend.UserLevel, false);
                    }
                }
            });

        UpdateNotificationBadges();
    }

    /// <summary>
    /// Removes the ID locally even if it is not cached. OnFriendRemoved fires in the callback only
    /// when a Friend was found, regardless of response.success. Badges are not recomputed here.
    /// </summary>
    public void RemoveFriend(int friendUserID, Action onComplete = null)
    {
        Friend friend = null;
        m_Friends.TryGetValue(friendUserID, out friend);
        m_Friends.Remove(friendUserID);

        ServerManager.Instance.SendMSG_RemoveFriend(friendUserID, (ServerObj_Response response) =>
            {
                if (friend != null && OnFriendRemoved != null)
                {
                    OnFriendRemoved(friend);
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }

    /// <summary>
    /// onComplete always receives an array: the search results on success, otherwise an empty one,
    /// so callers need no null check. The results are not merged into the cache.
    /// </summary>
    public void SearchFriends(int userID, string username, Action<Friend[]> onComplete)
    {
        ServerManager.Instance.SendMSG_SearchFriends(userID, username, (ServerObj_Response response) =>
            {
                if (response != null && response.success && response.friendSearchResults != null)
                {
                    if (onComplete != null)
                    {
                        onComplete(response.friendSearchResults.ToArray());
                    }
                }
                else
                {
                    if (onComplete != null)
                    {
                        onComplete(new Friend[0]);
                    }
                }
            });
    }

    /// <summary>
    /// Passes recommendations straight to onComplete and never stores them.
    /// </summary>
    public void GetRecommendedFriends(Action<Friend[]> onComplete)
    {
        ServerManager.Instance.SendMSG_GetRecommendedFriends((ServerObj_Response response) =>
            {
                HandleGetRecommendedFriends(response, onComplete);
            });
    }
    #endregion

    /// <summary>
    /// Reads the flag written by MarkFriendsAcceptedSeen. A missing key yields the default 0 and
    /// counts as unseen; only the value 1 counts as seen.
    /// </summary>
    public bool HasSeenFriendAccepted(int userID)
    {
        return BlitzPlayerPrefs.GetInt(FRIEND_ACCEPTED_SEEN_KEY + userID, 0) == 1;
    }

    /// <summary>
    /// Reconciles the cache with the full friend list. Cached IDs absent from the response are
    /// removed, present ones are updated in place so references held elsewhere stay current, and
    /// new ones are added. Example: a cache of {1,2,3} and a response of {2,4} remove 1 and 3,
    /// update 2 and insert 4. A null list leaves the cache alone, while an empty list removes every
    /// friend.
    /// </summary>
    private void HandleGetFriends(ServerObj_Response response)
    {
        if (response == null || response.friends == null)
        {
            return;
        }

        List<int> allFriendIDs = response.friends.ConvertAll((Friend friend) => { return friend.UserID; });
        // Iterates over a copy of the keys, because removing entries from the dictionary while
        // enumerating it would throw.
        List<int> removedFriends = new List<int>(m_Friends.Keys);

        for (int i = 0; i < removedFriends.Count; i++)
        {
            if (!allFriendIDs.Contains(removedFriends[i]))
            {
                // Raises the event before the entry is removed, so handlers can still find the
                // friend through TryGetFriend.
                if (OnFriendRemoved != null)
                {
                    OnFriendRemoved(m_Friends[removedFriends[i]]);
                }

                m_Friends.Remove(removedFriends[i]);
            }
        }

        // If the response holds the same UserID twice, the first is added and the second updates
        // that entry.
        for (int i = 0; i < response.friends.Count; i++)
        {
            if (m_Friends.ContainsKey(response.friends[i].UserID))
            {
                m_Friends[response.friends[i].UserID].UpdateFromServer(response.friends[i]);
            }
            else
            {
                m_Friends.Add(response.friends[i].UserID, response.friends[i]);
            }
        }

        UpdateNotificationBadges();
    }

    /// <summary>
    /// Follows the same reconcile pattern as HandleGetFriends, keyed by each request's
    /// Friend.UserID, but dropped requests raise no event.
    /// </summary>
    private void HandleGetFriendRequests(ServerObj_Response response)
    {
        if (response == null || response.friendRequests == null)
        {
            return;
        }

        List<int> allFriendIDs = response.friendRequests.ConvertAll((FriendRequest request) => { return request.Friend.UserID; });
        List<int> removedFriends = new List<int>(m_Requests.Keys);

        for (int i = 0; i < removedFriends.Count; i++)
        {
            if (!allFriendIDs.Contains(removedFriends[i]))
            {
                m_Requests.Remove(removedFriends[i]);
            }
        }

        for (int i = 0; i < response.friendRequests.Count; i++)
        {
            if (m_Requests.ContainsKey(response.friendRequests[i].Friend.UserID))
            {
                m_Requests[response.friendRequests[i].Friend.UserID].UpdateFromServer(response.friendRequests[i]);
            }
            else
            {
                m_Requests.Add(response.friendRequests[i].Friend.UserID, response.friendRequests[i]);
            }
        }

        UpdateNotificationBadges();
    }

    /// <summary>
    /// Removes each listed ID that is cached and raises OnFriendRemoved after the removal. Unknown
    /// IDs are ignored. Badges are left to the caller, which recomputes them right after.
    /// </summary>
    private void HandleRemoveFriendsResponse(ServerObj_Response response)
    {
        if (response == null || response.friendsToRemove == null || response.friendsToRemove.Length == 0)
        {
            return;
        }

        for (int i = 0; i < response.friendsToRemove.Length; i++)
        {
            Friend friend = null;
            if (m_Friends.TryGetValue(response.friendsToRemove[i], out friend))
            {
                m_Friends.Remove(friend.UserID);
                if (OnFriendRemoved != null)
                {
                    OnFriendRemoved(friend);
                }
            }
        }
    }

    /// <summary>
    /// Only on success with a non-empty newFriendsList is the first entry applied to the request's
    /// Friend and OnFriendRequestAccepted raised. On failure, the friend added by
    /// AcceptFriendRequest stays in the cache.
    /// </summary>
    private void HandleAcceptFriendRequestResponse(FriendRequest request, ServerObj_Response response)
    {
        if (response == null || !response.success || response.newFriendsList == null || response.newFriendsList.Count == 0)
        {
            return;
        }

        request.Friend.UpdateFromServer(response.newFriendsList[0]);

        if (OnFriendRequestAccepted != null)
        {
            OnFriendRequestAccepted(request.Friend);
        }
    }

    private void HandleGetRecommendedFriends(ServerObj_Response response, Action<Friend[]> onComplete)
    {
        if (response != null && response.success && response.friendSearchResults != null)
        {
            if (onComplete != null)
            {
                onComplete(response.friendSearchResults.ToArray());
            }
        }
        else
        {
            if (onComplete != null)
            {
                onComplete(new Friend[0]);
            }
        }
    }

    /// <summary>
    /// Clears all six badge combinations across the three categories, then sets only those with a
    /// count above zero. These are New for unseen requests, ActionAvailable for collectable coins,
    /// and New for unseen accepted friends. Clearing first means a count that drops to zero leaves
    /// no stale badge.
    /// </summary>
    private void UpdateNotificationBadges()
    {
        AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New, AlertManager.AlertCategory.FriendRequest);
        AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.FriendRequest);
        AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New, AlertManager.AlertCategory.FriendCoin);
        AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.FriendCoin);
        AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New, AlertManager.AlertCategory.FriendAccepted);
        AlertManager.Unnotify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.FriendAccepted);

        int unseenFriendRequestCount = GetUnseenFriendRequestsCount();
        if (unseenFriendRequestCount > 0)
        {
            AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, unseenFriendRequestCount, AlertManager.AlertType.New, AlertManager.AlertCategory.FriendRequest);
        }

        int friendCoinCount = GetCollectableFriendCoinCount();
        if (friendCoinCount > 0)
        {
            AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, friendCoinCount, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.FriendCoin);
        }

        int unseenFriendAcceptedCount = GetUnseenFriendAcceptedCount();
        if (unseenFriendAcceptedCount > 0)
        {
            AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, unseenFriendAcceptedCount, AlertManager.AlertType.New, AlertManager.AlertCategory.FriendAccepted);
        }
    }

    /// <summary>
    /// Counts pending requests whose seen flag is not 1.
    /// </summary>
    private int GetUnseenFriendRequestsCount()
    {
        int count = 0;
        foreach (KeyValuePair<int, FriendRequest> kvp in m_Requests)
        {
            if (!HasSeenFriendRequest(kvp.Key))
            {
                count++;
            }
        }

        return count;
    }

    private bool HasSeenFriendRequest(int userID)
    {
        return BlitzPlayerPrefs.GetInt(FRIEND_REQUEST_SEEN_KEY + userID, 0) == 1;
    }

    /// <summary>
    /// Counts every cached friend without a seen flag. Friends added by GetFriends or
    /// AcceptFriendRequest therefore count until MarkFriendsAcceptedSeen runs.
    /// </summary>
    private int GetUnseenFriendAcceptedCount()
    {
        int count = 0;
        foreach (KeyValuePair<int, Friend> kvp in m_Friends)
        {
            if (!HasSeenFriendAccepted(kvp.Key))
            {
                count++;
            }
        }

        return count;
    }
}
