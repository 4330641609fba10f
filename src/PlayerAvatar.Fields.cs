using System;
using UnityEngine;
using UnityEngine.UI;

// The avatar's picture, VIP frames, outline, level text and button, whether it is the local
// player's, and what a click does.
public partial class PlayerAvatar
{
	public SpriteSwapper m_AvatarSprite;
	public SpriteSwapper m_FrameSmall;
	public SpriteSwapper m_FrameLarge;
	public GameObject m_Outline;
	public GameObject m_LevelContainer;
	public Text m_LevelText;
	public Button m_Button;

	private UIButtonBloop m_Bloop;
	private bool m_IsLocalUser;
	private Action m_OnClickCallback;
}
