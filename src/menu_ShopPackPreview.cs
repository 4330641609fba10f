/*
 * Shows a preview popup for one shop pack, filled from a store item, and buys it either as a
 * platform in-app purchase or with in-game currency through the shop or ShopPurchaseManager. Setup
 * fills the name, banner, reward icons, an optional 3D hero, the background colour, a countdown
 * and the price. Rewards are flattened and stack items unpacked recursively, and the visible count
 * decides whether icons go in one top row, are split across top and bottom rows, or go into a
 * scroll list. Hero models load asynchronously: m_CurrentLoadKey tags each request so a late
 * result from an older request is thrown away, and Update shows a spinner while a key is pending.
 * ItemBought plays the reward sequence and closes the popup when needed, and OnEnterVillage may
 * queue the popup by chance, with a per-pack cooldown kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using DB;
using VALBEVIK;
using I2.Loc;

public partial class menu_ShopPackPreview : GameMenu, IGameMenu {

	/// <summary>
	/// Captured from layoutGroupTop the first time Setup runs and restored when more than four
	/// items are shown. Vector2.zero marks it as not yet captured, so a real start position of zero
	/// would be read again on every Setup.
	/// </summary>
	private Vector2 layoutGroupTopStartAnchorPos = Vector2.zero;
	private Vector3 layoutGroupTopStartLocalPos = Vector2.zero;

	public menu_ShopPackPreview()
	{
		// -1 means no hero model load is pending. Update hides the spinner while it is negative,
		// and LoadHero increments it to start a request.
		m_CurrentLoadKey = -1;
	}

	/// <summary>
	/// The menu object is kept after closing and reused, which is why Setup destroys the old reward
	/// icons before spawning new ones.
	/// </summary>
	public override bool DestroyOnClose()
	{
		return false;
	}

	public void Setup (GSStoreItems storeObj) {
		mainWindow.SetActive (true);
		gameObject.SetActive (true);
		// The hero render texture is made at the end of the frame so the raw image rect already
		// has its laid-out width and height.
		StartCoroutine (WaitAFrame ());

		m_ButtBuy.interactable = true;

		RectTransform downerRT;
		if(layoutGroupTopStartAnchorPos == Vector2.zero)
		{
			downerRT = layoutGroupTop.GetComponent<RectTransform>();
			layoutGroupTopStartAnchorPos = downerRT.anchoredPosition;
			layoutGroupTopStartLocalPos = downerRT.localPosition;
		}

		// standard pack preview setup

		storeObj.GetIAPData(out m_IAPObj, out m_IAPAndroid);
		m_TxtItemName.text = storeObj.localizedDisplayName.ToUpper();
		m_SelectedStoreObj = storeObj;

		if (!string.IsNullOrEmpty(storeObj.localizedBannerText))
		{
			m_BonusValueContainer.SetActive(true);
			m_TxtBonusValue.text = storeObj.localizedBannerText;
		} else
		{
			m_BonusValueContainer.SetActive(false);
		}

		// Reset before SpawnListItems, which stores the class id of the first character reward it
		// meets. A value above zero later swaps the pack icon for the 3D hero.
		m_FoundClassId = 0;

		List<CraftingDB.QuantityChanceItem> possibleRewards = CraftingDB.FlattenStoreItemQC(storeObj);
		// Runs after m_IAPObj and m_IAPAndroid are filled by GetIAPData above, since it reads them
		// to find the pack's VIP points.
		AddVipPointsToPossibleRewards(possibleRewards);

		if (possibleRewards != null && possibleRewards.Count > 0)
		{
			string rewardDebugStr = "menu_ShopPackPreview.Setup: Pack contents:";
			int visCount = 0;
			// Counts visible rewards by the same rules SpawnListItems uses: stack items are
			// expanded, and eggs and items whose maximum (the currency amount for currencies) is
			// zero or less are skipped. For example, two coin rewards, one stack holding three
			// visible items and one egg give 5, which then picks the two-row layout.
			foreach (CraftingDB.QuantityChanceItem item in possibleRewards) {
				rewardDebugStr += "\n" + item.item.name + "(" + item.item.ID + ")";
				if (item.item.category == (int)GSItem.CATEGORY_ENUM.STACK_ITEM) {
					visCount += CountVisibleItems(CraftingDB.FlattenMultipurposeQC(item.item.name_id));
					continue;
				}
				int theMax = item.item.category == (int)GSItem.CATEGORY_ENUM.CURRENCY ? ItemDB.CurrencyAmount(item.item.ID) : item.maxQuantity;
				if (theMax <= 0 || item.item.category == (int)GSItem.CATEGORY_ENUM.EGG) {
					continue;
				}
				visCount++;
			}
			Debug.Log(rewardDebugStr);
				
			// Cheeky bit of destroying before we then create vars below as we can reuse these containers numerous times
			foreach (Transform child in layoutGroupTop.transform) {
				Destroy(child.gameObject);
			}
			foreach(Transform child in layoutGroupBottom.transform) {
				Destroy(child.gameObject);
			}
			foreach(Transform child in m_ScrollingList.transform) {
				Destroy(child.gameObject);
			}
			
			// Loop through the downer rewards
			int currentItemCount = 0;
			//First group the rewards by item id
			var groupedRewards = possibleRewards.GroupBy(x => x.item.id);
			// The count starts at zero and is incremented before each item is placed, so the first
			// icon is number 1 when choosing its row.
			SpawnListItems(groupedRewards, currentItemCount, visCount);
		}

		// determine if there is a hero in the pack
		if (m_FoundClassId > 0) {
			Debug.Log("FoundClassID > 0");
			m_ItemIcon.gameObject.SetActive(false);
			LoadHero(GSCharacter.ByClassID(m_FoundClassId));
			heroArea.SetActive(true);
		} else {
			UI.Util.SetShopItemImage(m_ItemIcon, storeObj, false, true);
			m_ItemIcon.gameObject.SetActive(true);
			heroArea.SetActive(false);
		}

		// Background colour falls back from previewBGColor to bgColor to the default light blue;
		// with no inner window image nothing is coloured.
		if(m_ImageInnerWindow != null && storeObj.previewBGColor != Core.Str.EMPTY)
			m_ImageInnerWindow.color = ColorConstants.FromHex(storeObj.previewBGColor);
		else if(m_ImageInnerWindow != null && storeObj.bgColor != Core.Str.EMPTY)
			m_ImageInnerWindow.color = ColorConstants.FromHex(storeObj.bgColor);
		else if(m_ImageInnerWindow != null)
			m_ImageInnerWindow.color = ColorConstants.storeLightBlue;

		// countdown	
		m_TimeLeft = 0f;
		// A daily value below 1 uses the event's own time left, and exactly 1 counts down to the
		// next UTC midnight (at 23:00 UTC that is 3600 seconds). Any other value leaves the timer
		// at 0, so the box is hidden.
		if(storeObj.storeEvent != null)
		{
			// Not daily, so some countdown exists
			if(storeObj.storeEvent.daily < 1)
			{
				m_TimeLeft = storeObj.GetTimeLeft();
			}
			// Daily, so it comes around everday and finishes at midnight UTC
			else if(storeObj.storeEvent.daily == 1)
			{
				m_TimeLeft = (float)(DBTimeHelper.NextUTCMidnightTimestamp() - DBTimeHelper.GetCurrentDBTimestamp());
			}
		}
		// Update only ticks while m_TimeLeft is positive, so a zero here keeps the box hidden for
		// the whole display.
		if(m_TimeLeft <= 0f)
		{
			m_TxtTimeLeft.text = string.Empty;
			m_BoxTextTimeLeft.SetActive(false);
		}
		else
		{
			m_BoxTextTimeLeft.SetActive(true);
		}

		// Sort item costs	
		if (m_SelectedStoreObj.IAPID > 0) {
			// Real-money packs show the store's localized price for the Android product id and
			// hide the currency icon. Other packs compute a craft cost that Button_Buy later
			// checks with CanAfford.
			var metaData = GameObject.FindObjectOfType<IAPPurchaser> ().GetProductMetadata(m_IAPAndroid.productID);
			if (metaData != null) {
				m_TxtCost.text = metaData.localizedPriceString;
			} else {
				m_TxtCost.text = "(MISSING)";
				Debug.LogErrorFormat ("Cannot find price for product {0}", m_IAPAndroid.productID);
			}
			currencyIcon.gameObject.SetActive (false);
		} else {
			m_Cost = StoreDB.CalculateCraftCosts(m_SelectedStoreObj);
			StoreDB.DisplayCost (m_Cost, currencyIcon, m_TxtCost);
		}
		// Needs m_SelectedStoreObj and m_Cost set above to choose the price colour.
		CheckAffordableState();

		// reset scroll
		m_ScrollingRect.verticalNormalizedPosition = 1.0f;
		// Called directly so the edge gradients match the reset scroll position before any scroll
		// event arrives.
		Scrolled();

		// flag that we're setup
		m_SetupDone = true;
	}

	/// <summary>
	/// Recursive over stack items, so a nested stack adds its own visible contents rather than
	/// counting as one item.
	/// </summary>
	private int CountVisibleItems(IEnumerable<CraftingDB.QuantityChanceItem> items)
	{
		int count = 0;
		foreach (CraftingDB.QuantityChanceItem item in items) {
			if (item.item.category == (int)GSItem.CATEGORY_ENUM.STACK_ITEM) {
				count += CountVisibleItems(CraftingDB.FlattenMultipurposeQC(item.item.name_id));
				continue;
			}
			int theMax = item.item.category == (int)GSItem.CATEGORY_ENUM.CURRENCY ? ItemDB.CurrencyAmount(item.item.ID) : item.maxQuantity;
			if (theMax <= 0 || item.item.category == (int)GSItem.CATEGORY_ENUM.EGG) {
				continue;
			}
			count++;
		}
		return count;
	}

	/// <summary>
	/// Adds the pack's VIP points as a certain reward (chance 1, with min and max both the point
	/// amount) so they show as an icon. Nothing is added when the store item has no IAP data, the
	/// GSIAP record has no positive points, or the item set by the "vip points item id" property is
	/// missing.
	/// </summary>
	private void AddVipPointsToPossibleRewards(List<CraftingDB.QuantityChanceItem> rewards)
	{
		if (m_IAPObj == null &&  m_IAPAndroid == null) return;

		// The iOS object wins when both are present.
		int packID = m_IAPObj == null ? m_IAPAndroid.IAPID : m_IAPObj.IAPID;
		var iapData = GSStaticData<GSIAP>.ByID (packID.ToString ());
		if (iapData == null || iapData.vipPoints <= 0) return;
		int vipItemId = GSProperties.ByIdAsInt("vip points item id");
		GSItem vipItem = ItemDB.GetItem (vipItemId);
		if (vipItem == null) return;
		var vipPointRew = new CraftingDB.QuantityChanceItem (vipItem, 1f, iapData.vipPoints, iapData.vipPoints, LocalUser.CurrencyEnum.none);
		rewards.Add(vipPointRew);
	}

	/// <summary>
	/// Creates one icon per visible reward and places it by its running number and the total from
	/// Setup. Stack items found in any group are gathered and spawned after all groups in a
	/// recursive call that continues the same numbering, so their icons follow the direct rewards.
	/// </summary>
	private void SpawnListItems(IEnumerable<IGrouping<string, CraftingDB.QuantityChanceItem>> groupedRewards, int itemCount, int totalCount)
	{
		List<CraftingDB.QuantityChanceItem> stackItems = new List<CraftingDB.QuantityChanceItem>();
		//Itterate through group and create UI elements for individual items
		foreach (IGrouping<string, CraftingDB.QuantityChanceItem> groupedListItem in groupedRewards)
		{
			foreach (CraftingDB.QuantityChanceItem itemObj in groupedListItem)
			{
				//Because if a stack item is a stack of stack items. 
				//We are trying to display individual items, so unpack stack items
				if(itemObj.item.category == (int)GSItem.CATEGORY_ENUM.STACK_ITEM) {
					stackItems.AddRange(CraftingDB.FlattenMultipurposeQC(itemObj.item.name_id));
					continue;
				}

				// Currencies use the amount from ItemDB instead of maxQuantity, and this value is
				// also the number drawn on the icon.
				int theMax = itemObj.item.category == (int)GSItem.CATEGORY_ENUM.CURRENCY ? ItemDB.CurrencyAmount(itemObj.item.ID) : itemObj.maxQuantity;
				if (theMax <= 0 || itemObj.item.category == (int)GSItem.CATEGORY_ENUM.EGG) {
					continue;
				}
					
				// find a hero in the pack if any
				if (m_FoundClassId == 0 && itemObj.item.category == (int)GSItem.CATEGORY_ENUM.CHARACTER) {
					// Only the first character reward is used, and its first attribute's val1 is
					// taken as the class id.
					var itemAttrs = ItemDB.GetItemAttributes(itemObj.item.ID);
					if(itemAttrs != null)
						m_FoundClassId = itemAttrs[0].val1;
				}

				itemCount++;

				// -1 means no range is shown. When max exceeds min the maximum is passed, so min 2
				// and max 5 passes 5.
				int specificQuantity = -1;
				if(itemObj.maxQuantity > itemObj.minQuantity)
					specificQuantity = itemObj.maxQuantity;

				// Characters show no stack count.
				int stackQuantity = (itemObj.item.category == (int)GSItem.CATEGORY_ENUM.CHARACTER ? 0 : theMax);

				RectTransform currentItemRT = null;
				// Currency rewards use the currency sprite, and all others are built from the item
				// record.
				if (itemObj.currencyType != LocalUser.CurrencyEnum.none) {
					currentItemRT = listItem_SpecialOfferItem.InstantiateAsGeneric (ItemDB.CurrencySpritePath(itemObj.currencyType, false), stackQuantity, itemObj.item, -1, m_SelectedStoreObj).GetComponent<RectTransform>();
				} else {
					currentItemRT = listItem_SpecialOfferItem.InstantiateAsItem (ItemDB.GetItem(itemObj.item.ID), stackQuantity, specificQuantity, m_SelectedStoreObj).GetComponent<RectTransform>();
				}


				SetParentForCurrentItem(ref currentItemRT, itemCount, totalCount);

				// Reset after reparenting so the icon keeps unit scale and no offset inside its
				// layout group.
				currentItemRT.transform.localScale = Vector3.one;

				currentItemRT.transform.localEulerAngles = Vector3.zero;
				currentItemRT.transform.localPosition = Vector3.zero;
			}

			// Runs after each group with the same totalCount, so each pass sets the same result:
			// four or fewer items pull the top row to y -2, and more items restore the captured
			// start position.
			RectTransform layoutGroupRT = layoutGroupTop.GetComponent<RectTransform>();
			if(totalCount <= 4) 
			{
				layoutGroupRT.anchoredPosition = new Vector2(layoutGroupRT.anchoredPosition.x, -2.0f);
				layoutGroupRT.localPosition = new Vector3(layoutGroupRT.localPosition.x, -2.0f, layoutGroupRT.localPosition.z);
			}
			else
			{
				layoutGroupRT.anchoredPosition = layoutGroupTopStartAnchorPos;
				layoutGroupRT.localPosition = layoutGroupTopStartLocalPos;
			}
		}

		//Go through stack items if they exist
		if (stackItems.Count > 0)
		{
			groupedRewards = stackItems.GroupBy(x => x.item.id);
			SpawnListItems(groupedRewards, itemCount, totalCount);
		}
	}

	/// <summary>
	/// With 7 items halfTotal is ceil(3.5) = 4, so items 1 to 4 go to the top row and 5 to 7 to the
	/// bottom. With 9 or more they all go to the scroll list, and with 4 or fewer they all stay in
	/// the top row.
	/// </summary>
	private void SetParentForCurrentItem(ref RectTransform itemTransform, int currentItemCount, int totalItemCount)
	{
		if(itemTransform != null) 
		{
			// If more than 8 items, now using a scroll view
			if(totalItemCount > 8)
			{
				if(m_ScrollingList != null)
					itemTransform.SetParent(m_ScrollingList.transform);
			}
			else if(totalItemCount > 4) {
				// Simple split of first half on top, rest on the bottom
				int halfTotal = Mathf.CeilToInt(totalItemCount / 2f);
				itemTransform.SetParent(currentItemCount <= halfTotal ? layoutGroupTop.transform : layoutGroupBottom.transform);
			} else {
				itemTransform.SetParent(layoutGroupTop.transform);
			}
		}
	}

	/// <summary>
	/// IAP packs go to BuyIAP, and other packs must have an affordable cost. When the shop menu is
	/// open its BuyItemConfirmed handles the purchase; otherwise ShopPurchaseManager reports back
	/// through PurchaseFailed or PurchaseCompleted.
	/// </summary>
	public void Button_Buy() {
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		if(m_SelectedStoreObj.IAPID > 0) 
		{
			BuyIAP();
		}
		else 
		{
			if (StoreDB.CanAfford(m_Cost, true)) {
				if(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Shop))
				{
					// The button stays disabled until a failure through IAPCompleteLocal(false) or
					// the end of the reward sequence in ItemBought turns it back on.
					m_ButtBuy.interactable = false;
					VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop).BuyItemConfirmed(m_SelectedStoreObj);
				}
				else
				{
					m_ButtBuy.interactable = false;
					bAliveCount = 0.8f;
					ShopPurchaseManager.Instance.BuyItem (m_SelectedStoreObj, menu_Shop.StoreCategory.packs, null, PurchaseFailed, PurchaseCompleted);
				}
			}
		}

	}

	/// <summary>
	/// Uses the iOS product when its object exists and the Android one otherwise; both report to
	/// IAPCompleteLocal.
	/// </summary>
	private void BuyIAP() {
		Debug.Log("BUYIAP()");
		m_ButtBuy.interactable = false;
		bAliveCount = 0.8f;
		if (m_IAPObj != null)
			ShopPurchaseManager.Instance.BuyGSIAPDataIOS (m_IAPObj.productID, m_SelectedStoreObj, IAPCompleteLocal);
		else if(m_IAPAndroid != null)
			ShopPurchaseManager.Instance.BuyIAPAndroid (m_IAPAndroid.productID, m_SelectedStoreObj, IAPCompleteLocal);
	}

	/// <summary>
	/// Opens the failure menu and reuses IAPCompleteLocal(false) to turn the button back on and
	/// refresh currency.
	/// </summary>
	void PurchaseFailed(GSStoreItems storeObj, ServerObjects.ServerObj_Response resp)
	{
		VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, delegate(menu_ShopBuyFailed menu) 
		                                                     {
			IAPCompleteLocal(false);
			menu.Setup ();
		});
	}
	
	void PurchaseCompleted(GSStoreItems storeObj, ServerObjects.ServerObj_Response resp)
	{
		CloseMenu();
	}

	/// <summary>
	/// Price text takes the out-of-resources colour only for non-IAP items the user cannot pay for;
	/// a null selection counts as non-IAP.
	/// </summary>
	void CheckAffordableState() {
		// IAP purchases are assumed to be always affordable
		m_TxtCost.color = (m_SelectedStoreObj == null || m_SelectedStoreObj.IAPID <= 0) && !StoreDB.CanAfford(m_Cost, false) ? ColorConstants.outOfResources : Color.white;
	}

	/// <summary>
	/// Runs for both success and failure. The button is turned back on only on failure, while the
	/// currency refresh and hiding the small loader always happen.
	/// </summary>
	void IAPCompleteLocal(bool success) {
		Debug.Log("IAPCompleteLocal");
		if(!success) {
			m_ButtBuy.interactable = true;
		}
		
		CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "BuyItem");
		LoadingManager.Instance.HideSmallLoad();
	}
		
	/* REWARDS CEREMONY!!!! */
	public void ItemBought(GSStoreItems boughtItem, ServerObjects.ServerObj_Response servResponse, menu_Shop myParent) {
		// Picks the purchase sound: generic by default, the key sound when keys or items were
		// added, and the crowns sound when any added currency has type 1 or 2, which overrides the
		// key choice.
		string url = "ui_shop_newitems_generic";
		if (servResponse.keysAdded != null || servResponse.itemsAdded != null) {
			url = "ui_shop_newitems_key";
		}
		if (servResponse.curAdded != null) {
			for(int i = 0; i < servResponse.curAdded.Length; i++) {
				if(servResponse.curAdded[i].currencyType == 1 || servResponse.curAdded[i].currencyType == 2) {
					url = "ui_shop_newitems_crowns";
				}
			}
		}
		AudioManager.Instance.PlaySoundAndForget (url, false);

		// When the reward sequence finishes, the price colour is checked again and the buy button
		// is turned back on.
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate(RewardSequenceScreen menu) {
			menu.Setup (servResponse, RewardSequenceScreen.Skintype.Treasure, delegate(){
				CheckAffordableState();
				
				m_ButtBuy.interactable = true; 
			});
		});

		// Multiple Packs Available 
		List<GSStoreItems> currentItems = StoreDB.GetStoreItems((int)myParent.CurrentMenuState);
		// Event packs are matched by their event store item id and standard packs by ID within the
		// parent shop's current category. The popup closes if the bought pack is no longer listed
		// or if it has a purchase limit.
		bool stillAvailable = boughtItem.isStoreEventItem
			? currentItems.Any(x => x.isStoreEventItem && x.storeEventItem.storeItemID == boughtItem.storeEventItem.storeItemID) // Event Pack
			: currentItems.Any(x => x.ID == boughtItem.ID); // Standard Packs
		if (!stillAvailable)
		{
			CloseMenu();
		}
		
		// Check for One use append to a shop
		if (boughtItem.limit > 0)
		{
			CloseMenu();
		}
	}

	public override void OnMenuClose()
	{
		
	}
	
	// Update is called once per frame
	void Update () {
		// The spinner animates in while a hero load key is pending and out once OnHeroInstantiated
		// or OnDisable sets the key back to -1.
		if (!m_LoadingSpinner.activeSelf && m_CurrentLoadKey >= 0) {
			ZoopAnimation.StartZoop(m_LoadingSpinner, true);
		} else if (m_LoadingSpinner.activeSelf && m_CurrentLoadKey < 0) {
			ZoopAnimation.StartZoop(m_LoadingSpinner, false);
		}

		// The popup is closed on every frame while the intro tutorial runs.
		if (IntroTutorialManager.isTutorial) {
			CloseMenu();
		}

		// update the timer
		if (m_SetupDone && m_TimeLeft > 0) 
		{
			// Counts down by frame time and shows whole seconds. On the frame the timer reaches
			// zero it switches to the last-chance text, and ticking then stops.
			m_TimeLeft -= Time.deltaTime;
			m_TxtTimeLeft.text = string.Concat(ScriptLocalization.TXT_SCRIPTS_Shop_EndsIn.ToUpper(), " <color=#EF6C6CFF> ", TimeStringConverter.SecToString((int)m_TimeLeft,TimeStringConverter.timeFormat.dayHourMinSec_Letters), "</color>");
			if(m_TimeLeft <= 0f)
			{
				LocUtil.AssignText(m_TxtTimeLeft, ScriptLocalization.TXT_SCRIPTS_Shop_LastChance);
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

	}

	/// <summary>
	/// Fills the hero name and rarity texts, then starts an asynchronous model load. The rarity
	/// sprite array is indexed by rarity - 1, so rarity 1 uses the first sprite.
	/// </summary>
	public void LoadHero(GSCharacter character) {

		m_DisplayCharacter = character;
		m_HeroNameText.text = character.localizedName.ToUpper();
		m_HeroRarityText.color = character.rarityColor;
		m_HeroRarityText.text = character.localizedRarityName.ToUpper();
		m_RaritySprite.sprite = m_SpriteRarities[character.rarity - 1];

		Debug.Log ("[HERO WINDOW TEST] loading character: " + character.id);

		m_CurrentLoadKey++; // This is to track the latest load request, so if a new request comes in after this, the prevous is cancelled

		// Remove Last Model if one exists
		if (m_HeroObject != null) {
			GameObject.Destroy(m_HeroObject);
		}
		
		// The previous model is unloaded before m_ClassID changes, so the unload targets the old
		// class.
		MenuModelLoader.Unload3DModel(m_ClassID);
		m_ClassID = character.classID;

		// Create Model at desired position
		int loadKey = m_CurrentLoadKey;
		// The lambda captures the local loadKey, so the callback receives this request's key
		// rather than the field's value at completion time.
		Action<GameObject> cb = heroObject => OnHeroInstantiated(heroObject, loadKey);
		MenuModelLoader.Load3DModel (m_ClassID, VillageManager.Instance.shopPackHeroAnchor,
		  new Vector3 (0, 0, 0), Quaternion.Euler (0, 0, 0),
			1.0f, CameraManager.Instance.GetCamera("shopPack"), gameObject, cb, true);

	}

	IEnumerator WaitAFrame()
	{
		yield return new WaitForEndOfFrame ();

		rawImage.texture = CameraManager.Instance.MakeRenderTexture ("shopPack", (int)rawImageRect.rect.width,(int)rawImageRect.rect.height, 24);
		VillageManager.Instance.shopPackHeroAnchor.gameObject.SetActive (true);
	}

	/// <summary>
	/// Scales the model so its bind-pose height fills the shop camera's vertical view at the
	/// model's depth.
	/// </summary>
	private void OnHeroInstantiated(GameObject heroObject, int loadKey) {

		// This can sometimes fail because the load of the model itself is asychronous and we could have a new
		//	load key by the time we actually get the model resource (because of the delay)
		if (loadKey != m_CurrentLoadKey) {
			Debug.Log ("[HERO WINDOW TEST] load canceled due to out of date load key.");
			GameObject.Destroy (heroObject);
			return;
		}

		m_CurrentLoadKey = -1; // If we get this far, turn off the loading spinner

		m_HeroObject = heroObject;
		m_HeroObject.name = "unit3dmodel";

		m_RotateUnit.SetLocator (VillageManager.Instance.shopPackHeroAnchor);

		// new better way to determine dimensions, but could be wrong if model animates 
		float top = 0, front = 0;
		this.GetModelDimensions(out top, out front);
		
		float modHeight = top;			// model height
		float modFront = 0.5f * front;		// center of the mass

		Camera cameraRef = CameraManager.Instance.GetCamera("shopPack");
		RotateCharacterCamera rotateCam = cameraRef.GetComponent<RotateCharacterCamera>();

		// this is a strange thing..if we don't use the transform.position directly (from cameraRef, not rotateRef),
		// then moving the model forward and back changes the frustum dimensions and that changes the scale.
		// This way stays constant, but may not working on other screen layouts, since
		// the camera is adjusted for our screen aspect l/r
		Vector3 camOrigin = (rotateCam != null ? rotateCam.GetOrigin() : cameraRef.transform.position);
		Vector3 camForward = (rotateCam != null ? rotateCam.GetForward() : cameraRef.transform.forward);

		// Distance is measured along the camera's forward axis rather than in a straight line, and
		// then reduced by half the model's front extent.
		Vector3 diff = m_HeroObject.transform.position - camOrigin;
		float dist = Vector3.Dot(diff, camForward);
		
		// adjust for model depth
		dist -= modFront;
		
		// construct frustrum vertical height at character pos
		float frustVertHalf = Core.Util.Tan(0.5f * cameraRef.fieldOfView) * dist;
		float frustHgt = 2 * frustVertHalf;
		
		// determine scale
		float scale = frustHgt / modHeight;
		// Scale is frustum height over model height, so a visible height of 4 units at that depth
		// and a model 2 units tall gives a scale of 2.
		m_HeroObject.transform.localScale = scale * Vector3.one;

		//optionally scale again if the character has a scale
		if (m_DisplayCharacter.shopScale > Core.Util.EPSILON) {
			// A positive shopScale replaces the computed scale instead of multiplying it.
			m_HeroObject.transform.localScale = m_DisplayCharacter.shopScale * Vector3.one;
		}
	}

	/// <summary>
	/// Takes the largest y and z over the shared-mesh vertices of every skinned mesh renderer in
	/// the hero, in mesh space.
	/// </summary>
	private void GetModelDimensions(out float top, out float front)
	{
		top = float.MinValue;
		front = float.MinValue;
		SkinnedMeshRenderer[] rends = m_HeroObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer rend in rends) {
			Vector3[] vertsBind = rend.sharedMesh.vertices;
			foreach (Vector3 v in vertsBind)
			{
				if(v.y > top) {
					top = v.y;
				}
				if(v.z > front) {
					front = v.z;
				}
			}
		}
	}

	private void GetModelDimensionsRecursive(Transform t, ref float top, ref float front)
	{
		Vector3 pos = t.position;
		if (pos.y > top) {
			top = pos.y;
		}
		if (pos.z < front) {
			front = pos.z;
		}
		foreach (Transform node in t)
		{
			GetModelDimensionsRecursive (node, ref top, ref front);
		}
	}

	/// <summary>
	/// Undoes what Setup and LoadHero created: the shop camera, the hero anchor, any pending load
	/// (key -1 makes a late callback discard its model) and the current model.
	/// </summary>
	void OnDisable()
	{
		if(CameraManager.Instance != null)
			CameraManager.Instance.DeactivateCamera ("shopPack");
		if (VillageManager.Instance != null && VillageManager.Instance.shopPackHeroAnchor != null)
			VillageManager.Instance.shopPackHeroAnchor.gameObject.SetActive(false);
		m_CurrentLoadKey = -1; // Stop Loading
		if (m_HeroObject != null) {
			Debug.Log ("[HERO WINDOW TEST] destroyed hero on close.");

			GameObject.Destroy(m_HeroObject);
		}
		MenuModelLoader.Unload3DModel(m_ClassID);
	}

	public void SetEnable(bool enable) {
		mainWindow.SetActive (enable);
	}

	public void ChangeTopConfig() {
		if (VillageManager.Instance != null) {
		}
	}

	/// <summary>
	/// The top gradient shows once the list is scrolled away from the top, and the bottom gradient
	/// while it is not at the bottom; the 0.99 and 0.01 margins hide them at the ends. With no
	/// scroll children both stay off.
	/// </summary>
	public void Scrolled() {
		if(m_ScrollingList.transform.childCount > 0) {
			m_TopGradient.SetActive(m_ScrollingRect.verticalNormalizedPosition <= 0.99f);
			m_BottomGradient.SetActive(m_ScrollingRect.verticalNormalizedPosition >= 0.01f);
		} else {
			m_TopGradient.SetActive(false);
			m_BottomGradient.SetActive(false);
		}
	}

	/// <summary>
	/// Decides on each village entry whether to show a pack popup. The chance comes from properties
	/// chosen by game mode and the last battle result, and the popup is skipped when a random value
	/// exceeds it, so a chance of 0.25 shows it about a quarter of the time.
	/// </summary>
	public override void OnEnterVillage()
	{
		if (IntroTutorialManager.isTutorial) {
			return;
		}
		
		// chance for village popup
		float spChance = 0;
		if (BattleInitData.gameMode == GameMode.RaidEvent) {
			spChance = GSProperties.ByIdAsFloat("shop preview chance");
		} else {
			spChance = GSProperties.ByIdAsFloat(BattleInitData.lastBattleWon ? "shop preview chance on win" : "shop preview chance on loss");
		}

		if (UnityEngine.Random.value > spChance) {
			return;
		}

		// iterate through packs
		List<GSStoreItems> packs = StoreDB.GetStoreItems ();
		packs = packs.OrderBy((va) => va.order).ToList ();
		// Packs are tried in ascending order, and a pack is skipped when village popups are not
		// allowed for it or it needs a key the user lacks.
		foreach (GSStoreItems si in packs) {
			// ignore this pack 
			if (!si.villagePopupAllowed || (si.villagePopupReqKey != 0 && !BlitzHelper.currentUser.HasKey(si.villagePopupReqKey))) {
				continue;
			}

			// check pack cooldown
			string key = Core.Str.Build( "menu_ShopPackPreview", si.id );
			// Each pack stores the timestamp of its next allowed popup under its own PlayerPrefs
			// key. The default is 0, so a pack never shown is not on cooldown.
			int nextAllowedPopup = PlayerPrefs.GetInt( key, 0 );
			if (DBTimeHelper.GetCurrentDBTimestamp() < nextAllowedPopup) {
				continue;
			}
			float cdHrs = GSProperties.ByIdAsFloat("shop preview cooldown hrs");
			// A cooldown of 1.5 hours becomes 5400 seconds, which is added to the current server
			// timestamp.
			int cdSec = Mathf.RoundToInt(cdHrs * 3600);
			int nextValidTime = (int)DBTimeHelper.GetCurrentDBTimestamp() + cdSec;
			Debug.Log( Core.Str.Build( "menu_ShopPackPreview.OnEnterVillage() Current time: ", DBTimeHelper.GetCurrentDBDateTime().ToString("MM/dd/yyyy HH:mm"), 
				" Cooldown duration: ", TimeStringConverter.SecToString(cdSec, TimeStringConverter.timeFormat.hourMinSec_Dashes),
				" On cooldown until: ", DBTimeHelper.ConvertToDateTime(nextValidTime).ToString("MM/dd/yyyy HH:mm")));
			// The cooldown is saved before the popup opens, and the break below means at most one
			// pack is queued per village entry.
			PlayerPrefs.SetInt (key, nextValidTime);

			// pop up pack menu
			StartCoroutine(OpenSelf (si));
			break;
		}

	}

	/// <summary>
	/// Waits one second, then queues the popup menu and calls Setup on it with the chosen pack.
	/// </summary>
	public IEnumerator OpenSelf (GSStoreItems si) {
	
		yield return new WaitForSeconds (1.0f);

		VillageManager.MenuQueue.Add<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview, delegate(menu_ShopPackPreview menu)
		{                                              
			menu.Setup(si);
		});
	}

}
