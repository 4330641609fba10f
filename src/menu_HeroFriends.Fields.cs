using UnityEngine;
using UnityEngine.UI;

// The hero friendship menu's scene references: the friendship skill shown and the list of heroes.
public partial class menu_HeroFriends
{
	public SpriteSwapper m_SkillImg;
	public Text m_TxtFriendSkillName;
	public Text m_TxtFriendSkillDesc;
	public ScrollBox friendList;
	public GameObject m_ListItemPrefab;
}
