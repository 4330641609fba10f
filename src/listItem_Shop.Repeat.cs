using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using Core;
using DB;
using I2.Loc;
using UI;

// For spot items in the Shop menu
public partial class listItem_Shop : MonoBehaviour
{
	public void Setup(GSStoreItems so, bool useFrontImage, itemSelected aCall, bool tutorialLocked = false)
	{
		txtCost.transform.parent.gameObject.SetActive(!GSGachaBox.IsTieredGacha(so.ID));
		this.tutorialLocked = tutorialLocked;

		m_StoreObj = so;
		if (txtName != null && so.localizedDisplayName != null)
		{
			txtName.text = so.localizedDisplayName.ToUpper();
		}
		if (txtDesc != null && so.localizedDescription != null)
		{
			txtDesc.text = so.localizedDescription;
		}

		if (txtQuantity != null && so.descQuantity > 0)
		{
			txtQuantity.text = "x" + StoreUtility.FormatStoreCostString(so.descQuantity.ToString());
		}
		if (imgBanner != null)
		{
			if (so.bgColor != Str.EMPTY)
				imgBanner.color = ColorConstants.FromHex(so.bgColor);
			else
				imgBanner.color = ColorConstants.storeLightBlue;
		}
		
		txtDescBanner.text = string.Empty;
		descBanner.SetActive(false);
		txtLimitBanner.text = string.Empty;
		limitBanner.SetActive(false);
		txtTimeBanner.text = string.Empty;
		timeBanner.SetActive(false);
		
		if (!string.IsNullOrEmpty(so.localizedBannerText))
		{
			descBanner.SetActive(true);
			txtDescBanner.text = so.localizedBannerText;
		}
		GSStoreEventItem eventDefinition = so.storeEventItem;
		if (eventDefinition != null)
		{
			bool hasSlashedText = eventDefinition.quantitySlashed > 0;
			if (txtQuantity != null)
			{
				txtQuantity.gameObject.SetActive(!hasSlashedText);
			}
			if (txtQuantityOverrideSlashed != null)
			{
				txtQuantityOverrideSlashed.gameObject.SetActive(hasSlashedText);
				txtQuantityOverrideSlashed.text = "x" + StoreUtility.FormatStoreCostString(eventDefinition.quantitySlashed.ToString());
			}
			if (txtQuantityOverride != null)
			{
				txtQuantityOverride.gameObject.SetActive(hasSlashedText);
				txtQuantityOverride.text = txtQuantity.text;
			}
			if (descBanner != null)
			{
				if (hasSlashedText)
				{
					descBanner.SetActive(false);
				}
			}
			if (bonusBanner != null)
			{
				bonusBanner.SetActive(eventDefinition.bonusText != null && eventDefinition.bonusPercent > 0);
			}
			if (txtBonusBanner != null)
			{
				txtBonusBanner.text = eventDefinition.localizedBonusText;
			}
			if (eventDefinition.bonusBgColor != null && bonusBanner != null)
			{
				bonusBanner.GetComponent<Image>().color = ColorConstants.FromHex(eventDefinition.bonusBgColor);
			}
			if (eventDefinition.timerBgColor != null && timeBanner != null)
			{
				timeBanner.GetComponent<Image>().color = ColorConstants.FromHex(eventDefinition.timerBgColor);
			}
		}
		
		if (so.storeEvent != null)
		{
			if (so.storeEvent.daily < 1)
			{
				limitTime = so.GetTimeLeft();
			}
			else if (so.storeEvent.daily  == 1)
			{
				limitTime = DBTimeHelper.NextUTCMidnightTimestamp(0) - DBTimeHelper.GetCurrentDBTimestamp();
			}
		}
		
		timeBanner.SetActive(limitTime > Mathf.Epsilon);
		
		if (so.limit > 0)
		{
			limitBanner.SetActive(true);
			txtLimitBanner.text = ScriptLocalization.TXT_SCRIPTS_Shop_Limit + " " + so.limit;
		}
		
		buyCost = new CraftingDB.CraftCosts();
		//populate buyCost, gacha boxes use their own cost when one is set
		if(GSGachaBox.IsGachaBox(m_StoreObj.ID))
		{
			GSGachaBox gacha = GSGachaBox.ByStoreItemID(m_StoreObj.ID);
			if(gacha.Cost <= 0 && !gacha.CurrencyType.HasValue && gacha.CostItem <= 0)
				buyCost = StoreDB.CalculateCraftCosts(m_StoreObj);
			else
			{
				buyCost = new CraftingDB.CraftCosts();
				if(!gacha.CurrencyType.HasValue)
					buyCost.AddItemCost(gacha.CostItem, gacha.Cost);
				else 
					buyCost.AddCurrencyCost((int)gacha.CurrencyType.Value, gacha.Cost);
			}
		}
		else
		{
			buyCost = StoreDB.CalculateCraftCosts(so);
		}
		if (buyCost != null)
		{
			StoreDB.DisplayCost(buyCost, spriteCurrencyType, txtCost);
		}
		
		myCallBack = aCall;
		
		if (so.IAPID != 0)
		{
			spriteCurrencyType.gameObject.SetActive(false);
#if UNITY_ANDROID
			GSIAPDataAndroid androidIAP = StoreDB.GetAndroidIAP(so.IAPID);
			if (androidIAP != null)
			{
				SetupIAPAndroid(so, androidIAP, FindObjectOfType<VALBEVIK.IAPPurchaser>().GetProductMetadata(androidIAP.productID));
			}
			else
			{
				Debug.LogError("[listItem_Shop.cs] no android IAP found for IAPID: " + so.IAPID, null);
			}
#endif
		}

		SetupVipPoints();

		UI.Util.SetShopItemImage(itemAvatar, so, useFrontImage, false);
	}
	
	private void SetupVipPoints()
	{
		bool isSetup = false;

		if (IsIAPItem() && m_StoreObj.tabID == 3)
		{
			if (m_VipPointsText != null)
			{
				if (m_IAPObj == null && m_IAPAndroid == null)
				{
					return;
				}

				int compareID = m_IAPObj ==  null ? m_IAPAndroid.IAPID : m_IAPObj.IAPID;
				GSIAP gsIAP = GSStaticData<GSIAP>.ByID(compareID.ToString());
				isSetup = gsIAP != null && gsIAP.vipPoints > 0;
				if (isSetup)
				{
					m_VipPointsText.text = gsIAP.vipPoints.ToString();
				}
			}
		}
		else if (m_VipPointsContainer != null)
		{
			m_VipPointsContainer.SetActive(false);
		}
	}
	
	public bool IsIAPItem()
	{
		if (m_IAPAndroid != null || m_IAPObj != null)
		{
			if (m_IAPAndroid != null && m_IAPAndroid.IAPID > 0)
			{
				return true;
			}
			else if (m_IAPObj != null && m_IAPObj.IAPID > 0)
			{
				return true;
			}
		}
		return false;
	}
	
	private void SetupIOSIAP(GSStoreItems storeObj, GSIAPDataIOS iosiap, UnityEngine.Purchasing.ProductMetadata metadata)
	{
		m_IAPObj = iosiap;
		
		//Quantity
		txtQuantity.text = string.Empty;
		
		//Name
		if (txtName != null && storeObj.displayName != null)
		{
			txtName.text = storeObj.localizedDisplayName;
		}
		
		//Desc
		if (txtDesc != null && storeObj.desc != null)
		{
			txtDesc.text = storeObj.desc;
		}
		
		//Quantity Desc
		if (txtQuantity != null & storeObj.descQuantity > 0)
		{
			txtQuantity.text = "x" + storeObj.descQuantity;
		}
		
		
		//Cost Icon
		spriteCurrencyType.gameObject.SetActive(false);
		//Cost Text
		if (metadata != null)
		{
			txtCost.text = metadata.localizedPriceString;
		}
		
		itemAvatar.SetSprite("Shop_CrownHeap", true);
		
		CurrencyChanged(0, 0, string.Empty);
	}
	
	private void SetupIAPAndroid(GSStoreItems storeObj, GSIAPDataAndroid androidIAP, UnityEngine.Purchasing.ProductMetadata metadata)
	{
		m_IAPAndroid = androidIAP;
		
		//Crown icon
		itemAvatar.SetSprite("Shop_CrownHeap", true);
		
		//Quantity
		txtQuantity.text = string.Empty;
		
		//Name
		if (txtName != null && storeObj.displayName != null)
		{
			txtName.text = storeObj.localizedDisplayName;
		}
		
		//Desc
		if (txtDesc != null && storeObj.desc != null)
		{
			txtDesc.text = storeObj.desc;
		}
		
		//Quantity Desc
		if (txtQuantity != null & storeObj.descQuantity > 0)
		{
			txtQuantity.text = "x" + storeObj.descQuantity;
		}
		
		
		//Cost Icon
		spriteCurrencyType.gameObject.SetActive(false);
		//Cost Text
		if (metadata != null)
		{
			txtCost.text = metadata.localizedPriceString;
		}
		
		CurrencyChanged(0, 0, string.Empty);
	}

	private void Update()
	{
		if (timeBanner.activeSelf)
		{
			if (limitTime >= 0)
			{
				limitTime -= Time.deltaTime;
				string tmp = TimeStringConverter.SecToString((int)limitTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
				txtTimeBanner.text = tmp;
			}
			
			if (limitTime <= 0)
			{
				txtTimeBanner.text = ScriptLocalization.TXT_SCRIPTS_Shop_LastChance;
			}
		}
	}
	
	public GSStoreItems GetStoreObj()
	{
		return m_StoreObj;
	}
	
	public void Button_buy()
	{
		current = transform;
		
		if (tutorialLocked)
		{
			Debug.LogWarning("[IAP TEST] TUTORIAL LOCK", null);
			return;
		}
		
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		
		//call the IAP purchase or a item purchase
		
		if (m_StoreObj.tabID == 3)	//is IAP Purchase
		{
			
			if (m_IAPObj != null && !string.IsNullOrEmpty(m_IAPObj.productID))
			{
				Singleton<ShopPurchaseManager>.Instance.BuyGSIAPDataIOS(m_IAPObj.productID, m_StoreObj, null);
			}
			else if (m_IAPAndroid != null && !string.IsNullOrEmpty(m_IAPAndroid.productID))
			{
				Singleton<ShopPurchaseManager>.Instance.BuyIAPAndroid(m_IAPAndroid.productID, m_StoreObj, null);
			}
			else if (myCallBack != null)
			{
				myCallBack(this);
			}
		}
		else
		{
			if (m_StoreObj != null && GSGachaBox.IsGachaBox(m_StoreObj.ID))
			{
				if(GSGachaBox.IsTieredGacha(m_StoreObj.ID))
				{
					var box = GSGachaBox.ByStoreItemID(m_StoreObj.ID);
					VillageManager.Instance.OpenMenu<Menu_TieredGacha>
						(VillageManager.MenuType.Menu_EventTieredGacha,
							menu=>menu.Init(box.tierIndex.Value)
						);
				}
				else
				{
					VillageManager.Instance.OpenMenu<menu_GachaBox>
					(VillageManager.MenuType.Menu_EventGachaBox,
						menu => menu.Setup(m_StoreObj)
					);
				}
				return;
			}


			List<CraftingDB.QuantityChanceItem> flattenChanceItems = CraftingDB.FlattenStoreItemQC(m_StoreObj);

			bool showingPreview = false;

			if (flattenChanceItems != null && flattenChanceItems.Count > 0) {
				foreach (CraftingDB.QuantityChanceItem cqi in flattenChanceItems) {
					if (cqi.chance < 1.0f) {
						Debug.Log ("SKIPPING!", null);
						showingPreview = true;

						break;
					}
				}
			}

			if ((m_IAPObj != null && !string.IsNullOrEmpty (m_IAPObj.productID) || !m_StoreObj.useTextDescriptionPopup)
				&& !showingPreview) { // Show preview menu if there is a preview to show
					
				VillageManager.Instance.OpenMenu<menu_ShopPackPreview> (VillageManager.MenuType.Menu_ShopPackPreview, preview => preview.Setup (m_StoreObj));
			} else if ((m_IAPAndroid != null && !string.IsNullOrEmpty (m_IAPAndroid.productID) || !m_StoreObj.useTextDescriptionPopup) 
				&& !showingPreview) { // Show preview menu if there is a preview to show
				VillageManager.Instance.OpenMenu<menu_ShopPackPreview> (VillageManager.MenuType.Menu_ShopPackPreview, preview => preview.Setup (m_StoreObj));
			} else if (myCallBack != null) {
				myCallBack (this);
			}

		}
	}
	
	private void CurrencyChanged(long crownChange, long coinChange, string source)
	{
		if (m_StoreObj == null || buyCost == null)
		{
			return;
		}
		
		if (!StoreDB.CanAfford(buyCost, false))
		{
			txtCost.color = ColorConstants.outOfResources;
		}
		else
		{
			txtCost.color = Color.white;
		}
		
	}
	
	// public for updating from cloud currency fetch, will not be called from a CurrencyManager updates
	public void CurrencyUpdated()
	{
		if(buyCost != null && !StoreDB.CanAfford(buyCost, false)) { 
			txtCost.color = ColorConstants.outOfResources;			
		}
	}

	private void OnEnable()
	{
		CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
	}

	private void OnDisable()
	{
		CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
	}
}
