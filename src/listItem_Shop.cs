/*
 * Fills one shop entry from a store item record and routes its buy button. Setup first resets the
 * banners. It then adds the description banner, the store-event overrides (struck-through
 * quantity, bonus and timer colours), the countdown and purchase-limit banners, and the cost,
 * taken from a gacha box's own price or from the store database. For real-money items it shows the
 * platform product's localized price. Update counts the timer down each frame, and Button_buy
 * chooses between a platform purchase, a gacha menu, a pack preview or the caller's callback.
 * While enabled, the entry listens for currency updates and recolours the cost by affordability.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using VALBEVIK;
using UnityEngine.Purchasing;
public class listItem_Shop : MonoBehaviour {

	/// <summary>
	/// Signature of the callback Setup receives. Button_buy passes this entry back through it when
	/// no more specific purchase flow applies.
	/// </summary>
	public delegate void itemSelected(listItem_Shop shopListItem);

	public GSStoreItems m_StoreObj;
	public GSIAPDataIOS m_IAPObj;
	public GSIAPDataAndroid m_IAPAndroid;

	[SerializeField] private Image imgBanner;
	[SerializeField] private Text txtName;
	[SerializeField] private Text txtDesc;
	[SerializeField] private Text txtQuantity;
	[SerializeField] private Text txtQuantityOverrideSlashed;
	[SerializeField] private Text txtQuantityOverride;
	[SerializeField] private Text txtCost;
	[SerializeField] private Text txtDescBanner;
	[SerializeField] private Text txtLimitBanner;
	[SerializeField] private Text txtTimeBanner;
	[SerializeField] private Text txtBonusBanner;
	[SerializeField] private GameObject descBanner;
	[SerializeField] private GameObject timeBanner;
	[SerializeField] private GameObject limitBanner;
	[SerializeField] private GameObject bonusBanner;
	[SerializeField] private SpriteSwapper		spriteCurrencyType;
	[SerializeField] private SpriteSwapper      itemAvatar;
    [SerializeField] private GameObject m_VipPointsContainer;
    [SerializeField] private Text m_VipPointsText;

	private ServerCallHandler m_callbackHold;
	private itemSelected myCallBack;
	/// <summary>
	/// Price built in Setup. CurrencyChanged and CurrencyUpdated check it against the player's
	/// resources to colour txtCost.
	/// </summary>
	private DB.CraftingDB.CraftCosts buyCost;
	/// <summary>
	/// Seconds left on the time banner, set in Setup from the store event and decremented by
	/// Update. The banner is shown only while this is above zero at setup time.
	/// </summary>
	private float limitTime;
	private bool tutorialLocked;
	/// <summary>
	/// Static, so it is shared by every entry: it holds the transform of whichever entry last had
	/// its buy button pressed.
	/// </summary>
	private static Transform current;

	public void Setup(GSStoreItems so , bool useFrontImage , itemSelected aCall, bool tutorialLocked = false)
	{
		// Tiered gacha items hide the whole cost area; every other item shows it.
		txtCost.transform.parent.gameObject.SetActive(!GSGachaBox.IsTieredGacha(so.ID));
		this.tutorialLocked = tutorialLocked;

		m_StoreObj = so;

		//-- required
		if(txtName != null && so.localizedDisplayName != null)
			txtName.text = so.localizedDisplayName.ToUpper();

		//-- desc
		if(txtDesc != null && so.localizedDescription != null)
			txtDesc.text = so.localizedDescription;

		//-- quantity
		if (txtQuantity != null && so.descQuantity > 0) {
			txtQuantity.text = "x" + StoreUtility.FormatStoreCostString(so.descQuantity.ToString());
		}

		//-- ribbon Color
		if (imgBanner != null) {
			// An empty bgColor falls back to the default light-blue ribbon; any other value is
			// parsed as a hex colour.
			if (so.bgColor != Core.Str.EMPTY) {
				imgBanner.color = ColorConstants.FromHex (so.bgColor);
			}else{
				imgBanner.color = ColorConstants.storeLightBlue;
			}
		}

		//-- banner
		txtDescBanner.text = string.Empty;
		// All three banners are cleared first, so an entry set up again for another item does not
		// keep the previous item's banners.
		descBanner.SetActive (false);
		txtLimitBanner.text = string.Empty;
		limitBanner.SetActive (false);
		txtTimeBanner.text = string.Empty;
		timeBanner.SetActive (false);

		//-- desc banner
		if (!string.IsNullOrEmpty(so.localizedBannerText)) {
			descBanner.SetActive (true);
			txtDescBanner.text =  so.localizedBannerText;
		}

		//== Store Event ==, don't move this Event stuff to StoreUtility, this is needed earlier for the desc banner
		var _storeEventItem = so.storeEventItem;
		if (_storeEventItem != null) {
			// A positive slashed quantity switches to strikethrough mode. The normal quantity is
			// hidden, the slashed number and the override are shown, and the description banner is
			// suppressed. The override reuses the quantity text built above.
			var _needStrikethrough = _storeEventItem.quantitySlashed > 0;
			// -- disable normal descQuantity
			if(txtQuantity != null)
				txtQuantity.gameObject.SetActive(!_needStrikethrough);

			if (txtQuantityOverrideSlashed != null) {
				txtQuantityOverrideSlashed.gameObject.SetActive(_needStrikethrough);
				txtQuantityOverrideSlashed.text = "x" + StoreUtility.FormatStoreCostString(_storeEventItem.quantitySlashed.ToString());
			}
			if (txtQuantityOverride != null) {
				txtQuantityOverride.gameObject.SetActive(_needStrikethrough);
				txtQuantityOverride.text = txtQuantity.text;
			}

			//-- no need show desc banner since it is strikethrough
			if (descBanner != null && _needStrikethrough == true) {
				descBanner.SetActive (false);
			}

			if (bonusBanner != null) {
				// The bonus banner appears only when the event has bonus text and a positive bonus
				// percentage.
				bonusBanner.SetActive (_storeEventItem.bonusText != null && _storeEventItem.bonusPercent > 0);
			}
			if (txtBonusBanner != null) {
				txtBonusBanner.text = _storeEventItem.localizedBonusText;
			}
			if (_storeEventItem.bonusBgColor != null && bonusBanner != null) {
				bonusBanner.GetComponent<Image>().color = ColorConstants.FromHex (_storeEventItem.bonusBgColor);
			}

			if (_storeEventItem.timerBgColor != null && timeBanner != null) {
				timeBanner.GetComponent<Image> ().color = ColorConstants.FromHex (_storeEventItem.timerBgColor);
			}
		}

		if (so.storeEvent != null) {
			// A daily value below 1 uses the item's own remaining time. A value of exactly 1
			// counts down to the next UTC midnight. Any other value leaves limitTime as it was.
			if (so.storeEvent.daily < 1) {
				limitTime = so.GetTimeLeft ();
			} else if (so.storeEvent.daily == 1) {
				// What I'm doing is not pretty, but will have to do since our store time system has some weirdness, and
				// server doesn't send this info
				limitTime = DBTimeHelper.NextUTCMidnightTimestamp (0) - DBTimeHelper.GetCurrentDBTimestamp ();
			}
		}
		// Comparing with Mathf.Epsilon keeps the banner hidden for a zero or negative time.
		timeBanner.SetActive (limitTime > Mathf.Epsilon);

		// A positive limit shows the localized limit label followed by a space and the number; a
		// limit of 3 ends in " 3".
		if (so.limit > 0) {
			limitBanner.SetActive (true);
			txtLimitBanner.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Shop_Limit + " " + so.limit;
		}

		//Check Cost
		buyCost = new DB.CraftingDB.CraftCosts ();

        //-- set cost
		if (GSGachaBox.IsGachaBox(m_StoreObj.ID))
        {
			// A box with no cost, no currency type and no cost item falls back to the database
			// cost. Otherwise it costs gb.Cost of item gb.CostItem when there is no currency type,
			// or gb.Cost of that currency.
			GSGachaBox gb = GSGachaBox.ByStoreItemID(m_StoreObj.ID);
            if (gb.Cost <= 0 && gb.CurrencyType == null && gb.CostItem <= 0)
            {
                //This is for old data, before we added currency type and cost item to the box
                buyCost = DB.StoreDB.CalculateCraftCosts(m_StoreObj);
            }
            else
            {
                buyCost = new DB.CraftingDB.CraftCosts();
                if (gb.CurrencyType == null)
                    buyCost.AddItemCost(gb.CostItem, gb.Cost);
                else
                    buyCost.AddCurrencyCost((int)gb.CurrencyType.Value, gb.Cost);
            }
        }
        else
			buyCost = DB.StoreDB.CalculateCraftCosts(so);
        //-- set cost done

		//Display Cost
		if (buyCost != null){
			DB.StoreDB.DisplayCost (buyCost, spriteCurrencyType, txtCost);

		}

		myCallBack = aCall;

		// Real-money items hide the currency sprite. Only the Android IAP table is consulted here.
		// SetupIAPAndroid replaces the cost text drawn above with the price from the IAPPurchaser
		// product metadata.
		if (so.IAPID != 0) {
			spriteCurrencyType.gameObject.SetActive (false);
			GSIAPDataAndroid _androidIAP = DB.StoreDB.GetAndroidIAP(so.IAPID);
			if (_androidIAP != null) {
				SetupIAPAndroid (so, _androidIAP, GameObject.FindObjectOfType<IAPPurchaser>().GetProductMetadata(_androidIAP.productID));
			}else{
				Debug.LogError("[listItem_Shop.cs] no android IAP found for IAPID: " + so.IAPID);
			}
		}

        // This runs after the IAP setup because it reads m_IAPAndroid, which SetupIAPAndroid
        // assigns.
        SetupVipPoints();

		//Display Image
		UI.Util.SetShopItemImage (itemAvatar, so, useFrontImage);

	}

    /// <summary>
    /// Only IAP items in the currencies tab show VIP points. The points come from the GSIAP record
    /// for the iOS ID if present, otherwise the Android ID. The text is left as it is when that
    /// record has no positive points. Any other item hides the container.
    /// </summary>
    private void SetupVipPoints() {

        if(IsIAPItem() && m_StoreObj.tabID == (int)menu_Shop.StoreCategory.currencies) {
            if (m_VipPointsText != null) {

                if(m_IAPObj == null && m_IAPAndroid == null) {
                    return;
                }

                int iapID = m_IAPObj != null ? m_IAPObj.IAPID : m_IAPAndroid.IAPID;

                GSIAP iapInfo = GSStaticData<GSIAP>.ByID( iapID.ToString());
                if(iapInfo == null || iapInfo.vipPoints <= 0) {
                    return;
                }

                m_VipPointsText.text = iapInfo.vipPoints.ToString();
            }
        }else if(m_VipPointsContainer != null) {
            m_VipPointsContainer.SetActive(false);
        }
    }

	/// <summary>
	/// True when either platform record is present with a positive IAPID.
	/// </summary>
	public bool IsIAPItem(){
		if (m_IAPAndroid != null || m_IAPObj != null) {
			if (m_IAPAndroid != null && m_IAPAndroid.IAPID > 0) {
				return true;
			}
			if (m_IAPObj != null && m_IAPObj.IAPID > 0) {
				return true;
			}
		}
		return false;
	}


	/// <summary>
	/// Counterpart of SetupIAPAndroid that stores an iOS record and shows the same platform price
	/// and icon.
	/// </summary>
	void SetupIOSIAP(GSStoreItems storeObj, GSIAPDataIOS iosiap, ProductMetadata metadata)
	{
		m_IAPObj = iosiap;
		txtQuantity.text = string.Empty;
		//-- required
		if(txtName != null && storeObj.displayName != null)
			txtName.text = storeObj.localizedDisplayName;

		//-- desc
		if(txtDesc != null && storeObj.desc != null)
			txtDesc.text = storeObj.desc ;

		//-- quantity
		if(txtQuantity != null & (storeObj.descQuantity > 0))
			txtQuantity.text = "x"+ storeObj.descQuantity ;

		spriteCurrencyType.gameObject.SetActive (false);
		if (metadata != null) {
			txtCost.text = metadata.localizedPriceString;
		}

		itemAvatar.SetSprite ("Shop_CrownHeap");

		// A zero-amount currency change recolours the cost against the current balance.
		CurrencyChanged (0, 0, string.Empty);
	}


	void SetupIAPAndroid(GSStoreItems storeObj, GSIAPDataAndroid androidIAP, ProductMetadata metadata)
	{
		m_IAPAndroid = androidIAP;
		txtQuantity.text = string.Empty;
		//-- required
		if(txtName != null && storeObj.displayName != null)
			txtName.text = storeObj.localizedDisplayName;

		//-- desc
		if(txtDesc != null && storeObj.desc != null)
			txtDesc.text = storeObj.desc ;

		//-- quantity
		if(txtQuantity != null & (storeObj.descQuantity > 0))
			txtQuantity.text = "x"+ storeObj.descQuantity ;

		spriteCurrencyType.gameObject.SetActive (false);
		if (metadata != null) {
			txtCost.text = metadata.localizedPriceString;
		}
		itemAvatar.SetSprite ("Shop_CrownHeap");

		CurrencyChanged (0, 0, string.Empty);
	}

	void Update()
	{
		if(timeBanner.activeSelf)
		{
			// The timer is decremented only while it is not negative. With 0.01 s left and a 0.016
			// s frame it becomes -0.006, shows 0, and is then overwritten by the last-chance
			// label. On later frames it stays negative, so the label remains.
			if (limitTime >= 0) {
				limitTime -= Time.deltaTime;
				string time = TimeStringConverter.SecToString ((int)limitTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
				txtTimeBanner.text = time;
			}

			if (limitTime <= 0)
			{
				//Replaces it with LAST CHANCE
				txtTimeBanner.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Shop_LastChance;
			}
		}
	}

	public GSStoreItems GetStoreObj(){
		return m_StoreObj;
	}

	public void Button_buy()
	{
		// Recorded even when the tutorial lock then blocks the purchase.
		current = transform;

		if (this.tutorialLocked) {
			Debug.LogWarning("[IAP TEST] TUTORIAL LOCK");
			return;
		}
		Singleton<AudioManager>.Instance.PlayButtonSound (AudioManager.ButtonType.GENERIC);

		// Currency-tab items buy through the platform store when a product ID exists, checking iOS
		// first and then Android. Without a product ID the caller's callback runs. This branch
		// always returns.
		if (m_StoreObj.tabID == (int)menu_Shop.StoreCategory.currencies) {
			if (m_IAPObj != null && !string.IsNullOrEmpty (m_IAPObj.productID)) {
				ShopPurchaseManager.Instance.BuyGSIAPDataIOS (m_IAPObj.productID, m_StoreObj, null);
			}else if(m_IAPAndroid != null && !string.IsNullOrEmpty(m_IAPAndroid.productID)){
				ShopPurchaseManager.Instance.BuyIAPAndroid (m_IAPAndroid.productID, m_StoreObj, null );
			}else{
				if(myCallBack != null)
					myCallBack(this);
			}
			return;
		}
		else {
			// Gacha boxes open their own menu instead: tiered boxes open the tiered gacha menu at
			// the box's tier index, other boxes open the gacha box menu.
			if (m_StoreObj != null && GSGachaBox.IsGachaBox (m_StoreObj.ID))
            {
				if (GSGachaBox.IsTieredGacha (m_StoreObj.ID)) {
					GSGachaBox gb = GSGachaBox.ByStoreItemID (m_StoreObj.ID);
					VillageManager.Instance.OpenMenu<Menu_TieredGacha> (VillageManager.MenuType.Menu_EventTieredGacha, (menu) => {
						menu.Init (gb.tierIndex.Value);
					});
				} else {
					VillageManager.Instance.OpenMenu<menu_GachaBox> (VillageManager.MenuType.Menu_EventGachaBox, (menu) => { menu.Setup (m_StoreObj); });
				}
				return;
			}

			// Any flattened reward with a chance below 1 marks a randomised pack, which skips the
			// preview.
			List<DB.CraftingDB.QuantityChanceItem> backFill = DB.CraftingDB.FlattenStoreItemQC (m_StoreObj);

            bool _qcSampleUnlockAvailalbe = false;
			if (backFill != null && backFill.Count > 0) {
				foreach (var i in backFill) {
					if (i.chance < 1.0f) {
						// The item is a gacha box, and we invoke the callback below
						Debug.Log("SKIPPING!");
                        _qcSampleUnlockAvailalbe = true;
                        break;
					}
				}
			}
            
            // Items with a product ID, or without the text-description popup, open the pack
            // preview unless they hold a random reward. Every other case reaches the callback
            // below.
            if ((m_IAPObj != null && !string.IsNullOrEmpty(m_IAPObj.productID)) ||
               (m_IAPAndroid != null && !string.IsNullOrEmpty(m_IAPAndroid.productID)) ||
                !m_StoreObj.useTextDescriptionPopup) {

                if (!_qcSampleUnlockAvailalbe)
                {
                    VillageManager.Instance.OpenMenu<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview, (preview) => {
                        preview.Setup(m_StoreObj);
                    });
                    return;
                }
            }

			
		}

		if(myCallBack != null)
			myCallBack(this);
	}

	/// <summary>
	/// Matches the CurrencyManager.OnCurrencyUpdate signature. The amounts and source are ignored;
	/// only whether buyCost is affordable decides the colour.
	/// </summary>
	private void CurrencyChanged(long crownChange, long coinChange, string source){
		if (m_StoreObj == null || buyCost == null) {
			return;
		}
		if (!DB.StoreDB.CanAfford (buyCost, false)) {
			txtCost.color = ColorConstants.outOfResources;
		} else
			txtCost.color = Color.white;
	}
    // In case there no new crwon update comming after this resource change
    public void CurrencyUpdated() {
        // Unlike CurrencyChanged, this only sets the out-of-resources colour and leaves the colour
        // unchanged when the cost is affordable.
        if(buyCost != null && !DB.StoreDB.CanAfford(buyCost, false)) {
            txtCost.color = ColorConstants.outOfResources;
        }
    }
    /// <summary>
    /// The subscription lasts only while the entry is enabled; OnDisable removes it.
    /// </summary>
    void OnEnable(){
		CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
	}

	void OnDisable(){
		CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
	}
}
