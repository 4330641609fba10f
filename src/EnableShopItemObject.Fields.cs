using UnityEngine;

// Where a shop item's object shows: always, only in the shop list, or only in the pack preview.
public partial class EnableShopItemObject
{
	public enum EnabledState
	{
		Always,
		ShopList,
		ShopPreviewMenu
	}

	public EnabledState m_EnabledState;
}
