using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The pets tab of the hero collection: the scroll box of the player's pets and its sorting, the
// selected pet's info panel, and the mass sell mode.
public partial class submenu_Pets
{
	private const string SORTING_INDEX_KEY = "PetSortingIndex";

	private bool m_Initialized;
	private Character m_Character;
	private Canvas m_Canvas;
	private PetSorting.SortingMethod[] m_SortingMethods;
	private Dictionary<int, PetItemData> m_ScrollBoxData;
	private HashSet<int> m_ListItemPetIDs;
	private HashSet<Pet> m_MassSellPets;
	private PetItemData m_SelectedItemData;
	private bool m_IsSorting;
	private bool m_MassSellIsActive;
	private bool m_MassSellConfirmIsActive;

	public RectTransform m_BackgroundRect;
	public ScrollBox2 m_ScrollBox;
	public GameObject m_ListItemPrefab;
	public submenu_PetInfo m_PetInfo;
	public Button m_SortButton;
	public Text m_SortButtonText;
	public Button m_MassSellButton;
	public Text m_MassSellButtonText;
	public Text m_MassSellPriceText;
	public GameObject[] m_MassSellActiveObjects = new GameObject[0];
	public GameObject[] m_MassSellInactiveObjects = new GameObject[0];
}
