/*
 * Shows a popup menu for one friend over a given element, with profile and remove buttons that
 * pass the friend to callbacks set in Initialize and then close the menu. Initialize must run
 * before Setup, which uses the cached RectTransform. Once the opening animation ends, the menu's
 * screen rectangle is stored so Update closes the menu on a left click outside it; Setup clears it
 * so clicks while opening are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public partial class FriendMenuWidget : MonoBehaviour
{   
    void Awake()
    {
        m_ProfileButton.onClick.AddListener(OnProfileButtonClicked);
        m_RemoveFriendButton.onClick.AddListener(OnRemoveFriendButtonClicked);
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (m_ScreenRect.HasValue)
            {
                if (!m_ScreenRect.Value.Contains(Input.mousePosition))
                {
                    ZoopAnimation.StartZoop(gameObject, false);
                }
            }
        }
    }

    public void Initialize(Action<Friend> onProfileButtonClicked, Action<Friend> onRemoveFriendButtonClicked)
    {
        m_ProfileButtonCallback = onProfileButtonClicked;
        m_RemoveFriendButtonCallback = onRemoveFriendButtonClicked;

        m_RectTransform = transform as RectTransform;
    }

    public void Setup(RectTransform parent, Friend friend)
    {
        m_Friend = friend;
        m_ScreenRect = null;

        m_NameText.text = m_Friend.UserName;

        // move menu to parent's position, keeping its original parent
        var oldParent = m_RectTransform.parent;
        // Zeroing the anchored position under the target, then reparenting with world position
        // kept, leaves the menu over the target in its own hierarchy.
        m_RectTransform.SetParent(parent, false);
        m_RectTransform.anchoredPosition = Vector2.zero;
        m_RectTransform.SetParent(oldParent, true);
        // Keeping world position while reparenting can change local scale, so it is reset.
        m_RectTransform.localScale = Vector3.one;

        ZoopAnimation.StartZoop(gameObject, true, OnZoopComplete);
    }

    private void OnZoopComplete()
    {
        m_ScreenRect = Core.Util.ScreenRectForRectTransform(m_RectTransform);
    }

    private void OnProfileButtonClicked()
    {
        if (m_ProfileButtonCallback != null)
            m_ProfileButtonCallback(m_Friend);

        ZoopAnimation.StartZoop(gameObject, false);
    }

    private void OnRemoveFriendButtonClicked()
    {
        if (m_RemoveFriendButtonCallback != null)
            m_RemoveFriendButtonCallback(m_Friend);

        ZoopAnimation.StartZoop(gameObject, false);
    }
}
