using System;

// The store front: its pack slots and the callback run when a pack (not a currency) is clicked.
public partial class subMenu_StoreFront
{
	private Action<GSStoreItems> m_OnPackClickedCallback;

	public listItem_StoreFrontPack[] m_FrontPacks = new listItem_StoreFrontPack[0];
}
