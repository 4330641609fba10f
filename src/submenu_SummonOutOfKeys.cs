/*
 * Runs the dialog shown when summon keys are short. Setup shows the key item and how many the user
 * owns, and if it is buyable, searches store category 2 for a single-quantity craft that yields
 * the item and stores that craft's id and cost. Button_BuyKey sends the purchase to the server,
 * and the reply refreshes the quantity and tells m_Summoner. UpdateQuantity also runs on every
 * currency update while the dialog is enabled, colouring the cost by whether the user can afford
 * it. The shop buttons open the shop menu and close this dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class submenu_SummonOutOfKeys : GameMenu, IGameMenu 
{
	public submenu_SummonOutOfKeys() : base() {}

	public void Setup(GSItem targetItem, bool isBuyabble = true)
	{
		m_SelectedItem = targetItem;

		img.SetSprite(targetItem.img);
		txtName.text = targetItem.localizedDisplayName;
		txtDesc.text = targetItem.localizedDisplayDescription;

		if (!BlitzHelper.currentUser.items.ContainsKey(targetItem.ID))
			txtQ.text = "x0";
		else
			txtQ.text = "x" + BlitzHelper.currentUser.items[targetItem.ID];

		buttBuy.SetActive(isBuyabble);
		buttGoShop.SetActive(isBuyabble);

		if(isBuyabble)
		{
			// Only entries with descQuantity of at most 1 are checked; each is flattened into
			// quantity/chance items and compared with the target, and when several match, the last
			// matching entry wins.
			var storeCrafts = DB.StoreDB.GetStoreItems(2);
			var qcList = new List<DB.CraftingDB.QuantityChanceItem>();
			GSStoreItems storeItem = null;

			foreach(GSStoreItems entry in storeCrafts)
			{
				if(entry.descQuantity <= 1)
				{
					qcList.AddRange(DB.CraftingDB.FlattenStoreItemQC(entry));

					foreach(DB.CraftingDB.QuantityChanceItem qc in qcList)
					{
						if(qc.item == targetItem)
							storeItem = entry;
					}

					// Cleared per entry so a match always refers to the entry just flattened.
					qcList.Clear();
				}
			}

			if(storeItem != null)
			{
				m_Buyable = true;
				m_SelectedItemStoreID = storeItem.id;

				m_ImgCurrency.gameObject.SetActive(true);
				m_TxtCost.gameObject.SetActive(true);
				UIDesaturater.SetDesaturated(buttBuy, false);

				m_CurrentCost = DB.StoreDB.CalculateCraftCosts(storeItem);
				DB.StoreDB.DisplayCost(m_CurrentCost, m_ImgCurrency, m_TxtCost);
			}
			else
			{
				// The buy button is only greyed, not disabled, so pressing it reaches
				// Button_BuyKey, which then shows the unbuyable tooltip.
				m_Buyable = false;

				UIDesaturater.SetDesaturated(buttBuy, true);
				m_ImgCurrency.gameObject.SetActive(false);
				LocUtil.LocalizeAndAssignText(m_TxtCost, I2.Loc.Localize.TermModification.ToUpper, "Data_GSTooltip_headerText_Summoner_UnbuyableKey");
				Debug.Log("Store craft containing item id " + targetItem.ID + " was not found");
			}
		}
	}

	public void ButtonInfo()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
		VillageManager.TryGetMenu<menu_HeroSummoner>().KeyInfoSelected(m_SelectedItem);
	}

	// open shop with target menu
	public void Button_OpenShop()
	{
		// Hides the summoner menu before opening the shop, whose setup callback switches it to the
		// keys tab.
		if(VillageManager.TryGetMenu<menu_HeroSummoner>() != null)
			VillageManager.TryGetMenu<menu_HeroSummoner>().gameObject.SetActive(false);

		VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, (menu_Shop menu) => { menu.Setup(menu_Shop.StoreCategory.deals, false, false, LocalUser.UserResoureType.none); menu.SetMenuState(menu_Shop.StoreCategory.keys); } );
		base.CloseMenu();
	}

	public void Button_BuyKey()
	{
		if(m_Buyable)
		{
			if(!DB.StoreDB.CanAfford(m_CurrentCost, true))
				return;

			// The button stays non-interactable until the server reply re-enables it in the
			// callback, so it cannot be pressed again while the request is pending.
			var button = buttBuyKey.GetComponent<Button>();
			button.interactable = false;

			ServerManager.Instance.SendMSG_storeNonIAPPurchase(m_SelectedItemStoreID, "Summoner",
				(ServerObjects.ServerObj_Response resp) =>
				{
					UpdateQuantity();

					m_Summoner.KeysUpdated();

					var buyButton = buttBuyKey.GetComponent<Button>();
					buyButton.interactable = true;
				}
			);
		}
		else
			Tooltip.Get().OpenTooltip("HeroSummoner_UnbuyableKey");
	}

	public void Button_BuyMissing()
	{
		//open shop with specified menu
		VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, (menu_Shop menu) => { menu.Setup(menu_Shop.StoreCategory.deals, false, false, LocalUser.UserResoureType.none); });
		base.CloseMenu();
	}

	public void UpdateQuantity()
	{
		m_TxtCost.color = DB.StoreDB.CanAfford(m_CurrentCost) ? Color.white : ColorConstants.outOfResources;

		if (!BlitzHelper.currentUser.items.ContainsKey(m_SelectedItem.ID))
			txtQ.text = "x0";
		else
			txtQ.text = "x" + BlitzHelper.currentUser.items[m_SelectedItem.ID];
	}

	public void CurrencyChanged(long crownChange, long coinChange, string source)
	{
		UpdateQuantity();
	}

	protected override void OnEnable()
	{
		// The handler is added on enable and removed on disable, so currency updates refresh this
		// dialog only while it is shown; a new delegate with the same target and method removes
		// the one added.
		CurrencyManager.OnCurrencyUpdate += new CurrencyManager.currencyUpdated(CurrencyChanged);
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		CurrencyManager.OnCurrencyUpdate -= new CurrencyManager.currencyUpdated(CurrencyChanged);
		base.OnDisable();
	}

	public void ChangeTopConfig()
	{
		if(VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
		}
	}
}
