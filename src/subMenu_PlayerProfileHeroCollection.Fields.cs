using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

// The profile's hero collection page: the player's name, the hero tiles with the hero each shows,
// the sort buttons, and the scroll view with its edge gradients.
public partial class subMenu_PlayerProfileHeroCollection
{
	public Text m_PlayerNameText;
	public GameObject m_HeroPrefab;
	public Transform m_HeroParent;
	public SortHeroesButton[] m_SortButtons;
	public ScrollRect m_ScrollRect;
	public GameObject m_TopGradient;
	public GameObject m_BottomGradient;

	private PlayerProfile m_Profile;
	private Dictionary<listItem_PlayerProfileCharacter, Character> m_Characters;
}
