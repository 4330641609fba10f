using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The resupply popup: the item's picture, count and text, the buy and shop buttons with the cost and
// its currency, the item and how many to buy, the crafting recipe, the shop tab and menu to go back
// to, and what runs once the item is bought.
public partial class Menu_Resupply
{
	public SpriteSwapper img;
	public Text txtQ;
	public Text txtDesc;
	public Button buttBuy;
	public Button buttBuyItem;
	public Button buttGoShop;
	public Text m_TxtCost;
	public SpriteSwapper m_ImgCurrency;

	private GSItem m_SelectedItem;
	private int m_SelectedItemCraftingID;
	private int m_PurchaseQty;
	private int m_PurchaseKey;
	private int m_TotalCost;
	private KeyValuePair<int, int> m_CurrentCost;
	private menu_Shop.StoreCategory m_Category;
	private GameMenu m_Menu;
	private Action m_CompleteCallback;
}
