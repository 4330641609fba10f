using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The edit-avatar page's scene references and state: the avatar tiles (one a hero) with the hero each
// stands for, the tile picked and its widget, and the scroll view with its edge gradients.
public partial class subMenu_EditAvatar
{
	[SerializeField] private GameObject m_AvatarPrefab;
	[SerializeField] private Transform m_AvatarsParent;
	[SerializeField] private listItem_SelectedAvatar m_SelectedAvatarWidget;
	[SerializeField] private ScrollRect m_ScrollRect;
	[SerializeField] private GameObject m_TopGradient;
	[SerializeField] private GameObject m_BottomGradient;

	private PlayerProfile m_Profile;
	private Dictionary<listItem_Avatar, Character> m_Avatars;
	private listItem_Avatar m_SelectedAvatar;
}
