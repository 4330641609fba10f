using System;
using UnityEngine;
using UnityEngine.UI;

// PlayerAvatar's fields (the methods are in PlayerAvatar.cs).
public partial class PlayerAvatar
{
    [SerializeField]
    private SpriteSwapper m_AvatarSprite;
    // The VIP frame, large or small by the tier's benefit.
    [SerializeField]
    private SpriteSwapper m_FrameLarge;
    [SerializeField]
    private SpriteSwapper m_FrameSmall;
    [SerializeField]
    private GameObject m_Outline;
    [SerializeField]
    private GameObject m_LevelContainer;
    [SerializeField]
    private Text m_LevelText;
    [SerializeField]
    private Button m_Button;
    // The button's press effect, found on the button.
    private UIButtonBloop m_Bloop;

    // Shows the local player (and follows their avatar and VIP tier changes).
    private bool m_IsLocalUser;
    private Action m_OnClickCallback;
}
