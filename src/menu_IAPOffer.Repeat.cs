/*
 * Shows a timed store offer. Setup fills in the name, icon, price and reward list, then sets a
 * flag that lets Update run the countdown. Buying disables the button and sends the stored iOS or
 * Android product to ShopPurchaseManager. The callback re-enables the button only on failure.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DB;
using VALBEVIK;

public partial class menu_IAPOffer : GameMenu, IGameMenu
{
	public void Setup(GSStoreItems storeObj, int timeLeft, GSIAPDataIOS IAPObj = null, GSIAPDataAndroid IAPAndroid = null)
	{
		// Null arguments keep any product stored by an earlier Setup call.
		if (IAPObj != null) m_IAPObj = IAPObj;
		if (IAPAndroid != null) m_IAPAndroid = IAPAndroid;

		m_TxtItemName.text = storeObj.localizedDisplayName;
		m_SelectedStoreObj = storeObj;
		m_ItemIcon.SetSprite(storeObj.image, false);

		List<CraftingDB.QuantityChanceItem> flattened = CraftingDB.FlattenStoreItemQC(storeObj);
		SpawnListItems(flattened);

		m_TimeLeft = timeLeft;
		if (m_TimeLeft <= 0)
		{
			m_TxtTimeLeft.text = string.Empty;
		}

		m_TxtCost.text = GameObject.FindObjectOfType<IAPPurchaser>().GetProductMetadata(IAPAndroid.productID).localizedPriceString;
		m_SetupDone = true;
	}

	public void Button_Buy()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		BuyIAP();
	}

	private void SpawnListItems(List<CraftingDB.QuantityChanceItem> possibleRewards)
	{
		List<CraftingDB.QuantityChanceItem> newPossibleRewards = new List<CraftingDB.QuantityChanceItem>();

		foreach (var item in possibleRewards)
		{
			// Category 26 entries are not shown themselves. Their contents are collected and
			// spawned by one recursive call after this loop.
			if (item.item.category == 26)
			{
				newPossibleRewards.AddRange(CraftingDB.FlattenMultipurposeQC(item.item.name_id));
				continue;
			}

			// Category 10 items show ItemDB.CurrencyAmount instead of maxQuantity. Entries with no
			// positive amount are skipped, and so is category 5.
			int num2 = item.item.category == 10 ? ItemDB.CurrencyAmount(item.item.ID) : item.maxQuantity;

			if (num2 <= 0 || item.item.category == 5)
				continue;
			int limit_amt = -1;
			// For example, min 1 and max 3 passes a limit of 3, while equal min and max passes -1.
			if (item.maxQuantity > item.minQuantity)
				limit_amt = item.maxQuantity;
			RectTransform comp = null;
			if (item.currencyType != ItemDB.CurrencyType.NONE)
				comp = listItem_SpecialOfferItem.InstantiateAsGeneric(ItemDB.CurrencySpritePath(item.currencyType, false), num2, item.item, -1, m_SelectedStoreObj).GetComponent<RectTransform>();
			else
				comp = listItem_SpecialOfferItem.InstantiateAsItem(ItemDB.GetItem(item.item.ID), num2, limit_amt, m_SelectedStoreObj).GetComponent<RectTransform>();
			m_ScrollboxRewards.AddItem(comp);
		}
		if (newPossibleRewards.Count > 0)
		{
			SpawnListItems(newPossibleRewards);
		}
	}

	private void BuyIAP()
	{
		m_ButtBuy.interactable = false;

		// If both products are set, the iOS one wins. If neither is set, the button stays
		// disabled.
		if (m_IAPObj != null )
			ShopPurchaseManager.Instance.BuyGSIAPDataIOS(m_IAPObj.productID, m_SelectedStoreObj, IAPCompleteLocal);
		else if (m_IAPAndroid != null)
			ShopPurchaseManager.Instance.BuyIAPAndroid(m_IAPAndroid.productID, m_SelectedStoreObj, IAPCompleteLocal);
	}

	private void IAPCompleteLocal(bool success)
	{
		if (!success)
		{
			m_ButtBuy.interactable = true;
		}
	}

	private void Update()
	{
		// The menu closes on any frame where the tutorial is active.
		if (IntroTutorialManager.isTutorial)
		{
			CloseMenu();
		}

			if (m_SetupDone && m_TimeLeft > 0)
			{
				m_TimeLeft -= UnityEngine.Time.deltaTime;
				m_TxtTimeLeft.text = ScriptLocalization.TXT_SCRIPTS_Shop_TimeLeft + " " + TimeStringConverter.SecToString((int)m_TimeLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
				// On reaching zero, the text switches to the last-chance string, and the guard
				// stops later updates.
				if (m_TimeLeft <= 0)
				{
					m_TxtTimeLeft.text = ScriptLocalization.TXT_SCRIPTS_Shop_LastChance;
				}
			}
	}

	public void ChangeTopConfig()
	{
	}
}
