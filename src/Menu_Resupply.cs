/*
 * Shows an out-of-stock prompt for one item. Setup fills in the icon, the owned count and the
 * description, and chooses which of the buy, buy-item and shop panels to show. When the item has a
 * crafting recipe, Setup also works out the craft quantity, the cost and the currency from it.
 * Button_BuyItem sends a village craft request built from those stored values, and the response
 * refreshes the count, notifies the calling menu, closes this menu and runs the completion
 * callback. The shop buttons open the shop and close this menu, and while the menu is enabled,
 * currency updates refresh the shown quantity.
 */
using System;
using DB;
using UnityEngine;
using UnityEngine.UI;

public partial class Menu_Resupply : GameMenu
{
	/// <summary>
	/// Quantity 1 and key -1 stay in effect when Setup finds no recipe or isBuyabble is false.
	/// </summary>
	public Menu_Resupply()
	{
		m_PurchaseQty = 1;
		m_PurchaseKey = -1;
	}

	public void Setup(GSItem targetItem, menu_Shop.StoreCategory category, int missingQty, bool isBuyabble = true, GameMenu menu = null, bool shop = true, Action completeCallback = null)
	{
		// A non-positive count closes the menu, but Setup does not return here, so every field
		// below is still filled in.
		if (missingQty <= 0)
		{
			Debug.Log("missing quantaty is 0!!");
			CloseMenu();
		}
		m_Menu = menu;
		m_Category = category;
		m_SelectedItem = targetItem;
		img.SetSprite(targetItem.img);
		m_CompleteCallback = completeCallback;
		// An item missing from the inventory dictionary shows as x0, so the code never indexes a
		// key that is absent.
		if (!BlitzHelper.currentUser.items.ContainsKey(targetItem.ID))
		{
			txtQ.text = "x0";
		}
		else
		{
			txtQ.text = "x" + BlitzHelper.currentUser.items[targetItem.ID];
		}
		txtDesc.text = LocUtil.Localize("TXT_OutOfItem_Desc", targetItem.localizedDisplayName, missingQty.ToString());
		// Both purchase panels follow isBuyabble, and the buy panel is hidden again below if no
		// recipe exists.
		buttBuy.transform.parent.gameObject.SetActive(isBuyabble);
		buttBuyItem.transform.parent.gameObject.SetActive(isBuyabble);
		buttGoShop.transform.parent.gameObject.SetActive(shop);
		if (isBuyabble)
		{
			var craftingItems = CraftingDB.GetCraftingItems(targetItem.ID);
			var craftReqs = CraftingDB.GetCraftingRequirement(targetItem.ID);
			if (craftingItems != null && craftingItems.Count > 0)
			{
				m_SelectedItemCraftingID = targetItem.ID;
				// Integer division sets the craft count: missingQty 5 with a recipe min of 2 gives
				// 2 crafts, and the cost is then reqVal times 2. Mathf.Max keeps a min of 0 from
				// dividing by zero.
				m_PurchaseQty = missingQty / Mathf.Max(1, craftingItems[0].min);
				m_TotalCost = craftReqs[0].reqVal * m_PurchaseQty;
				m_PurchaseKey = craftReqs[0].reqKey;
				m_TxtCost.text = m_TotalCost.ToString();
				// The cost text turns the out-of-resources colour when the user cannot cover
				// m_TotalCost in the currency given by m_PurchaseKey.
				m_TxtCost.color = (!BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost)) ? ColorConstants.outOfResources : Color.white;
				// Key 1 shows the crowns icon and key 2 the coin icon; any other key leaves the
				// icon as it was.
				if (m_PurchaseKey == 1)
				{
					m_ImgCurrency.SetSprite("UI_Eco_Crowns");
				}
				else if (m_PurchaseKey == 2)
				{
					m_ImgCurrency.SetSprite("UI_Eco_Coin");
				}
			}
			else
			{
				// Only the buy panel is hidden here; the buy-item panel stays visible as
				// isBuyabble set it.
				buttBuy.transform.parent.gameObject.SetActive(false);
				Debug.Log("craft containing item id " + targetItem.ID + " was not found");
			}
		}
	}

	public void ButtonInfo()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
	}

	public void Button_OpenShop()
	{
		VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroSummoner);
		// The shop is set up inside the open callback, and the menu that requested the resupply is
		// closed only after that happens.
		VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, delegate(menu_Shop menu)
		{
			menu.Setup(menu_Shop.StoreCategory.deals);
			menu.SetMenuState(m_Category);
			if ((bool)m_Menu)
			{
				m_Menu.CloseMenu();
			}
		});
		base.CloseMenu();
	}

	public void Button_BuyItem()
	{
		// The craft is requested only when the user holds enough of the chosen currency.
		if (BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost, true))
		{
			Singleton<LoadingManager>.Instance.ShowSmallLoad();
			// The button stays disabled until the server response arrives, which blocks a second
			// craft request in the meantime.
			buttBuyItem.interactable = false;
			ServerManager.Instance.SendMSG_villageCraft(m_SelectedItemCraftingID, "Out Of Resources", -10, delegate(ServerObjects.ServerObj_Response resp)
			{
				Singleton<LoadingManager>.Instance.HideSmallLoad();
				UpdateQuantity();
				if ((bool)m_Menu)
				{
					m_Menu.UpdateAfterRessuply();
				}
				buttBuyItem.interactable = true;
				CloseMenu();
				CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "Resupply");
				if (m_CompleteCallback != null)
				{
					m_CompleteCallback();
				}
			}, m_PurchaseQty);
		}
	}

	public void Button_BuyMissing()
	{
		VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, delegate(menu_Shop menu)
		{
			menu.Setup(menu_Shop.StoreCategory.deals);
		});
		base.CloseMenu();
	}

	public void UpdateQuantity()
	{
		m_TxtCost.color = ((!BlitzHelper.currentUser.UserHasResources(m_CurrentCost.Key, m_CurrentCost.Value)) ? ColorConstants.outOfResources : Color.white);
		if (!BlitzHelper.currentUser.items.ContainsKey(m_SelectedItem.ID))
		{
			txtQ.text = "x0";
		}
		else
		{
			txtQ.text = "x" + BlitzHelper.currentUser.items[m_SelectedItem.ID];
		}
	}

	public void CurrencyChanged(long crownChange, long coinChange, string source)
	{
		UpdateQuantity();
	}

	protected override void OnEnable()
	{
		// This subscription is paired with the removal in OnDisable, so a hidden menu stops
		// reacting to currency updates.
		CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
		base.OnDisable();
	}

	public void Open()
	{
		base.gameObject.SetActive(true);
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
		}
	}
}
