/*
 * Runs the in-game shop menu: it switches between the deals, VIP and item-list tabs, builds list
 * entries from StoreDB, and routes a clicked product to a pack preview or a buy-confirm dialog.
 * Confirmed purchases go to ShopPurchaseManager, and its success, failure and completion callbacks
 * rebuild the current tab and notify whichever dialog is open. Two pieces of shared state gate
 * input. m_WaitingForServerResponse blocks new buys while a request is pending.
 * m_DailyHeroAnimMenuLockTime, which Update counts down, blocks tab switches and purchases while
 * the daily-hero reveal plays. Setup must run first, because it sets IsTutorial before the list is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public partial class menu_Shop:GameMenu, IGameMenu
{
	/// <summary>
	/// Defaults: the first tab is selected, and a negative lock time means no daily-hero lock,
	/// since Update only counts down values above zero.
	/// </summary>
	public menu_Shop ()
	{
		this.m_CurrentTab = 1;
		this.m_DailyHeroAnimMenuLockTime = -1f;
		this.m_MenuState = StoreCategory.deals;
		this.m_Ids = new List<string> ();
	}

	public RectTransform FlySpriteAnchorCoin {
		get { return this.m_FlySpriteAnchorCoin; }
	}

	public RectTransform FlySpriteAnchorCrown {
		get { return this.m_FlySpriteAnchorCrown; }
	}

	public RectTransform FlySpriteAnchorStamina {
		get { return this.m_FlySpriteAnchorStamina; }
	}

	public bool IsWaitingForServer {
		get{ return this.m_WaitingForServerResponse; }
	}

	public StoreCategory CurrentMenuState {
		get{ return this.m_MenuState; }
	}

	/// <summary>
	/// Returns null while the confirm dialog is hidden, so callers can treat a non-null result as
	/// an open dialog.
	/// </summary>
	public menu_ShopBuyConfirm GetConfirmMenu ()
	{
		if (!this.m_MenuConfirmBuy.isActiveAndEnabled) {
			return null;
		}
		return this.m_MenuConfirmBuy;
	}

	/// <summary>
	/// Closes the hero grid if it is open, so it does not stay up behind the shop.
	/// </summary>
	protected override void OnEnable ()
	{
		if (VillageManager.TryGetMenu<menu_HeroGrid> () != null) {
			VillageManager.TryGetMenu<menu_HeroGrid> ()
				.CloseMenu ();
		}
	}

	/// <summary>
	/// Pushes the user's current currency to CurrencyManager when the shop goes away, so other
	/// screens show totals changed by purchases.
	/// </summary>
	protected override void OnDisable ()
	{
		CurrencyManager.updateCurrency (BlitzHelper.currentUser.currency, "shopItem");
	}

	/// <summary>
	/// Ticks two countdowns once per frame.
	/// </summary>
	protected override void Update ()
	{
		// When the lock time crosses zero, the category toggles are re-enabled, except in the
		// tutorial, where they stay locked.
		if (this.m_DailyHeroAnimMenuLockTime > 0f) {
			this.m_DailyHeroAnimMenuLockTime -= Time.deltaTime;
			if (this.m_DailyHeroAnimMenuLockTime <= 0f && !this.IsTutorial) {
				for (int i = 0; i < this.m_CategoryToggles.Length; i++) {
					this.m_CategoryToggles [i].interactable = true;
				}
			}
		}
		// Rewrites the hero-reset label every frame while time remains; once it reaches zero the
		// label keeps its last text.
		if (this.m_HeroResetSecondsRemaining > 0f) {
			this.m_HeroResetSecondsRemaining -= Time.deltaTime;
			LocUtil.LocalizeAndAssignText (this.m_TxtHeroRestTime, "TXT_SCRIPTS_Shop_NewHeroesIn", TimeStringConverter.SecToString ((int)this.m_HeroResetSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
		}
	}

	/// <summary>
	/// Closes the pack preview first, so it does not outlive the shop.
	/// </summary>
	public override void CloseMenu ()
	{
		VillageManager.Instance.CloseMenu (VillageManager.MenuType.Menu_ShopPackPreview);
		base.CloseMenu ();
	}

	/// <summary>
	/// Rarity is 1-based: rarity 1 maps to index 0, while 0, negatives or values past the array
	/// give null.
	/// </summary>
	public Sprite GetRaritySprite (int rarity)
	{
		rarity--;
		if (rarity < 0 || rarity >= this.m_RaritySprites.Length) {
			return null;
		}
		return this.m_RaritySprites [rarity];
	}

	/// <summary>
	/// IsTutorial is set before SetMenuState because list entries and buy checks read it. Hero
	/// deals are set up only when slot items are assigned.
	/// </summary>
	public void Setup (StoreCategory forceCategory = StoreCategory.deals, bool isTutorial = false, bool forceRefresh = false, LocalUser.UserResoureType forceType = LocalUser.UserResoureType.none)
	{
		Singleton<AudioManager>.Instance.PlaySoundAndForget ("ui_shop_open");
		this.IsTutorial = isTutorial;
		this.SetMenuState (forceCategory, forceRefresh, forceType);
		if (this.m_HeroDealItems != null) {
			this.SetupHeroDeals ();
		}
		if (BlitzHelper.currentUser.dailyShopHero != null) {
			// Converts the reset timestamp into seconds remaining, which Update then counts down.
			float secondsUntilTimestamp = (float)DBTimeHelper.SecondsUntilTimestamp ((int)BlitzHelper.currentUser.dailyShopHero.resetTS);
			this.m_HeroResetSecondsRemaining = secondsUntilTimestamp;
		}
		this.m_VipMenu.OnShopMenuOpened ();
		this.m_VipWidget.Setup ();
		AlertManager.Get ().ClearNotification (AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New, AlertManager.AlertCategory.ShopEventItems, true);
		Singleton<LoadingManager>.Instance.HideSmallLoad (null);
	}

	/// <summary>
	/// Rebuilds the visible tab. A repeat call for the tab already shown returns early unless
	/// forceRefresh is set, which the purchase-success path uses to redraw the same tab.
	/// </summary>
	public void SetMenuState (StoreCategory storeCat, bool forceRefresh = false, LocalUser.UserResoureType forceType = LocalUser.UserResoureType.none)
	{
		if ((int)storeCat == this.m_PrevSelectedTab && !forceRefresh) {
			return;
		}
		this.m_CurrentTab = (int)storeCat;
		this.m_MenuState = storeCat;
		this.m_PanelDeals.SetActive (false);
		this.m_PanelItems.SetActive (false);
		this.m_PanelVip.SetActive (false);
		// All panels are hidden and the list is emptied before the chosen category is shown.
		this.m_PurchasesList.Clear ();
		for (int i = 0; i < this.m_CategoryToggles.Length; i++) {
			// Toggle i belongs to category i + 1, so toggle 0 is category 1, the tab the
			// constructor selects. The selected toggle shows its highlight and is not desaturated.
			if ((int)storeCat == i + 1) {
				((Component)this.m_SelectionImages [i]).gameObject.SetActive (true);
				UIDesaturater.SetDesaturated (((Component)this.m_CategoryToggles [i]).gameObject, false);
			} else {
				((Component)this.m_SelectionImages [i]).gameObject.SetActive (false);
				UIDesaturater.SetDesaturated (((Component)this.m_CategoryToggles [i]).gameObject, true);
			}
			// Tags each toggle with its category number so New alerts for shop event items appear
			// on the matching tab.
			NotificationHandler.SetAssociatedID (((Component)this.m_CategoryToggles [i]).gameObject, AlertManager.AlertCategory.ShopEventItems, i + 1);
		}
		switch (storeCat) {
		case StoreCategory.deals:
		case StoreCategory.vip:
			if (storeCat == StoreCategory.deals) {
				this.m_PanelDeals.SetActive (true);
				this.m_StoreFrontMenu.Setup (new Action<GSStoreItems> (this.OnFrontPackClicked));
			} else if (storeCat == StoreCategory.vip) {
				this.m_PanelDeals.SetActive (false);
				this.m_PanelItems.SetActive (false);
				this.m_PanelVip.SetActive (true);
				this.m_VipMenu.Setup ();
			}
			break;
		default:
			{
				this.m_PanelItems.SetActive (true);
				this.m_PanelVip.SetActive (false);
				// Every other category is a scrolling list; packs use their own entry prefab.
				GameObject productPrefab = this.m_ListItemShopPrefab;
				if (storeCat == StoreCategory.packs) {
					productPrefab = this.m_ListItemShopPackPrefab;
				}
				List<GSStoreItems> productList = StoreDB.GetStoreItems ((int)storeCat);
				// Entries are shown in ascending order of their order field.
				productList = (from va in productList
				orderby va.order
				select va).ToList<GSStoreItems> ();
				if (productList != null) {
					foreach (GSStoreItems product in productList) {
						// An item with an IAP id is skipped if StoreDB has no matching entry or
						// the purchaser has no metadata for its product id, so unpriced entries
						// never appear.
						if (product.IAPID > 0) {
							if (StoreDB.GetAndroidIAP (product.IAPID) == null) {
								Debug.LogWarning ("store item SKIPPING(no storeDB entry):: " + product.name + " iapID: " + product.IAPID);
								continue;
							}
							UnityEngine.Purchasing.ProductMetadata productMetadata = Object.FindObjectOfType<VALBEVIK.IAPPurchaser> ().GetProductMetadata (StoreDB.GetAndroidIAP (product.IAPID).productID);
							if (productMetadata == null) {
								Debug.LogWarning ("store item SKIPPING(no metadata):: " + product.name + " iapID: " + product.IAPID);
								continue;
							}
						}
						string text = string.Empty;
						GSGachaBox gSGachaBox = GSGachaBox.ByStoreItemID (product.ID);
						if (gSGachaBox != null) {
							text = gSGachaBox.GetMasterEventID ();
						}
						// Non-tiered items are always added. A tiered gacha is added only if its
						// master event id is not yet in m_Ids, so of two tiered boxes sharing an
						// event id only the first shown appears.
						if (!GSGachaBox.IsTieredGacha (product.ID) || !this.m_Ids.Contains (text)) {
							GameObject entry = UnityEngine.Object.Instantiate<GameObject> (productPrefab);
							((Object)entry).name = Core.Str.Build (((Object)productPrefab).name, " ", product.name);
							RectTransform component = (RectTransform)entry.GetComponent (typeof(RectTransform));
							// Records the master event id, or the product id when there is none,
							// for the duplicate check above.
							this.m_Ids.Add (!string.IsNullOrEmpty (text) ? text : product.id);
							((listItem_Shop)((Component)component).GetComponent<listItem_Shop> ()).Setup (product, false, new listItem_Shop.itemSelected (this.BuyItem), product.ID != TUT_STORE_KEY_ID && this.IsTutorial);
							this.m_PurchasesList.AddItem (component);
						}
					}
				}
				break;
			}
		}
		// Scrolls the list horizontally to the resource being asked for: coins to 0.8, gold to
		// 0.2, kitsune to the far end, and anything else to the start.
		if (forceType == LocalUser.UserResoureType.coins) {
			this.m_PurchasesList.ScrollToNormalized (new Vector2 (0.8f, 0f));
		} else if (forceType == LocalUser.UserResoureType.gold) {
			this.m_PurchasesList.ScrollToNormalized (new Vector2 (0.2f, 0f));
		} else if (forceType == LocalUser.UserResoureType.kitsune) {
			this.m_PurchasesList.ScrollToNormalized (new Vector2 (1f, 0f));
		} else {
			this.m_PurchasesList.ScrollToNormalized (new Vector2 (0f, 0f));
		}
		// Remembering the tab makes the early return at the top work for the next call.
		this.m_PrevSelectedTab = (int)storeCat;
		AlertManager.Get ().ClearNotification ((int)storeCat, AlertManager.AlertType.New, AlertManager.AlertCategory.ShopEventItems, true);
	}

	/// <summary>
	/// Only non-IAP items open the confirm dialog here; items with an IAP id return silently.
	/// </summary>
	public void BuyItem (GSStoreItems storeObj)
	{
		if (this.IsTutorial && storeObj.ID != TUT_STORE_KEY_ID) {
			return;
		}
		if (storeObj.IAPID > 0) {
			return;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound (AudioManager.ButtonType.GENERIC);
		this.m_MenuConfirmBuy.Setup (storeObj, this);
	}

	/// <summary>
	/// The pending-request check comes first. A product whose crafting list flattens to more than
	/// one entry opens the pack preview, unless it asks for a text popup. That preview check comes
	/// before the daily-hero lock check, so the preview can open during the lock while the confirm
	/// dialog cannot.
	/// </summary>
	public void BuyItem (listItem_Shop selectedItem)
	{
		if ((this.IsTutorial && selectedItem.m_StoreObj.ID != TUT_STORE_KEY_ID) || this.m_WaitingForServerResponse) {
			return;
		}
		List<CraftingDB.QuantityChanceItem> list = CraftingDB.FlattenCraftQC (selectedItem.m_StoreObj.craftingID);
		if (list != null && list.Count > 1 && !selectedItem.m_StoreObj.useTextDescriptionPopup) {
			VillageManager.Instance.OpenMenu<menu_ShopPackPreview> (VillageManager.MenuType.Menu_ShopPackPreview, delegate(menu_ShopPackPreview preview)
			{
				preview.Setup (selectedItem.m_StoreObj);
			});
			return;
		}
		if (this.m_DailyHeroAnimMenuLockTime > 0f) {
			return;
		}
		this.m_MenuConfirmBuy.Setup (selectedItem.m_StoreObj, this);
	}

	/// <summary>
	/// Ignored while the daily-hero reveal lock is running.
	/// </summary>
	public void HeroDealItemSelected (Shop_HeroDealItem selectedItem)
	{
		if (this.m_DailyHeroAnimMenuLockTime > 0f) {
			return;
		}
		this.m_MenuConfrmHeroes.Setup (selectedItem, this);
	}

	public void BuyDailyHeroConfirmed (Shop_HeroDealItem item)
	{
		// Blocks other buys until the server answers; the flag is cleared only inside the response
		// callback.
		this.m_WaitingForServerResponse = true;
		Character character = item.GetCharacter ();
		int classID = character.classID;
		ServerManager.Instance.SendMSG_storeBuyDailyHero (classID, 1, delegate(ServerObjects.ServerObj_Response resp)
		{
			if (resp.itemsAdded != null) {
				this.SetupHeroDeals ();
			}
			if (resp.dailyShopHero != null) {
				BlitzHelper.currentUser.dailyShopHero = resp.dailyShopHero;
			}
			// classID is captured before the request, so the confirm dialog is refreshed only if
			// it still shows the hero that was bought.
			if (this.m_MenuConfrmHeroes.GetSelectedClassID () == classID) {
				this.m_MenuConfrmHeroes.UpdateValues (true);
			}
			this.m_WaitingForServerResponse = false;
		}
		);
	}

	public void BuyItemConfirmed (GSStoreItems selectedItem)
	{
		// During the intro tutorial, purchases stop once a tutorial purchase has succeeded,
		// because OnPurchaseSucceeded sets TutorialKeyBought.
		if (IntroTutorialManager.isTutorial && this.TutorialKeyBought) {
			return;
		}
		this.m_WaitingForServerResponse = true;
		// The current tab number is cast back to a category to tell the purchase manager where the
		// buy came from.
		Singleton<ShopPurchaseManager>.Instance.BuyItem (selectedItem, (StoreCategory)this.m_CurrentTab, new Action<GSStoreItems, ServerObjects.ServerObj_Response> (this.OnPurchaseSucceeded), new Action<GSStoreItems, ServerObjects.ServerObj_Response> (this.OnPurchaseFailed), new Action<GSStoreItems, ServerObjects.ServerObj_Response> (this.OnPurchaseCompleted));
	}

	/// <summary>
	/// Ignored during the reveal lock or when the tab is already selected.
	/// </summary>
	public void ButtonTabClicked (int category)
	{
		if (this.m_DailyHeroAnimMenuLockTime > 0f || this.m_CurrentTab == category) {
			return;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound (AudioManager.ButtonType.TABSWITCH);
		this.SetMenuState ((StoreCategory)category, false, LocalUser.UserResoureType.none);
	}

	public void ButtonKeyInfo ()
	{
		if (this.IsTutorial) {
			return;
		}
		if (this.m_DailyHeroAnimMenuLockTime > 0f) {
			return;
		}
		// When the selected item's tabID is not 2 and it has both tooltip ids, it shows a custom
		// tooltip instead of opening the potential-summons menu.
		if (this.m_MenuConfirmBuy.selectedStoreObj.tabID != 2 && !Core.Str.IsEmpty (this.m_MenuConfirmBuy.selectedStoreObj.GetTooltipBodyID ()) && !Core.Str.IsEmpty (this.m_MenuConfirmBuy.selectedStoreObj.GetTooltipHeaderID ())) {
			this.ButtonPackProbabilities ();
			return;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound (AudioManager.ButtonType.GENERIC);
		// Other shop dialogs and the tooltip are closed before the summons menu opens, so only one
		// overlay is visible.
		this.CloseSubmenus ();
		Tooltip.Get ().CloseTooltip ();
		this.m_PotentialSummonsMenu.Setup (this.m_MenuConfirmBuy.selectedStoreObj);
	}

	public void ButtonPackProbabilities ()
	{
		TooltipButton tooltipButton = this.m_MenuConfirmBuy.m_TooltipButton;
		if (tooltipButton != null) {
			tooltipButton.SetCustomTooltip (LocUtil.Localize (this.m_MenuConfirmBuy.selectedStoreObj.GetTooltipHeaderID ()), LocUtil.Localize (this.m_MenuConfirmBuy.selectedStoreObj.GetTooltipBodyID ()));
		}
	}

	/// <summary>
	/// Does nothing unless both tooltip ids are non-empty.
	/// </summary>
	public void ButtonKeyProbabilities ()
	{
		if (Core.Str.IsEmpty (this.m_MenuConfirmBuy.selectedStoreObj.GetTooltipBodyID ()) || Core.Str.IsEmpty (this.m_MenuConfirmBuy.selectedStoreObj.GetTooltipHeaderID ())) {
			return;
		}
		TooltipButton tooltipButton = ((Component)this.m_PotentialSummonsMenu).GetComponentInChildren<TooltipButton> ();
		tooltipButton.SetCustomTooltip (LocUtil.Localize (this.m_MenuConfirmBuy.selectedStoreObj.GetTooltipHeaderID ()), LocUtil.Localize (this.m_MenuConfirmBuy.selectedStoreObj.GetTooltipBodyID ()));
	}

	public void ChangeTopConfig ()
	{
		if ((Object)VillageManager.Instance != (Object)null) {
			// appear_in_store is false when no readout override is set.
			bool appear_in_store = VillageManager.Instance.ReadoutOverride != null && VillageManager.Instance.ReadoutOverride.appear_in_store;
			VillageManager.Instance.SetTopVisible (true, false, true, false, false, true, false, true, false, appear_in_store);
			VillageManager.Instance.SetBottomVisible (false);
		}
	}

	/// <summary>
	/// When the response reports added currency, each list entry refreshes its currency state, for
	/// example affordability after coins change.
	/// </summary>
	private void OnPurchaseCompleted (GSStoreItems selectedItem, ServerObjects.ServerObj_Response respObj)
	{
		if (respObj != null && respObj.curAdded != null) {
			for (int i = 0; i < this.m_PurchasesList.GetCount (); i++) {
				listItem_Shop component = ((Component)this.m_PurchasesList.GetItem (i)).GetComponent<listItem_Shop> ();
				component.CurrencyUpdated ();
			}
		}
	}

	private void OnPurchaseSucceeded (GSStoreItems selectedItem, ServerObjects.ServerObj_Response respObj)
	{
		this.m_WaitingForServerResponse = false;
		this.TutorialKeyBought = true;
		// Forces a rebuild of the same tab; without forceRefresh, SetMenuState would return early
		// and the list would keep stale entries.
		this.SetMenuState (this.CurrentMenuState, true, LocalUser.UserResoureType.none);
		// The confirm dialog is told first. The pack preview is told only if the confirm dialog is
		// not active.
		if (((Component)this.m_MenuConfirmBuy).gameObject.activeSelf) {
			this.m_MenuConfirmBuy.ItemBought (selectedItem, respObj, this);
		} else if (VillageManager.Instance.IsMenuOpen (VillageManager.MenuType.Menu_ShopPackPreview)) {
			menu_ShopPackPreview packPreview;
			packPreview = VillageManager.TryGetMenu<menu_ShopPackPreview> ();
			if ((bool)(Object)packPreview) {
				packPreview.ItemBought (selectedItem, respObj, this);
			}
		}
		if (!IntroTutorialManager.isTutorial) {
			AppsFlyerManager.CheckForStoreActivityOnDay (0, selectedItem, respObj);
		}
	}

	/// <summary>
	/// The waiting flag is cleared only once the failure menu opens, so buys stay blocked until
	/// then.
	/// </summary>
	private void OnPurchaseFailed (GSStoreItems selectedItem, ServerObjects.ServerObj_Response respObj)
	{
		VillageManager.Instance.OpenMenu<menu_ShopBuyFailed> (VillageManager.MenuType.Menu_ShopBuyFailed, delegate(menu_ShopBuyFailed menu)
		{
			this.m_WaitingForServerResponse = false;
			menu.Setup ();
		}
		);
	}

	/// <summary>
	/// Decides whether the daily-hero reveal plays, then locks the tabs and fills the three hero
	/// slots.
	/// </summary>
	private void SetupHeroDeals ()
	{
		if (BlitzHelper.currentUser.dailyShopHero != null) {
			// Joins the three class ids with no separator, so 12, 5 and 30 become "12530". A value
			// different from the saved one means a new set, which clears the played flag.
			string a = Convert.ToString (BlitzHelper.currentUser.dailyShopHero.classID1) + string.Empty + BlitzHelper.currentUser.dailyShopHero.classID2 + string.Empty + BlitzHelper.currentUser.dailyShopHero.classID3;
			if (a != PlayerPrefs.GetString ("dailyHeroCombinedIDs", string.Empty)) {
				PlayerPrefs.SetInt ("dailyHeroResetAnimPlayed", 0);
				PlayerPrefs.SetString ("dailyHeroCombinedIDs", a);
			}
		}
		s_DailyHeroResetAnimPlayed = (PlayerPrefs.GetInt ("dailyHeroResetAnimPlayed", 0) == 1);
		if (BlitzHelper.currentUser.dailyShopHero != null) {
			// The unlock sound plays only the first time a given set of heroes is shown.
			if (!s_DailyHeroResetAnimPlayed) {
				Singleton<AudioManager>.Instance.PlaySoundAndForget ("ui_area_unlock");
			}
			// Locks the tabs for 1.3 seconds on every call, whether or not the reveal plays;
			// Update unlocks them afterward.
			this.m_DailyHeroAnimMenuLockTime = 1.3f;
			for (int i = 0; i < this.m_CategoryToggles.Length; i++) {
				this.m_CategoryToggles [i].interactable = false;
			}
			// Each slot gets the user's unit for its class id, the select callback, and the
			// inverted played flag.
			this.m_HeroDealItems [0].Setup (BlitzHelper.currentUser.GetUnitByClassID (BlitzHelper.currentUser.dailyShopHero.classID1), 0, new Shop_HeroDealItem.ItemSelected (this.HeroDealItemSelected), !s_DailyHeroResetAnimPlayed, 0.2f);
			this.m_HeroDealItems [1].Setup (BlitzHelper.currentUser.GetUnitByClassID (BlitzHelper.currentUser.dailyShopHero.classID2), 5, new Shop_HeroDealItem.ItemSelected (this.HeroDealItemSelected), !s_DailyHeroResetAnimPlayed, 0.4f);
			this.m_HeroDealItems [2].Setup (BlitzHelper.currentUser.GetUnitByClassID (BlitzHelper.currentUser.dailyShopHero.classID3), 8, new Shop_HeroDealItem.ItemSelected (this.HeroDealItemSelected), !s_DailyHeroResetAnimPlayed, 0.6f);
		}
		// The set is marked as played after every call, so later opens skip the reveal until the
		// ids change.
		PlayerPrefs.SetInt ("dailyHeroResetAnimPlayed", 1);
		s_DailyHeroResetAnimPlayed = true;
	}

	/// <summary>
	/// Hides every shop subdialog: confirm, failure, pack preview, summons and hero confirm.
	/// </summary>
	private void CloseSubmenus ()
	{
		((Component)this.m_MenuConfirmBuy).gameObject.SetActive (false);
		VillageManager.Instance.CloseMenu (VillageManager.MenuType.Menu_ShopBuyFailed);
		VillageManager.Instance.CloseMenu (VillageManager.MenuType.Menu_ShopPackPreview);
		((Component)this.m_PotentialSummonsMenu).gameObject.SetActive (false);
		this.m_MenuConfrmHeroes.CloseMenu ();
	}

	/// <summary>
	/// Same routing as the list-entry BuyItem, but for packs clicked on the deals storefront.
	/// </summary>
	private void OnFrontPackClicked (GSStoreItems storeItem)
	{
		if ((this.IsTutorial && storeItem.ID != TUT_STORE_KEY_ID) || this.m_WaitingForServerResponse) {
			return;
		}
		List<CraftingDB.QuantityChanceItem> list = CraftingDB.FlattenCraftQC (storeItem.craftingID);
		if (list != null && list.Count > 1 && !storeItem.useTextDescriptionPopup) {
			VillageManager.Instance.OpenMenu<menu_ShopPackPreview> (VillageManager.MenuType.Menu_ShopPackPreview, delegate(menu_ShopPackPreview preview)
			{
				preview.Setup (storeItem);
			});
			return;
		}
		if (this.m_DailyHeroAnimMenuLockTime > 0f) {
			return;
		}
		this.m_MenuConfirmBuy.Setup (storeItem, this);
	}
}
