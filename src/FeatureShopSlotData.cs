using System;

using Newtonsoft.Json;

[Serializable]
public class FeatureShopSlotData
{
	[JsonProperty( "slotIndex" )]
	private int m_SlotIndex;

	[JsonProperty( "shopItemID" )]
	private string m_ShopItemID = string.Empty;

	[JsonProperty( "purchaseCount" )]
	private int m_PurchaseCount;

	[JsonIgnore]
	public int SlotIndex => m_SlotIndex;

	[JsonIgnore]
	public string ShopItemID => m_ShopItemID;

	[JsonIgnore]
	public GSShopItem ShopItem => GSStaticData<GSShopItem>.ByID( m_ShopItemID );

	public void UpdateFromServer( FeatureShopSlotData fromServer )
	{
		m_ShopItemID = fromServer.m_ShopItemID;
		m_PurchaseCount = fromServer.m_PurchaseCount;
	}

	public int GetPurchasesRemaining()
	{
		GSShopItem shopItem = ShopItem;
		if( shopItem == null )
		{
			return 0;
		}

		return Math.Max( 0, shopItem.Limit - m_PurchaseCount );
	}

	// The slot is paid for in its shop's currency item.
	public bool CanAffordPurchase()
	{
		GSShopItem shopItem = ShopItem;
		if( shopItem == null || shopItem.Shop == null || shopItem.Shop.CurrencyItem == null )
		{
			return false;
		}

		int owned = 0;
		BlitzHelper.currentUser.items.TryGetValue( shopItem.Shop.CurrencyItem.ID, out owned );
		return owned >= shopItem.ShopCurrencyCost;
	}
}
