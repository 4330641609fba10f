/*
 * Holds one shop slot record from static JSON data, naming its shop ID, slot ID and index, with
 * Shop resolving the owning GSShop by ID.
 */
using Newtonsoft.Json;

[System.Serializable()]
public class GSShopSlot : GSStaticData<GSShopSlot>
{
	[JsonProperty("index")]
	private int m_Index;

	[JsonProperty("shopID")]
	private string m_ShopID = string.Empty;

	[JsonProperty("slotID")]
	private string m_SlotID = string.Empty;

	public GSShopSlot(){}

	[JsonIgnore]
	public string ShopID
	{
		get{ return m_ShopID; }
	}

	[JsonIgnore]
	public int Index
	{
		get{ return m_Index; }
	}

	[JsonIgnore]
	public GSShop Shop
	{
		get{ return GSShop.ByID( m_ShopID ); }
	}

	[JsonIgnore]
	public string SlotID
	{
		get{ return m_SlotID; }
	}
}
