/*
 * Keeps client-side caches for unit sharing and borrowing: borrowed-unit records per borrow type
 * and user type, shared units per user id, and unit requests per user type keyed by requesting
 * user id. Public fetch, request and share methods send a ServerManager message, and in its
 * callback merge the response into these caches through the Handle and Update helpers before
 * calling onComplete. The cached queries then read the dictionaries without contacting the server.
 * Local shares are written into m_SharedUnits before the server replies and raise OnUnitShared or
 * OnUnitsBatchShared. Each response handler raises MaxSharedUnits to the larger of its value and
 * the reported limit, and friend removal and level changes arrive through static events hooked in
 * Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public partial class UnitBorrowingManager : Singleton<UnitBorrowingManager>
{
  /// <summary>
  /// Raised by AddSharedUnitToLocalUnits once a single unit is placed in the local cache, before
  /// the server confirms the share. It is not raised when that unit was already shared to the same
  /// user type.
  /// </summary>
  public static event Action<BorrowedUnitData.UserType, SharedUnit> OnUnitShared;

  /// <summary>
  /// Raised by BatchShareUnits with the caller's array after the local entries for that user type
  /// have been replaced, before the server request is sent.
  /// </summary>
  public static event Action<BorrowedUnitData.UserType, BatchSharedUnit[]> OnUnitsBatchShared;

  /// <summary>
  /// Creates an empty list for every pairing of a non-None BorrowType with a non-None UserType, and
  /// a request dictionary for each non-None UserType, so indexer lookups with real types find an
  /// entry. None keys are never added, so indexing with None would throw KeyNotFoundException; the
  /// public lookups test for None first for that reason.
  /// </summary>
  private
  UnitBorrowingManager()
  {
    m_BorrowedUnitData = new Dictionary<BorrowedUnitData.BorrowType, Dictionary<BorrowedUnitData.UserType, List<BorrowedUnitData>>>();
    m_SharedUnits = new Dictionary<int, List<SharedUnit>>();
    m_RequestedUnits = new Dictionary<BorrowedUnitData.UserType, Dictionary<int, RequestedUnit>>();
    Array borrowTypes = Enum.GetValues(typeof(BorrowedUnitData.BorrowType));
    Array userTypes = Enum.GetValues(typeof(BorrowedUnitData.UserType));
    for (int i = 0; i < borrowTypes.Length; i++)
    {
      BorrowedUnitData.BorrowType borrowType = (BorrowedUnitData.BorrowType)borrowTypes.GetValue(i);
      if (borrowType != BorrowedUnitData.BorrowType.None)
      {
        m_BorrowedUnitData[borrowType] = new Dictionary<BorrowedUnitData.UserType, List<BorrowedUnitData>>();
        for (int j = 0; j < userTypes.Length; j++)
        {
          BorrowedUnitData.UserType userType = (BorrowedUnitData.UserType)userTypes.GetValue(j);
          if (userType != BorrowedUnitData.UserType.None)
          {
            m_BorrowedUnitData[borrowType][userType] = new List<BorrowedUnitData>();
            m_RequestedUnits[userType] = new Dictionary<int, RequestedUnit>();
          }
        }
      }
    }
  }

  /// <summary>
  /// Hooks static events from FriendManager and LevelManager. OnDestroy removes the same handlers
  /// so the static events stop calling a destroyed instance.
  /// </summary>
  private void
  Awake()
  {
    FriendManager.OnFriendRemoved += OnFriendRemoved;
    LevelManager.OnLevelUpdate += OnUserLevelUpdated;
  }

  protected override void
  OnDestroy()
  {
    FriendManager.OnFriendRemoved -= OnFriendRemoved;
    LevelManager.OnLevelUpdate -= OnUserLevelUpdated;
    base.OnDestroy();
  }

  /// <summary>
  /// The None check has to come before the indexer, because None keys are absent from the map. The
  /// result is a copy made by ToArray, so callers cannot change the cache through it.
  /// </summary>
  public bool
  TryGetBorrowedUnitData(BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType, out BorrowedUnitData[] borrowedUnitData)
  {
    borrowedUnitData = null;
    if (borrowType == BorrowedUnitData.BorrowType.None || userType == BorrowedUnitData.UserType.None)
    {
      return false;
    }
    List<BorrowedUnitData> borrowedUnits = m_BorrowedUnitData[borrowType][userType];
    if (borrowedUnits == null)
    {
      return false;
    }
    borrowedUnitData = borrowedUnits.ToArray();
    return true;
  }

  /// <summary>
  /// Linear search by BorrowedUserID through the copied array. When no entry matches, the out value
  /// stays null, so callers should test the value and not rely on the return value alone.
  /// </summary>
  public bool
  TryGetBorrowedUnitData(int userID, BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType, out BorrowedUnitData borrowedUnitData)
  {
    borrowedUnitData = null;
    BorrowedUnitData[] borrowedUnits = null;
    if (!TryGetBorrowedUnitData(borrowType, userType, out borrowedUnits))
    {
      return false;
    }
    for (int i = 0; i < borrowedUnits.Length; i++)
    {
      if (borrowedUnits[i].BorrowedUserID == userID)
      {
        borrowedUnitData = borrowedUnits[i];
        return true;
      }
    }
    return true;
  }

  public SharedUnit[]
  GetCachedGuildSharedUnits(CharacterRestriction restriction)
  {
    return GetCachedSharedUnits(BorrowedUnitData.UserType.Guildmate, restriction);
  }

  /// <summary>
  /// Reads the local cache, which already holds shares that are still waiting for server
  /// confirmation, so a pending share counts as shared.
  /// </summary>
  public bool
  IsLocalUnitShared(BorrowedUnitData.UserType userType, int unitID)
  {
    SharedUnit[] cachedLocalUserSharedUnits = GetCachedLocalUserSharedUnits(userType);
    for (int i = 0; i < cachedLocalUserSharedUnits.Length; i++)
    {
      if (cachedLocalUserSharedUnits[i].UserType == userType && cachedLocalUserSharedUnits[i].UnitID == unitID)
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Sharing opens at or above the level that GSLevelUnlock gives for this feature.
  /// OnUserLevelUpdated uses the same lookup but tests for equality to trigger the first automatic
  /// share.
  /// </summary>
  public bool
  IsUnitSharingUnlocked()
  {
    int unlockLevel = GSLevelUnlock.ByFeature("hero sharing");
    return BlitzHelper.currentUser.GetLevel() >= unlockLevel;
  }

  public SharedUnit[]
  GetCachedFriendSharedUnits(CharacterRestriction restriction)
  {
    return GetCachedSharedUnits(BorrowedUnitData.UserType.Friend, restriction);
  }

  public SharedUnit[]
  GetCachedSharedUnits(BorrowedUnitData.UserType userType, CharacterRestriction restriction)
  {
    return GetCachedSharedUnits(userType, restriction, null);
  }

  /// <summary>
  /// Returns at most one unit per cached user: the entry with the highest displayPower among that
  /// user's entries of the given type that pass the restriction. The local user, null entries and
  /// UnitID of 0 or below are skipped. bestPower starts at 0 and the test is strict greater-than,
  /// so a unit with displayPower 0 or less is never picked, and on a tie the earlier entry wins.
  /// Example: a user with units of power 120, 300 and 300 yields the first 300 unit. Results follow
  /// dictionary enumeration order, not power.
  /// </summary>
  public SharedUnit[]
  GetCachedSharedUnits(BorrowedUnitData.UserType userType, CharacterRestriction restriction, IEnumerable<int> ignoreUserIDs)
  {
    List<SharedUnit> bestUnits = new List<SharedUnit>();
    // Ignored ids are compared with the dictionary keys, which are user ids. A null sequence
    // ignores nobody.
    HashSet<int> ignoredUsers = ((ignoreUserIDs == null) ? new HashSet<int>() : new HashSet<int>(ignoreUserIDs));
    int localUserID = BlitzHelper.currentUser.ID;
    foreach (KeyValuePair<int, List<SharedUnit>> sharedUnit in m_SharedUnits)
    {
      if (!ignoredUsers.Contains(sharedUnit.Key))
      {
        SharedUnit bestUnit = null;
        float bestPower = 0f;
        for (int i = 0; i < sharedUnit.Value.Count; i++)
        {
          if (sharedUnit.Value[i] != null && sharedUnit.Value[i].UserID != localUserID && sharedUnit.Value[i].UserType == userType && sharedUnit.Value[i].UnitID > 0)
          {
            Character character = sharedUnit.Value[i].ToCharacter();
            if (restriction == null || !restriction.IsCharacterRestricted(character))
            {
              float displayPower = character.displayPower;
              if (displayPower > bestPower)
              {
                bestPower = displayPower;
                bestUnit = sharedUnit.Value[i];
              }
            }
          }
        }
        if (bestUnit != null)
        {
          bestUnits.Add(bestUnit);
        }
      }
    }
    return bestUnits.ToArray();
  }

  /// <summary>
  /// Gives a new array of the local user's non-null entries of the type with UnitID above 0. When
  /// the local user has no cache entry yet, it gives an empty array. Most of the local-share
  /// helpers below build on this method.
  /// </summary>
  public SharedUnit[]
  GetCachedLocalUserSharedUnits(BorrowedUnitData.UserType userType)
  {
    List<SharedUnit> localUnits = null;
    if (!m_SharedUnits.TryGetValue(BlitzHelper.currentUser.ID, out localUnits))
    {
      return new SharedUnit[0];
    }
    return localUnits.FindAll((SharedUnit match) => match != null && match.UserType == userType && match.UnitID > 0).ToArray();
  }

  /// <summary>
  /// Walks unitIDs in the outer loop, so ids come out in the order their first matching unit is
  /// found. The local user is not excluded.
  /// </summary>
  public int[]
  GetSharedUserIDs(BorrowedUnitData.UserType userType, IEnumerable<int> unitIDs)
  {
    List<int> userIDs = new List<int>();
    foreach (int unitID in unitIDs)
    {
      foreach (KeyValuePair<int, List<SharedUnit>> sharedUnit in m_SharedUnits)
      {
        for (int i = 0; i < sharedUnit.Value.Count; i++)
        {
          // Each user id is added once even if it shares several of the given units. userIDs.Contains
          // makes this quadratic in the number of results.
          if (sharedUnit.Value[i].UserType == userType && sharedUnit.Value[i].UnitID == unitID && !userIDs.Contains(sharedUnit.Value[i].UserID))
          {
            userIDs.Add(sharedUnit.Value[i].UserID);
          }
        }
      }
    }
    return userIDs.ToArray();
  }

  /// <summary>
  /// Returns the key of the first cached user whose list holds the unit for that type, or 0 when
  /// none does. If several users match, dictionary enumeration order decides which key is returned.
  /// </summary>
  public int
  GetUserIdFromSharedUnitID(BorrowedUnitData.UserType userType, int unitID)
  {
    foreach (KeyValuePair<int, List<SharedUnit>> userUnits in m_SharedUnits)
    {
      if (userUnits.Value == null || userUnits.Value.Count == 0)
      {
        continue;
      }
      for (int i = 0; i < userUnits.Value.Count; i++)
      {
        if (userUnits.Value[i].UserType == userType && userUnits.Value[i].UnitID == unitID)
        {
          return userUnits.Key;
        }
      }
    }
    return 0;
  }

  /// <summary>
  /// Same scan as IsLocalUnitShared, but it also hands back the matching cached entry.
  /// </summary>
  public bool
  TryGetLocalUserSharedUnit(BorrowedUnitData.UserType userType, int unitID, out SharedUnit sharedUnit)
  {
    sharedUnit = null;
    SharedUnit[] cachedLocalUserSharedUnits = GetCachedLocalUserSharedUnits(userType);
    for (int i = 0; i < cachedLocalUserSharedUnits.Length; i++)
    {
      if (cachedLocalUserSharedUnits[i].UnitID == unitID)
      {
        sharedUnit = cachedLocalUserSharedUnits[i];
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Builds a new dictionary holding only the requests stamped after TowerManager's last tower
  /// reset. Older requests stay in m_RequestedUnits but are hidden, and because the result is a
  /// copy, callers who change it leave the cache untouched. Returns false only when the user type
  /// has no dictionary, for example None.
  /// </summary>
  public bool
  TryGetRequestedUnits(BorrowedUnitData.UserType userType, out Dictionary<int, RequestedUnit> requestedUnits)
  {
    Dictionary<int, RequestedUnit> cachedRequests = null;
    if (!m_RequestedUnits.TryGetValue(userType, out cachedRequests))
    {
      requestedUnits = null;
      return false;
    }
    Dictionary<int, RequestedUnit> recentRequests = new Dictionary<int, RequestedUnit>();
    foreach (KeyValuePair<int, RequestedUnit> request in cachedRequests)
    {
      if (request.Value.RequestedTimestamp > Singleton<TowerManager>.Instance.LastTowerResetTimeStamp)
      {
        recentRequests.Add(request.Key, request.Value);
      }
    }
    requestedUnits = recentRequests;
    return true;
  }

  /// <summary>
  /// The local user can never lend to themselves. For anyone else, borrowing is allowed unless the
  /// cached record for that lender is still inside the cooldown from GSUnitBorrowData. Example:
  /// with a 24-hour cooldown and a borrow stamped 10:00, the same lender is allowed again from
  /// 10:00 the next day by DB time. With no record for the lender, borrowing is allowed.
  /// </summary>
  public bool
  CanBorrowUnitFromUser(int userID, BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType)
  {
    if (userID == BlitzHelper.currentUser.ID)
    {
      return false;
    }
    BorrowedUnitData[] borrowedUnits = null;
    TryGetBorrowedUnitData(borrowType, userType, out borrowedUnits);
    DateTime currentDBDateTime = DBTimeHelper.GetCurrentDBDateTime();
    TimeSpan cooldownAsTimeSpan = GSUnitBorrowData.GetCooldownAsTimeSpan(borrowType, userType);
    // A BorrowType or UserType of None leaves borrowedUnits null, so callers must pass real types.
    for (int i = 0; i < borrowedUnits.Length; i++)
    {
      if (borrowedUnits[i].BorrowedUserID == userID)
      {
        return currentDBDateTime >= borrowedUnits[i].BorrowedTimestamp + cooldownAsTimeSpan;
      }
    }
    return true;
  }

  public void
  GetFriendsBorrowedUnitData(BorrowedUnitData.BorrowType borrowType, Action<BorrowedUnitData[]> onComplete)
  {
    GetBorrowedUnitData(borrowType, BorrowedUnitData.UserType.Friend, onComplete);
  }

  public void
  GetGuildmatesBorrowedUnitData(BorrowedUnitData.BorrowType borrowType, Action<BorrowedUnitData[]> onComplete)
  {
    GetBorrowedUnitData(borrowType, BorrowedUnitData.UserType.Guildmate, onComplete);
  }

  public void
  BatchShareUnitsToFriends(BatchSharedUnit[] units, Action onComplete)
  {
    BatchShareUnits(BorrowedUnitData.UserType.Friend, units, onComplete);
  }

  public void
  BatchShareUnitsToGuild(BatchSharedUnit[] units, Action onComplete)
  {
    BatchShareUnits(BorrowedUnitData.UserType.Guildmate, units, onComplete);
  }

  /// <summary>
  /// Fetches guild shares, merges them into m_SharedUnits, then answers from the merged cache with
  /// the best unit per guildmate. onComplete still runs when the response carried no shared units,
  /// and then gets whatever was already cached.
  /// </summary>
  public void
  GetGuildSharedUnits(CharacterRestriction restriction, Action<SharedUnit[]> onComplete)
  {
    ServerManager.Instance.SendMSG_GetGuildSharedUnits(delegate(ServerObjects.ServerObj_Response response)
    {
      HandleGetSharedUnitsResponse(BorrowedUnitData.UserType.Guildmate, response);
      SharedUnit[] sharedUnits = GetCachedSharedUnits(BorrowedUnitData.UserType.Guildmate, restriction);
      if (onComplete != null)
      {
        onComplete(sharedUnits);
      }
    });
  }

  /// <summary>
  /// Same flow as the guild fetch, but shared-unit alerts are marked dirty after onComplete has
  /// run.
  /// </summary>
  public void
  GetFriendSharedUnits(CharacterRestriction restriction, Action<SharedUnit[]> onComplete)
  {
    ServerManager.Instance.SendMSG_GetFriendSharedUnits(delegate(ServerObjects.ServerObj_Response response)
    {
      HandleGetSharedUnitsResponse(BorrowedUnitData.UserType.Friend, response);
      SharedUnit[] sharedUnits = GetCachedSharedUnits(BorrowedUnitData.UserType.Friend, restriction);
      if (onComplete != null)
      {
        onComplete(sharedUnits);
      }
      AlertManager.SetDirtySharedUnitNotifications();
    });
  }

  /// <summary>
  /// HandleRequestedUnitsResponse merges the reply and also recomputes the friend request alerts.
  /// </summary>
  public void
  GetGuildRequestedUnits(Action<Dictionary<int, RequestedUnit>> onComplete)
  {
    ServerManager.Instance.SendMSG_GetGuildRequestedUnits(delegate(ServerObjects.ServerObj_Response response)
    {
      HandleRequestedUnitsResponse(response, BorrowedUnitData.UserType.Guildmate, onComplete);
    });
  }

  public void
  GetFriendRequestedUnits(Action<Dictionary<int, RequestedUnit>> onComplete)
  {
    ServerManager.Instance.SendMSG_GetFriendRequestedUnits(delegate(ServerObjects.ServerObj_Response response)
    {
      HandleRequestedUnitsResponse(response, BorrowedUnitData.UserType.Friend, onComplete);
    });
  }

  /// <summary>
  /// When the server answers, the local user's own request is written into the cache from the
  /// restriction whether or not the call succeeded, and then onComplete runs. Analytics are sent
  /// only on success, with the current tower floor.
  /// </summary>
  public void
  RequestUnit(BorrowedUnitData.UserType userType, CharacterRestriction restriction, Action onComplete)
  {
    ServerManager.Instance.SendMSG_RequestUnit(userType, restriction, delegate(ServerObjects.ServerObj_Response response)
    {
      int localUserID = BlitzHelper.currentUser.ID;
      m_RequestedUnits[userType][localUserID] = RequestedUnit.FromRestriction(restriction, localUserID, userType);
      if (onComplete != null)
      {
        onComplete();
      }
      if (response.success)
      {
        Singleton<AnalyticsManager>.Instance.OnSharedHeroRequest(Singleton<TowerManager>.Instance.CurrentFloorIndex, restriction.RestrictionID);
      }
    });
  }

  /// <summary>
  /// Needs both a share slot (a free one, or the oldest share to overwrite) and a fitting character
  /// not yet shared to the requester's user type. If either is missing, an error is logged and
  /// onComplete still runs. Otherwise the local cache and OnUnitShared are updated before the
  /// message goes out, and the reply only lifts MaxSharedUnits before onComplete.
  /// </summary>
  public void
  RespondToRequestedUnit(RequestedUnit unit, Action onComplete)
  {
    int firstAvailableShareSlot = GetFirstAvailableShareSlot(unit.UserType);
    if (firstAvailableShareSlot < 0)
    {
      Debug.LogErrorFormat("Error while trying to response to unit request for user {0}", unit.UserID);
      if (onComplete != null)
      {
        onComplete();
      }
    }
    else
    {
      Character characterForRequest = GetCharacterForRequest(unit);
      if (characterForRequest == null)
      {
        Debug.LogErrorFormat("User does have any available characters to share: {0}", unit.GetRestrictionString());
        if (onComplete != null)
        {
          onComplete();
        }
      }
      else
      {
        AddSharedUnitToLocalUnits(characterForRequest.unitID, unit.UserType, firstAvailableShareSlot);
        ServerManager.Instance.SendMSG_ShareUnit(characterForRequest.unitID, unit.UserType, firstAvailableShareSlot, delegate(ServerObjects.ServerObj_Response response)
        {
          HandleShareUnitResponse(response, characterForRequest.unitID, unit.UserType, firstAvailableShareSlot, onComplete);
          if (response.success)
          {
            Singleton<AnalyticsManager>.Instance.OnSharedHeroUpdate(characterForRequest.unitID, "requestreply");
          }
        });
      }
    }
  }

  /// <summary>
  /// Runs the same two checks as RespondToRequestedUnit without changing anything, so it can tell
  /// whether a reply is possible.
  /// </summary>
  public bool
  CanFulfillBorrowRequest(RequestedUnit unit)
  {
    int firstAvailableShareSlot = GetFirstAvailableShareSlot(unit.UserType);
    if (firstAvailableShareSlot < 0)
    {
      return false;
    }
    return GetCharacterForRequest(unit) != null;
  }

  public bool
  IsLocalUnitShared(int unitID, BorrowedUnitData.UserType userType)
  {
    foreach (SharedUnit sharedUnit in GetCachedLocalUserSharedUnits(userType))
    {
      if (sharedUnit.UnitID == unitID)
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Slot numbers are kept per user type, so one slot number can be in use under Friend and under
  /// Guildmate at the same time.
  /// </summary>
  public bool
  IsLocalSlotShared(int slot, BorrowedUnitData.UserType userType)
  {
    foreach (SharedUnit sharedUnit in GetCachedLocalUserSharedUnits(userType))
    {
      if (sharedUnit.Slot == slot)
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Compares the count of cached local entries for the type with MaxSharedUnits, so this is true
  /// while fewer entries than the limit exist.
  /// </summary>
  public bool
  LocalUserHasEmptyShareSlot(BorrowedUnitData.UserType userType)
  {
    SharedUnit[] cachedLocalUserSharedUnits = GetCachedLocalUserSharedUnits(userType);
    return cachedLocalUserSharedUnits.Length < MaxSharedUnits;
  }

  /// <summary>
  /// The server answer is merged into the borrowed data through UpdateBorrowedUnitDataFromServer
  /// before onComplete. The two Dev methods below follow the same pattern.
  /// </summary>
  public void
  RefreshBorrow(int borrowedUserID, BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType, Action onComplete)
  {
    ServerManager.Instance.SendMSG_RefreshBorrowedUnit(borrowedUserID, borrowType, userType, delegate(ServerObjects.ServerObj_Response response)
    {
      UpdateBorrowedUnitDataFromServer(response);
      if (onComplete != null)
      {
        onComplete();
      }
    });
  }

  public void
  DevResetBorrowedUnitTimestamp(BorrowedUnitData unitData, Action onComplete)
  {
    ServerManager.Instance.SendMSG_DevResetBorrowedUnitTimestamp(unitData, delegate(ServerObjects.ServerObj_Response response)
    {
      UpdateBorrowedUnitDataFromServer(response);
      if (onComplete != null)
      {
        onComplete();
      }
    });
  }

  public void
  DevBorrowUnit(SharedUnit sharedUnit, BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType, Action onComplete)
  {
    ServerManager.Instance.SendMSG_DevBorrowUnit(sharedUnit, borrowType, userType, delegate(ServerObjects.ServerObj_Response response)
    {
      UpdateBorrowedUnitDataFromServer(response);
      if (onComplete != null)
      {
        onComplete();
      }
    });
  }

  /// <summary>
  /// Below the limit, returns the lowest slot number that no local entry of the type uses. At or
  /// above the limit, returns the slot of the entry with the oldest ShareDateTime, so a new share
  /// replaces that entry. The result is -1 only when the limit is reached with no entries, that is
  /// when MaxSharedUnits is 0 or less.
  /// </summary>
  public int
  GetFirstAvailableShareSlot(BorrowedUnitData.UserType userType)
  {
    SharedUnit[] cachedLocalUserSharedUnits = GetCachedLocalUserSharedUnits(userType);
    int slot = -1;
    if (cachedLocalUserSharedUnits.Length < MaxSharedUnits)
    {
      int freeSlot = 0;
      for (int i = 0; i < cachedLocalUserSharedUnits.Length; i++)
      {
        if (cachedLocalUserSharedUnits[i].Slot == freeSlot)
        {
          // Setting i to -1 restarts the scan after each hit, because slots may be stored in any
          // order. Example with slots 1, 0, 2 and a limit of 4: 0 is found at index 1, then 1 at
          // index 0, then 2 at index 2; the final pass finds no 3, so 3 is returned. The work can
          // grow with the square of the entry count.
          i = -1;
          freeSlot++;
        }
      }
      slot = freeSlot;
    }
    else
    {
      // Strict less-than keeps the first of several equally old entries.
      DateTime oldestShareTime = DateTime.MaxValue;
      SharedUnit sharedUnit = null;
      for (int j = 0; j < cachedLocalUserSharedUnits.Length; j++)
      {
        if (cachedLocalUserSharedUnits[j].ShareDateTime < oldestShareTime)
        {
          oldestShareTime = cachedLocalUserSharedUnits[j].ShareDateTime;
          sharedUnit = cachedLocalUserSharedUnits[j];
        }
      }
      slot = ((sharedUnit != null) ? sharedUnit.Slot : (-1));
    }
    return slot;
  }

  /// <summary>
  /// Candidates are all of the local user's characters that pass the request's restriction, minus
  /// those already shared to the requester's user type, and the one with the highest displayPower
  /// is returned. Returns null when nothing is left. The in-place sort only touches the fresh list
  /// from GetCharactersWithRestriction, not the user's units.
  /// </summary>
  public Character
  GetCharacterForRequest(RequestedUnit unit)
  {
    SharedUnit[] localUserUnits = GetCachedLocalUserSharedUnits(unit.UserType);
    List<Character> candidates = GetCharactersWithRestriction(unit.GetRestriction());
    for (int i = 0; i < localUserUnits.Length; i++)
    {
      int sharedIndex = candidates.FindIndex((Character match) => match.unitID == localUserUnits[i].UnitID);
      if (sharedIndex != -1)
      {
        candidates.RemoveAt(sharedIndex);
      }
    }
    if (candidates.Count == 0)
    {
      return null;
    }
    candidates.Sort((Character x, Character y) => y.displayPower.CompareTo(x.displayPower));
    return candidates[0];
  }

  /// <summary>
  /// Clears the friend-request alerts for the user type. Then, for each current request, it stores
  /// the request timestamp in BlitzPlayerPrefs under a key built from its user type and user id.
  /// RequestedUnitIsSeen tests for equality, so a later request from the same user, with a new
  /// timestamp, counts as unseen again. Only requests made after the last tower reset are marked,
  /// because TryGetRequestedUnits filters the rest out.
  /// </summary>
  public void
  MarkRequestedUnitsSeen(BorrowedUnitData.UserType userType)
  {
    AlertManager.Unnotify((int)userType, AlertManager.AlertType.New, AlertManager.AlertCategory.HeroShareRequestFriend);
    AlertManager.Unnotify((int)userType, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.HeroShareRequestFriend);
    Dictionary<int, RequestedUnit> requestedUnits;
    if (!TryGetRequestedUnits(userType, out requestedUnits))
    {
      return;
    }
    foreach (KeyValuePair<int, RequestedUnit> request in requestedUnits)
    {
      string key = string.Format(REQUEST_SEEN_KEY_FORMAT, request.Value.UserType, request.Value.UserID);
      BlitzPlayerPrefs.SetInt(key, request.Value.RequestedTimestamp);
    }
  }

  /// <summary>
  /// A null restriction returns every unit of the current user.
  /// </summary>
  private List<Character>
  GetCharactersWithRestriction(CharacterRestriction restriction)
  {
    List<Character> characters = new List<Character>();
    foreach (KeyValuePair<int, Character> unit in BlitzHelper.currentUser.units)
    {
      if (restriction == null || !restriction.IsCharacterRestricted(unit.Value))
      {
        characters.Add(unit.Value);
      }
    }
    return characters;
  }

  /// <summary>
  /// For each affinity, takes the user's strongest character with that affinity and shares it to
  /// friends, with slots numbered 0, 1, 2 in affinity order; affinities with no characters are
  /// skipped. Unlike BatchShareUnits, it neither writes m_SharedUnits nor raises
  /// OnUnitsBatchShared, and it passes no callback, so the cache picks these shares up on a later
  /// shared-units fetch.
  /// </summary>
  private void
  DoInitialFriendShare(Action onComplete)
  {
    List<int> unitIDs = new List<int>();
    foreach (string affinity in GSCharacter.affinities)
    {
      CharacterRestriction restriction = CharacterRestriction.FromAffinity(affinity);
      List<Character> charactersWithRestriction = GetCharactersWithRestriction(restriction);
      if (charactersWithRestriction.Count != 0)
      {
        charactersWithRestriction.Sort((Character x, Character y) => y.displayPower.CompareTo(x.displayPower));
        unitIDs.Add(charactersWithRestriction[0].unitID);
      }
    }
    List<BatchSharedUnit> batchUnits = new List<BatchSharedUnit>();
    for (int j = 0; j < unitIDs.Count; j++)
    {
      int unitID = unitIDs[j];
      batchUnits.Add(new BatchSharedUnit(j, unitID));
    }
    ServerManager.Instance.SendMSG_BatchShareUnits(BorrowedUnitData.UserType.Friend, batchUnits.ToArray(), null);
  }

  /// <summary>
  /// Replaces rather than merges: every local entry of that user type, along with any null entry,
  /// is removed. One entry per given unit is then added with its slot, and OnUnitsBatchShared
  /// fires, all before the server replies. Analytics are sent for each unit only when the server
  /// reports success.
  /// </summary>
  private void
  BatchShareUnits(BorrowedUnitData.UserType userType, BatchSharedUnit[] units, Action onComplete)
  {
    List<SharedUnit> localUnits;
    if (!m_SharedUnits.TryGetValue(BlitzHelper.currentUser.ID, out localUnits))
    {
      localUnits = new List<SharedUnit>();
      m_SharedUnits.Add(BlitzHelper.currentUser.ID, localUnits);
    }
    localUnits.RemoveAll((SharedUnit match) => match == null || match.UserType == userType);
    for (int i = 0; i < units.Length; i++)
    {
      localUnits.Add(SharedUnit.FromLocalUnit(units[i].UnitID, userType, units[i].Slot));
    }
    if (OnUnitsBatchShared != null)
    {
      OnUnitsBatchShared(userType, units);
    }
    ServerManager.Instance.SendMSG_BatchShareUnits(userType, units, delegate(ServerObjects.ServerObj_Response response)
    {
      HandleBatchShareUnitsResponse(response, onComplete);
      if (response.success)
      {
        for (int j = 0; j < units.Length; j++)
        {
          Singleton<AnalyticsManager>.Instance.OnSharedHeroUpdate(units[j].UnitID, "manual");
        }
      }
    });
  }

  /// <summary>
  /// Does nothing when the unit is already shared to this user type, so no duplicate is added and
  /// no event is raised. Otherwise the entry holding the same slot for that type is dropped and the
  /// new one added. Example: with A in slot 0 and B in slot 1, adding C to slot 1 leaves A in slot
  /// 0 and C in slot 1.
  /// </summary>
  private void
  AddSharedUnitToLocalUnits(int unitID, BorrowedUnitData.UserType userType, int slot)
  {
    int localUserID = BlitzHelper.currentUser.ID;
    List<SharedUnit> localUnits = null;
    if (!m_SharedUnits.TryGetValue(localUserID, out localUnits))
    {
      localUnits = new List<SharedUnit>();
      m_SharedUnits.Add(localUserID, localUnits);
    }
    else
    {
      for (int i = 0; i < localUnits.Count; i++)
      {
        if (localUnits[i] != null && localUnits[i].UnitID == unitID && localUnits[i].UserType == userType)
        {
          return;
        }
      }
    }
    int slotIndex = localUnits.FindIndex((SharedUnit match) => match != null && match.UserType == userType && match.Slot == slot);
    if (slotIndex >= 0)
    {
      localUnits.RemoveAt(slotIndex);
    }
    SharedUnit sharedUnit = SharedUnit.FromLocalUnit(unitID, userType, slot);
    localUnits.Add(sharedUnit);
    if (OnUnitShared != null)
    {
      OnUnitShared(userType, sharedUnit);
    }
  }

  /// <summary>
  /// A missing payload hands onComplete an empty dictionary and skips the alert refresh. Each
  /// request is filed under its own UserType rather than the userType argument, keyed by requesting
  /// user id: known users are updated in place, new ones are added, and none are removed. The
  /// callback then gets the post-reset view for userType, and the friend alerts are recomputed.
  /// </summary>
  public void
  HandleRequestedUnitsResponse(ServerObjects.ServerObj_Response response, BorrowedUnitData.UserType userType, Action<Dictionary<int, RequestedUnit>> onComplete)
  {
    MaxSharedUnits = Mathf.Max(MaxSharedUnits, (response == null || response.unitBorrowing == null) ? 0 : response.unitBorrowing.maxSharedUnits);
    if (response == null || response.unitBorrowing == null || response.unitBorrowing.requestedUnits == null)
    {
      if (onComplete != null)
      {
        onComplete(new Dictionary<int, RequestedUnit>());
      }
      return;
    }
    foreach (RequestedUnit requestedUnit in response.unitBorrowing.requestedUnits)
    {
      RequestedUnit cachedRequest = null;
      Dictionary<int, RequestedUnit> userTypeRequests = m_RequestedUnits[requestedUnit.UserType];
      if (userTypeRequests.TryGetValue(requestedUnit.UserID, out cachedRequest))
      {
        cachedRequest.UpdateFromServer(requestedUnit);
      }
      else
      {
        userTypeRequests.Add(requestedUnit.UserID, requestedUnit);
      }
    }
    Dictionary<int, RequestedUnit> requestedUnits = null;
    TryGetRequestedUnits(userType, out requestedUnits);
    if (onComplete != null)
    {
      onComplete(requestedUnits);
    }
    UpdateNotifications();
  }

  /// <summary>
  /// Merges by the pair of UserType and Slot. For a known user, every cached entry that shares a
  /// returned unit's pair is updated in place, and returned units with no match are appended;
  /// cached entries missing from the response are kept. A user seen for the first time gets the
  /// server array as their list.
  /// </summary>
  private void
  HandleGetSharedUnitsResponse(BorrowedUnitData.UserType userType, ServerObjects.ServerObj_Response response)
  {
    MaxSharedUnits = Mathf.Max(MaxSharedUnits, (response == null || response.unitBorrowing == null) ? 0 : response.unitBorrowing.maxSharedUnits);
    if (response == null || response.unitBorrowing == null || response.unitBorrowing.sharedUnits == null)
    {
      return;
    }
    foreach (KeyValuePair<int, SharedUnit[]> userUnits in response.unitBorrowing.sharedUnits)
    {
      List<SharedUnit> cachedUnits = null;
      if (m_SharedUnits.TryGetValue(userUnits.Key, out cachedUnits))
      {
        for (int i = 0; i < userUnits.Value.Length; i++)
        {
          SharedUnit sharedUnit = userUnits.Value[i];
          if (sharedUnit == null)
          {
            continue;
          }
          bool matched = false;
          for (int j = 0; j < cachedUnits.Count; j++)
          {
            if (cachedUnits[j] != null && sharedUnit.UserType == cachedUnits[j].UserType && sharedUnit.Slot == cachedUnits[j].Slot)
            {
              cachedUnits[j].UpdateFromServer(sharedUnit);
              matched = true;
            }
          }
          if (!matched)
          {
            cachedUnits.Add(sharedUnit);
          }
        }
        cachedUnits.RemoveAll((SharedUnit match) => match == null);
      }
      else
      {
        // Users seen for the first time take the server array, with null entries removed.
        cachedUnits = new List<SharedUnit>(userUnits.Value);
        cachedUnits.RemoveAll((SharedUnit match) => match == null);
        m_SharedUnits.Add(userUnits.Key, cachedUnits);
      }
    }
  }

  /// <summary>
  /// On failure only onComplete runs. On success, MaxSharedUnits may rise first.
  /// </summary>
  private void
  HandleShareUnitResponse(ServerObjects.ServerObj_Response response, int unitID, BorrowedUnitData.UserType userType, int slot, Action onComplete)
  {
    if (response == null || !response.success)
    {
      if (onComplete != null)
      {
        onComplete();
      }
      return;
    }
    MaxSharedUnits = Mathf.Max(MaxSharedUnits, (response.unitBorrowing == null) ? 0 : response.unitBorrowing.maxSharedUnits);
    if (onComplete != null)
    {
      onComplete();
    }
  }

  /// <summary>
  /// Same handling as a single share, applied to a batch share reply.
  /// </summary>
  private void
  HandleBatchShareUnitsResponse(ServerObjects.ServerObj_Response response, Action onComplete)
  {
    if (response == null || !response.success)
    {
      if (onComplete != null)
      {
        onComplete();
      }
      return;
    }
    MaxSharedUnits = Mathf.Max(MaxSharedUnits, (response.unitBorrowing == null) ? 0 : response.unitBorrowing.maxSharedUnits);
    if (onComplete != null)
    {
      onComplete();
    }
  }

  /// <summary>
  /// None types call onComplete(null) at once without contacting the server. Otherwise the reply is
  /// merged, and the callback gets a copy of the full cached list for that pair, or an empty array
  /// when the request failed.
  /// </summary>
  private void
  GetBorrowedUnitData(BorrowedUnitData.BorrowType borrowType, BorrowedUnitData.UserType userType, Action<BorrowedUnitData[]> onComplete)
  {
    if (borrowType == BorrowedUnitData.BorrowType.None || userType == BorrowedUnitData.UserType.None)
    {
      if (onComplete != null)
      {
        onComplete(null);
      }
    }
    else
    {
      ServerManager.Instance.SendMSG_GetBorrowedUnitData(borrowType, userType, delegate(ServerObjects.ServerObj_Response response)
      {
        MaxSharedUnits = Mathf.Max(MaxSharedUnits, (response == null || response.unitBorrowing == null) ? 0 : response.unitBorrowing.maxSharedUnits);
        UpdateBorrowedUnitDataFromServer(response);
        BorrowedUnitData[] borrowedUnits = null;
        if (response != null && response.success)
        {
          if (!TryGetBorrowedUnitData(borrowType, userType, out borrowedUnits))
          {
            borrowedUnits = new BorrowedUnitData[0];
          }
        }
        else
        {
          borrowedUnits = new BorrowedUnitData[0];
        }
        if (onComplete != null)
        {
          onComplete(borrowedUnits);
        }
      });
    }
  }

  /// <summary>
  /// Each record goes to the list for its own TypeOfBorrow and TypeOfUser and is matched there by
  /// BorrowedUserID. The first match gets UpdateTimestamp; otherwise the record is appended, so
  /// this method never adds a second record for the same lender in one list.
  /// </summary>
  private void
  UpdateBorrowedUnitDataFromServer(ServerObjects.ServerObj_Response response)
  {
    if (response == null || response.unitBorrowing == null || response.unitBorrowing.borrowedUnitData == null)
    {
      return;
    }
    foreach (BorrowedUnitData borrowedUnitData in response.unitBorrowing.borrowedUnitData)
    {
      List<BorrowedUnitData> borrowedUnits = m_BorrowedUnitData[borrowedUnitData.TypeOfBorrow][borrowedUnitData.TypeOfUser];
      bool found = false;
      for (int j = 0; j < borrowedUnits.Count; j++)
      {
        if (borrowedUnitData.BorrowedUserID == borrowedUnits[j].BorrowedUserID)
        {
          borrowedUnits[j].UpdateTimestamp(borrowedUnitData);
          found = true;
          break;
        }
      }
      if (!found)
      {
        borrowedUnits.Add(borrowedUnitData);
      }
    }
  }

  /// <summary>
  /// Drops the friend's pending request and that user's whole shared-unit list, including entries
  /// under other user types, because m_SharedUnits is keyed by user id alone.
  /// </summary>
  private void
  OnFriendRemoved(Friend friend)
  {
    m_RequestedUnits[BorrowedUnitData.UserType.Friend].Remove(friend.UserID);
    m_SharedUnits.Remove(friend.UserID);
  }

  /// <summary>
  /// Uses equality, not at-least: the first friend share is sent when an update reports exactly the
  /// unlock level. Users already above that level are not shared for here.
  /// </summary>
  private void
  OnUserLevelUpdated(bool newLvl)
  {
    int unlockLevel = GSLevelUnlock.ByFeature("hero sharing");
    if (BlitzHelper.currentUser.GetLevel() == unlockLevel)
    {
      DoInitialFriendShare(null);
    }
  }

  /// <summary>
  /// Only friend requests feed this alert. New is raised when at least one post-reset request is
  /// unseen; ActionAvailable is cleared here but never set.
  /// </summary>
  private void
  UpdateNotifications()
  {
    BorrowedUnitData.UserType userType = BorrowedUnitData.UserType.Friend;
    AlertManager.Unnotify((int)userType, AlertManager.AlertType.New, AlertManager.AlertCategory.HeroShareRequestFriend);
    AlertManager.Unnotify((int)userType, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.HeroShareRequestFriend);
    int notificationCount = GetNotificationCount(userType);
    if (notificationCount > 0)
    {
      AlertManager.Notify((int)userType, AlertManager.AlertType.New, AlertManager.AlertCategory.HeroShareRequestFriend);
    }
  }

  private int
  GetNotificationCount(BorrowedUnitData.UserType userType)
  {
    int unseenCount = 0;
    Dictionary<int, RequestedUnit> requestedUnits;
    if (TryGetRequestedUnits(userType, out requestedUnits))
    {
      foreach (KeyValuePair<int, RequestedUnit> request in requestedUnits)
      {
        if (!RequestedUnitIsSeen(request.Value))
        {
          unseenCount++;
        }
      }
    }
    return unseenCount;
  }

  /// <summary>
  /// A missing key reads as 0, so any request with a nonzero timestamp starts out unseen.
  /// </summary>
  private bool
  RequestedUnitIsSeen(RequestedUnit requestedUnit)
  {
    string key = string.Format(REQUEST_SEEN_KEY_FORMAT, requestedUnit.UserType, requestedUnit.UserID);
    int seenTimestamp = BlitzPlayerPrefs.GetInt(key, 0);
    return seenTimestamp == requestedUnit.RequestedTimestamp;
  }
}
