using System.Collections.Generic;

// The feature shops known to the client, by shop id.
public partial class FeatureShopManager
{
	private Dictionary<string, FeatureShopData> m_Shops;
}
