/*
 * Holds the data for one row of a friend list: the friend, the row's mode from State, optional
 * request details, a newness flag and one button callback per action, each given the Friend. The
 * constructor fixes Friend and ObjectState. Callers set the other properties afterward.
 */
using System;

public class FriendDataSource : ScrollBox2DataSource
{
  public enum State
  {
    Friend,
    Search,
    FriendRequest,
    HeroRequest
  }

  public FriendDataSource(Friend friend, State state)
  {
    Friend = friend;
    ObjectState = state;
  }

  public Friend Friend { get; private set; }

  public State ObjectState { get; private set; }

  public RequestedUnit RequestedUnit { get; set; }

  public FriendRequest FriendRequest { get; set; }

  public bool IsNew { get; set; }

  public Action<Friend> OnSendCoinButtonClicked { get; set; }

  public Action<Friend> OnCollectCoinButtonClicked { get; set; }

  public Action<Friend> OnSendFriendRequestButtonClicked { get; set; }

  public Action<Friend> OnAcceptFriendRequestButtonClicked { get; set; }

  public Action<Friend> OnRejectFriendRequestButtonClicked { get; set; }

  public Action<Friend> OnSendRequestedUnitButtonClicked { get; set; }

  public Action<Friend> OnAvatarButtonClicked { get; set; }

  /// <summary>
  /// The scroll box calls this to decide which list item type renders this entry.
  /// </summary>
  public Type ListItemType()
  {
    return typeof(listItem_UserFriend);
  }
}
