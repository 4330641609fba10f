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

		return Math.Max( 0, GetPurchaseLimit() - m_PurchaseCount );
	}

	// The item's own limit, raised by each VIP limit increase of its group that the player's VIP
	// points unlock.
	public int GetPurchaseLimit()
	{
		GSShopItem shopItem = ShopItem;
		if( shopItem == null )
		{
			return 0;
		}

		int limit = shopItem.Limit;
		int vipPoints = Singleton<VipManager>.Instance.VipPoints;
		foreach( GSVipShopItemLimit vipLimit in GSVipShopItemLimit.ByGroupID( shopItem.VipLimitGroup ) )
		{
			if( GSVipBenefit.GetHighestBenefitOfType( GSVipBenefit.BenefitType.ShopItemLimit, vipPoints, vipLimit.id ) != null )
			{
				limit += vipLimit.LimitIncrease;
			}
		}
		return limit;
	}

	// Some VIP tier raises the item's limit.
	public bool IsLimitAffectedByVip()
	{
		GSShopItem shopItem = ShopItem;
		return shopItem != null && GSVipShopItemLimit.ByGroupID( shopItem.VipLimitGroup ).Length > 0;
	}

	// The player's VIP points unlock a raise of the item's limit.
	public bool IsVipLimitActive()
	{
		GSShopItem shopItem = ShopItem;
		if( shopItem == null )
		{
			return false;
		}

		int vipPoints = Singleton<VipManager>.Instance.VipPoints;
		foreach( GSVipShopItemLimit vipLimit in GSVipShopItemLimit.ByGroupID( shopItem.VipLimitGroup ) )
		{
			if( GSVipBenefit.GetHighestBenefitOfType( GSVipBenefit.BenefitType.ShopItemLimit, vipPoints, vipLimit.id ) != null )
			{
				return true;
			}
		}
		return false;
	}

	// A hero (or hero pieces) offered through a VIP weight group: it only comes up in the shop
	// through the VIP event weights.
	public bool IsEventOnlyCharacter()
	{
		GSShopItem shopItem = ShopItem;
		if( shopItem == null )
		{
			return false;
		}

		bool isHero = shopItem.ContainsItemCategory( ItemCategory.Unit ) || shopItem.ContainsItemCategory( ItemCategory.UnitPiece );
		return isHero && GSVipShopItemWeight.ByGroupID( shopItem.VipWeightGroup ).Length > 0;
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
