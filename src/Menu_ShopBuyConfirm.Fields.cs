using DB;
using UnityEngine;
using UnityEngine.UI;

// The shop's buy confirmation: the store item chosen, its cost and whether the player can afford
// it, its texts and image, and the buy and close buttons.
public partial class menu_ShopBuyConfirm
{
	private menu_Shop shopParent;
	private CraftingDB.CraftCosts m_Cost;
	private bool m_affordable;

	public GSStoreItems selectedStoreObj;
	public bool tutorialButtonPressed;

	public Text m_TxtName;
	public Text m_TxtDesc;
	public Text m_TxtCost;
	public SpriteSwapper itemAvatar;
	public SpriteSwapper currencyIcon;
	public TooltipButton m_TooltipButton;
	public Button m_ButtonBuy;
	public Button m_ButtonClose1;
	public Button m_ButtonClose2;
	public ParticleSystem rewardAnim;
}
