/*
 * A popup menu for one friend with profile and remove buttons. Initialize stores both callbacks
 * and caches the RectTransform, so it must run before Setup. Setup places the menu over a given
 * parent and animates it open. When that animation ends, its screen rectangle is recorded, and
 * Update then closes the menu on any left click outside it. Each button passes the current friend
 * to its callback and closes the menu.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.UI;

public class FriendMenuWidget : MonoBehaviour
{
  [SerializeField]
  private Text m_NameText;
  [SerializeField]
  private Button m_ProfileButton;
  [SerializeField]
  private Button m_RemoveFriendButton;

  Action<Friend> m_ProfileButtonCallback = null;
  Action<Friend> m_RemoveFriendButtonCallback = null;

  RectTransform m_RectTransform = null;
  /// <summary>
  /// Stays null until the open animation completes, so outside clicks while opening are ignored.
  /// </summary>
  Rect? m_ScreenRect = null;
  Friend m_Friend = null;

// MonoBehaviour Methods
//-----------------------------------------------------------------------------
  void Awake()
  {
    m_ProfileButton.onClick.AddListener(OnProfileButtonClicked);
    m_RemoveFriendButton.onClick.AddListener(OnRemoveFriendButtonClicked);
  }

  void Update()
  {
    if (Input.GetMouseButtonDown(0) && m_ScreenRect.HasValue)
    {
      if (!m_ScreenRect.Value.Contains(Input.mousePosition))
      {
        ZoopAnimation.StartZoop(this.gameObject, false, null);
      }
    }
  }

// Initialize/Setup
//-----------------------------------------------------------------------------
  public void Initialize(Action<Friend> onProfileButtonClicked,
                         Action<Friend> onRemoveFriendButtonClicked)
  {
    m_ProfileButtonCallback = onProfileButtonClicked;
    m_RemoveFriendButtonCallback = onRemoveFriendButtonClicked;

    m_RectTransform = transform as RectTransform;
  }

  public void Setup(RectTransform parent, Friend friend)
  {
    m_Friend = friend;
    // Cleared so the previous rectangle isn't used while the new open animation runs.
    m_ScreenRect = null;
    m_NameText.text = m_Friend.UserName;

    var oldParent = m_RectTransform.parent;

    // Parenting locally and zeroing anchoredPosition puts the menu at the parent's anchor.
    // Reparenting back with worldPositionStays true keeps that screen position.
    m_RectTransform.SetParent(parent, false);
    m_RectTransform.anchoredPosition = Vector2.zero;
    m_RectTransform.SetParent(oldParent, true);

    // Restores unit scale after the world-preserving reparent may have changed it.
    m_RectTransform.localScale = Vector3.one;

    ZoopAnimation.StartZoop(this.gameObject, true, OnZoopComplete);
  }

  private void OnZoopComplete()
  {
    m_ScreenRect = Util.ScreenRectForRectTransform(m_RectTransform, null);
  }

// Callback
//-----------------------------------------------------------------------------
  private void OnProfileButtonClicked()
  {
    if (m_ProfileButtonCallback != null)
    {
      m_ProfileButtonCallback.Invoke(m_Friend);
    }
    
    ZoopAnimation.StartZoop(this.gameObject, false, null);
  }

  private void OnRemoveFriendButtonClicked()
  {
    if (m_RemoveFriendButtonCallback != null)
    {
      m_RemoveFriendButtonCallback.Invoke(m_Friend);
    }

    ZoopAnimation.StartZoop(this.gameObject, false, null);
  }
}
