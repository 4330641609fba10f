using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// One pack of the store front: the store item, its image or prefab, name, cost and banners, the
// reward rows it lists, and the timer that refreshes its time left.
public partial class listItem_StoreFrontPack
{
	private GSStoreItems m_StoreItem;
	private Action<GSStoreItems> m_OnClickCallback;
	private float? m_Timer;
	private GameObject m_MainImageObject;
	private List<GameObject> m_ListItems = new List<GameObject>();

	public Button m_Button;
	public Text m_NameText;
	public Image m_MainImage;
	public Transform m_MainPrefabParent;
	public GameObject m_CostTextContainer;
	public SpriteSwapper m_CostItemImage;
	public Text m_CostText;
	public GameObject m_LimitBanner;
	public Text m_LimitBannerText;
	public GameObject m_DescriptionBanner;
	public Text m_DescriptionBannerText;
	public GameObject m_TimerBanner;
	public Text m_TimerText;
	public GameObject m_ListItemPrefab;
	public Transform m_ListItemParent;
	public int m_MaxItemsToShow;
}
