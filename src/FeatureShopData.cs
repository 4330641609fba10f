/*
 * JSON-backed state for one feature shop: its shop ID, the Unix timestamp of the next free
 * refresh, and its slots. The derived properties look up the GSShop and compare the refresh time
 * with the DB clock, so TimeToFreeRefresh goes negative once the free refresh is due.
 * UpdateFromServer copies the timestamp and updates slots with matching SlotIndex; the shop ID and
 * unmatched slots stay as they are.
 */
using System;

using Newtonsoft.Json;

[Serializable]
public class FeatureShopData
{
	[JsonProperty( "shopID" )]
	private string m_ShopID = string.Empty;

	[JsonProperty( "refreshUnixTimestamp" )]
	private int m_FreeRefreshUnixTimestamp;

	[JsonProperty( "slots" )]
	private FeatureShopSlotData[] m_Slots;

	[JsonIgnore]
	public string ShopID => m_ShopID;

	[JsonIgnore]
	public GSShop Shop => GSStaticData<GSShop>.ByID( m_ShopID );

	[JsonIgnore]
	public DateTime FreeRefreshTime => DBTimeHelper.ConvertToDateTime( m_FreeRefreshUnixTimestamp );

	[JsonIgnore]
	public TimeSpan TimeToFreeRefresh => FreeRefreshTime - DBTimeHelper.GetCurrentDBDateTime();

	[JsonIgnore]
	public int TotalSlots => m_Slots != null ? m_Slots.Length : 0;

	[JsonIgnore]
	public bool FreeRefreshAvailable => DBTimeHelper.GetCurrentDBDateTime() >= FreeRefreshTime;

	/// <summary>
	/// Matches on each slot's SlotIndex rather than array position; null when no slot matches.
	/// </summary>
	public FeatureShopSlotData GetSlot( int index )
	{
		for( int i = 0; i < m_Slots.Length; ++i )
		{
			if( m_Slots[i].SlotIndex == index )
			{
				return m_Slots[i];
			}
		}

		return null;
	}

	public FeatureShopSlotData GetSlot( string shopItemID )
	{
		for( int i = 0; i < m_Slots.Length; ++i )
		{
			if( m_Slots[i].ShopItemID == shopItemID )
			{
				return m_Slots[i];
			}
		}

		return null;
	}

	public bool CanAffordRefresh()
	{
		// A cost of 0 or less is skipped; each positive cost must not exceed what the user holds.
		if( Shop.RefreshCrownCost > 0 && Shop.RefreshCrownCost > CurrencyManager.getCurrency( LocalUser.CurrencyEnum.Crown ) )
		{
			return false;
		}

		if( Shop.RefreshCoinCost > 0 && Shop.RefreshCoinCost > CurrencyManager.getCurrency( LocalUser.CurrencyEnum.Coins ) )
		{
			return false;
		}

		if( Shop.RefreshItemCost > 0 )
		{
			int amount = 0;
			// TryGetValue leaves amount at 0 when the user holds none of the refresh item.
			BlitzHelper.currentUser.items.TryGetValue( Shop.RefreshItem.ID, out amount );

			if( Shop.RefreshItemCost > amount )
			{
				return false;
			}
		}

		return true;
	}

	public void UpdateFromServer( FeatureShopData fromServer )
	{
		m_FreeRefreshUnixTimestamp = fromServer.m_FreeRefreshUnixTimestamp;

		for( int i = 0; i < m_Slots.Length; ++i )
		{
			for( int j = 0; j < fromServer.m_Slots.Length; ++j )
			{
				if( m_Slots[i].SlotIndex == fromServer.m_Slots[j].SlotIndex )
				{
					m_Slots[i].UpdateFromServer( fromServer.m_Slots[j] );
				}
			}
		}
	}
}
