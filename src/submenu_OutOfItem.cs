/*
 * Popup shown when the player lacks enough of an item. It shows the owned count and, when the item
 * can be bought, the cost of crafting the missing amount. Setup fills the texts and the cost
 * fields that Button_BuyItem later sends with a craft request. The response opens a reward screen,
 * refreshes this popup and the calling menu, then closes the popup. The shop buttons instead open
 * the shop and close this popup, and while it is enabled, currency updates recolor the cost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DB;
using I2.Loc;
using ServerObjects;

public class submenu_OutOfItem : GameMenu
{
    [SerializeField] private SpriteSwapper img;
    [SerializeField] private SpriteSwapper costImg;
    [SerializeField] private Text txtName;
    [SerializeField] private Text txtDesc;
    [SerializeField] private Text txtQ;
    [SerializeField] private Button buttBuy;
    [SerializeField] private Button buttGoShop;
    [SerializeField] private Button buttBuyItem;
    [SerializeField] public Text m_TxtCost;
    [SerializeField] private Text m_TxtButtonHeader;
    public SpriteSwapper m_ImgCurrency;

    KeyValuePair<int, int> m_CurrentCost;
    int m_SelectedItemCraftingID; // Stores the TOC of the item to be crafted from the current selected item
    Item m_SelectedItem;
    public GameMenu m_Menu;
    menu_Shop.StoreCategory m_Category;
    /// <summary>
    /// Price of m_PurchaseQty crafts, in the currency given by m_PurchaseKey. It is set only for
    /// craftable items.
    /// </summary>
    int m_TotalCost;
    int m_PurchaseQty = 1;
    /// <summary>
    /// Stays -1 until a craftable item is set up.
    /// </summary>
    int m_PurchaseKey = -1;
    /// <summary>
    /// isBuyabble shows the buy and shop buttons, and shop further controls the shop button. menu
    /// is the caller that is refreshed after a purchase and closed when the shop opens.
    /// </summary>
    public void Setup(Item targetItem, menu_Shop.StoreCategory category, int missingQty, bool isBuyabble = true, GameMenu menu = null, bool shop = true)
    {
        if (missingQty <= 0)
        {
            Debug.Log("missing quantaty is 0!!");
            CloseMenu();
        }
        m_Menu = menu;
        m_Category = category;
        m_SelectedItem = targetItem;
        img.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + targetItem.img);
        // Items the user has never owned are shown as x0.
        if (!BlitzHelper.currentUser.items.ContainsKey(targetItem.ID))
        {
            txtQ.text = "x" + 0;
        }
        else
        {
            txtQ.text = "x" + BlitzHelper.currentUser.items[targetItem.ID];                
        }
        txtDesc.text = LocUtil.Localize("TXT_OutOfItem_Desc", targetItem.localizedDisplayName, missingQty.ToString() );
        // hides shop button
        buttBuy.transform.parent.gameObject.SetActive(isBuyabble);
        buttGoShop.transform.parent.gameObject.SetActive(isBuyabble && shop);

        //keeps track of the craftcost of the material
        if (isBuyabble)
        {           
            var cItems = CraftingDB.GetCraftingItems(targetItem.ID);// Lists of recipe items and requirements
            var cReqs = CraftingDB.GetCraftingRequirement(targetItem.ID);
            if (cItems != null && cItems.Count > 0) // Show recipe details for an item that can be crafted
            {
                m_SelectedItemCraftingID = targetItem.ID;
                // Integer division by the recipe's minimum, with the divisor floored at 1.
                // Example: 10 missing with minimum 5 gives 2 crafts, and with reqVal 30 the total
                // is 60. 7 missing with minimum 5 gives 1, since the remainder is dropped.
                m_PurchaseQty = missingQty / Mathf.Max(1, cItems[0].min);
                m_TotalCost = cReqs[0].reqVal * m_PurchaseQty;
                m_PurchaseKey = cReqs[0].reqKey;

                m_TxtCost.text = m_TotalCost.ToString();
                // The cost takes the out-of-resources color when the user cannot pay it.
                m_TxtCost.color = BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost, false) ? Color.white : ColorConstants.outOfResources;

                // Key 1 shows crowns and key 2 coins. Any other key leaves the sprite as it was.
                if (m_PurchaseKey == 1)
                {
                    m_ImgCurrency.SetSprite("UI_Eco_Crowns");
                }
                else if (m_PurchaseKey == 2)
                {
                    m_ImgCurrency.SetSprite("UI_Eco_Coin");
                }
            }
            else // Item not found? Hide the buy button
            {
                buttBuy.transform.parent.gameObject.SetActive( false );
                Debug.Log("craft containing item id " + targetItem.ID + " was not found");
            }
        }
    }

    public void ButtonInfo()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
    }

    /// <summary>
    /// Opens the shop to this item's category, hiding the hero summoner if it is showing
    /// </summary>
    public void Button_OpenShop()
    {
        if ( FindObjectOfType<menu_HeroSummoner>() != null )
        {
            FindObjectOfType<menu_HeroSummoner>().gameObject.SetActive( false );
        }

        // The calling menu is closed only once the shop is ready, while this popup closes right
        // away.
        VillageManager.Instance.OpenMenuAsync<menu_Shop>( VillageManager.MenuType.Menu_Shop, (menu_Shop menu) => 
        {
            menu.Setup( menu_Shop.StoreCategory.deals, false );
            // The shop opens on deals, and then the stored category is selected.
            menu.SetMenuState( m_Category );

            if ( m_Menu ) m_Menu.CloseMenu();
        } );
        CloseMenu();
    }

    public void Button_BuyItem()
    {
        // Without enough resources, nothing further happens here.
        if (BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost, true))
        {
            // buy item, then open submenu
            Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
            // Stays disabled until the craft response arrives, so the request cannot be sent
            // twice.
            buttBuyItem.interactable = false;
            ServerManager.Instance.SendMSG_villageCraft(m_SelectedItemCraftingID, "Out Of Resources", -10, (resp) =>
            {
                // Once the reward screen is ready, this shows the rewards, hides the loader,
                // refreshes the counts and lets the caller refresh. It then re-enables the button,
                // closes the popup and broadcasts the new currency.
                VillageManager.Instance.OpenMenuAsync<RewardSequenceScreen>( VillageManager.MenuType.Menu_RewardSequence, ( RewardSequenceScreen menu ) =>
                {
                    menu.Setup( resp, RewardSequenceScreen.Skintype.TOC );
                    Singleton<LoadingManager>.Instance.HideSmallLoad();
                    UpdateQuantity();

                    if ( m_Menu ) m_Menu.UpdateAfterRessuply();
                    buttBuyItem.interactable = true;
                    CloseMenu();
                    CurrencyManager.updateCurrency( BlitzHelper.currentUser.currency, "Resupply" );
                } );
            }, m_PurchaseQty);
        }
    }

    /// <summary>
    /// Redirects to the store
    /// </summary>
    public void Button_BuyMissing()
    {
        VillageManager.Instance.OpenMenuAsync<menu_Shop>( VillageManager.MenuType.Menu_Shop, ( menu_Shop menu ) => menu.Setup( menu_Shop.StoreCategory.deals, false ) );
        CloseMenu();
    }

    public void UpdateQuantity()
    {
        // Recomputes the same color and count that Setup shows.
        m_TxtCost.color = BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost, false) ? Color.white : ColorConstants.outOfResources;
        if (!BlitzHelper.currentUser.items.ContainsKey(m_SelectedItem.ID))
        {
            txtQ.text = "x" + 0;
        }
        else
        {
            txtQ.text = "x" + BlitzHelper.currentUser.items[m_SelectedItem.ID];
        }
    }

    /// <summary>
    /// The change amounts are not used; any currency update just refreshes the display.
    /// </summary>
    public void CurrencyChanged( long crownChange, long coinChange, string source )
    {
        UpdateQuantity();
    }

    protected override void OnEnable()
    {
        // Subscribed only while enabled and removed again in OnDisable.
        CurrencyManager.OnCurrencyUpdate += this.CurrencyChanged;
        base.OnEnable();
        VillageManager.Instance.SetTopVisible( true, false, true, false, false, false, false, false, false, false );
    }

    protected override void OnDisable()
    {
        // The top bar returns to the gacha layout if that menu is still open, and otherwise to the
        // village layout.
        if ( VillageManager.Instance.IsMenuOpen( VillageManager.MenuType.Menu_TieredGacha ) )
            VillageManager.Instance.SetTopVisible( false, true, true, true, true, true, true, false, false, false);
        else
            VillageManager.Instance.SetTopVisible( true, true, true, true, true, true, true, true, false, true );
        CurrencyManager.OnCurrencyUpdate -= this.CurrencyChanged;
        base.OnDisable();
    }

    public void Open()
    {
        gameObject.SetActive( true );
    }
}
