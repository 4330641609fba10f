using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

// The hero grid: the scroll box of heroes and its filter by affinity, the heroes already placed,
// the new heroes window, and the collection environment loaded once a session.
public partial class menu_HeroGrid
{
	private static string s_SortAffinity = string.Empty;
	private static bool s_EnvironmentLoaded;
	private static BundleAssetHandle<GameObject> s_EnvironmentHandle;
	private static GameObject s_EnvironmentObject;

	private HashSet<int> m_InstantiatedClassIDs;
	private bool m_BackToVillage;

	public ScrollBox2 m_ScrollBox;
	public GameObject m_ItemPrefab;
	public Text m_TxtHeroCount;
	public SubMenu_NewHeroes m_NewHeroWindow;
	public GameObject m_TutorialGlow;
}
