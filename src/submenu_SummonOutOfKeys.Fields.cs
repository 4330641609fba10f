using DB;
using UnityEngine;
using UnityEngine.UI;

// The out-of-keys popup of the summoner: the key the player lacks, the store item that sells it and
// its cost, and the buy and go-to-shop buttons.
public partial class submenu_SummonOutOfKeys
{
	private GSItem m_SelectedItem;
	private string m_SelectedItemStoreID;
	private CraftingDB.CraftCosts m_CurrentCost;
	private bool m_Buyable;

	public menu_HeroSummoner m_Summoner;
	public SpriteSwapper img;
	public Text txtName;
	public Text txtDesc;
	public Text txtQ;
	public Text m_TxtCost;
	public SpriteSwapper m_ImgCurrency;
	public GameObject buttBuy;
	public GameObject buttBuyKey;
	public GameObject buttGoShop;
}
