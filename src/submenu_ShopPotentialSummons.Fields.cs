using UnityEngine;
using UnityEngine.UI;

// The possible summons of a key or pack: the store item, the header and note texts, and the list of
// possible heroes.
public partial class submenu_ShopPotentialSummons
{
	private GSStoreItems m_StoreObj;

	public Text txtHeader;
	public Text m_VmText;
	public ScrollBox summonScrollList;
	public GameObject listItemPrefab;
}
