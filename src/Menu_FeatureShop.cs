/*
 * Builds a paged feature-shop screen from a static shop definition plus per-player slot data from
 * FeatureShopManager. Setup clears any pages left from a previous opening, then lays out cached
 * slot data at once or waits for OnShopDataReceived. Slots are split eight per page into copies of
 * a template page, which are handed to the carousel; the page indicators and left/right arrows
 * follow the focused page through OnCarouselPageChanged. Update runs a one-second tick that
 * redraws the refresh controls, and both refresh paths pass OnRefresh as the callback that redraws
 * every slot and clears the m_RefreshingShop guard. Slot clicks open the purchase confirmation
 * submenu, whose success callback redraws just that slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class menu_FeatureShop : GameMenu, IGameMenu
{
    [Header("Menu - General")]
    [SerializeField] private RawImageLoader m_BackgroundImage;
    [SerializeField] private Text m_TitleText;

    [Header("Menu - Store")]
    [SerializeField] private GameObject m_StorePageExample;
    [SerializeField] private RectTransform m_StorePageParent;
    [SerializeField] private GameObject m_StoreItemExample;
    [Space(10)]
    [SerializeField] private RectTransform m_PageIndicatorParent;
    [SerializeField] private GameObject m_PageIndicatorOnExample;
    [SerializeField] private GameObject m_PageIndicatorOffExample;
    [Space(10)]
    [SerializeField] private Button m_LeftButton;
    [SerializeField] private Button m_RightButton;
    [Space(10)]
    [SerializeField] private CarouselMenu m_CarouselMenu;

    [Header("Menu - Refresh")]
    [SerializeField] private GameObject m_PaidRefreshContainer;
    [SerializeField] private Text m_PaidRefreshTimerText;
    [SerializeField] private Text m_PaidRefreshCostText;
    [SerializeField] private RawImageLoader m_PaidRefreshCostImage;
    [SerializeField] private Button m_PaidRefreshButton;
    [Space(10)]
    [SerializeField] private GameObject m_FreeRefreshContainer;
    [SerializeField] private Button m_FreeRefreshButton;

    [Header("Menu - Item Cell")]
    [SerializeField] private submenu_FeatureShopPurchaseConfirmation m_PurchasePopup;
    [Space(10)]
    [SerializeField] private GameObject m_LoadingIndicator;

    /// <summary>
    /// Maps each placed slot's data to its cell, so a purchase can redraw one cell and a refresh
    /// can redraw all of them; Add throws if the same slot data object is placed twice.
    /// </summary>
    private Dictionary<FeatureShopSlotData, listItem_FeatureShopSlot> m_ShopSlots = new Dictionary<FeatureShopSlotData, listItem_FeatureShopSlot>();
    private List<RectTransform> m_ShopPages = new List<RectTransform>();
    private List<PageIndicator> m_PageIndicators = new List<PageIndicator>();

    /// <summary>
    /// Page the carousel is focused on: the arrows move it by one, and a carousel coming to rest
    /// overwrites it.
    /// </summary>
    private int m_FocusedPageIndex;
    /// <summary>
    /// Fraction of a second (0 to 1) since the refresh controls were last redrawn; null before shop
    /// data is shown and after close, which stops the tick in Update.
    /// </summary>
    private float? m_RefreshTimer;

    private GSShop m_Shop;
    private FeatureShopData m_ShopData;
    /// <summary>
    /// Carousel stopped state from the previous frame, used to catch the frame where it comes to
    /// rest.
    /// </summary>
    private bool m_CarouselWasStopped;
    /// <summary>
    /// True from sending a free or paid refresh request until OnRefresh runs; while set, refresh
    /// buttons and slot clicks are ignored.
    /// </summary>
    private bool m_RefreshingShop;

    private Action m_OnMenuClose;

    #region Init

    private void Awake()
    {
        m_LeftButton.onClick.AddListener(OnLeftButtonClicked);
        m_RightButton.onClick.AddListener(OnRightButtonClicked);
        m_PaidRefreshButton.onClick.AddListener(OnPaidRefreshButtonClicked);
        m_FreeRefreshButton.onClick.AddListener(OnFreeRefreshButtonClicked);
    }

    #endregion

    #region Update Methods

    protected override void Update()
    {
        base.Update();

        bool carouselStopped = m_CarouselMenu.IsStopped();
        // Only the change from moving to stopped reports a page change, so a resting carousel does
        // not redo the page update every frame.
        if (!m_CarouselWasStopped && carouselStopped)
        {
            int index = m_CarouselMenu.GetCurrentIndex();
            OnCarouselPageChanged(index);
        }
        m_CarouselWasStopped = carouselStopped;

        if (!m_RefreshTimer.HasValue)
            return;

        // Frame time is added and clamped, so 0.98 plus a 0.05 s frame becomes 1, the controls are
        // redrawn and the count restarts at 0; the countdown text therefore updates about once per
        // second.
        m_RefreshTimer = Mathf.Clamp01(m_RefreshTimer.Value + Time.deltaTime);
        if (m_RefreshTimer >= 1f)
        {
            m_RefreshTimer = 0f;
            SetupRefreshButtons();
        }
    }

    #endregion

    #region Implementation Methods

    public void ChangeTopConfig()
    {
        // With a shop definition the readout is pointed at the shop's currency item; without one
        // the same top bar is shown with the second-to-last flag off and no readout item set.
        if (m_Shop != null)
        {
            VillageManager.Instance.TopBarMenu.ItemReadout.SetItemID(m_Shop.CurrencyItem.ID);
            VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true,
                false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, true, true);
        }
        else
        {
            VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true,
                false, false, false, ReadoutEvent.ReadoutCategory.defaulted, false, false, true);
        }
    }

    #endregion

    #region IGameMenu

    public override bool DestroyOnClose()
    {
        // The instance and its built pages survive closing, so Setup must clear the old pages with
        // CleanUp before building new ones.
        return false;
    }

    public override void OnMenuClose()
    {
        m_BackgroundImage.UnloadSprite();
        m_RefreshTimer = null;

        if (m_OnMenuClose != null)
        {
            m_OnMenuClose();
            // Cleared after the call so the callback given to Setup runs at most once.
            m_OnMenuClose = null;
        }
    }

    #endregion

    #region Setup Methods

    public void Setup(string shopID, Action onMenuClose = null)
    {
        // Must be set before SetupShopInfo and the refresh setup, which read it.
        m_Shop = GSStaticData<GSShop>.ByID(shopID);

        CleanUp();
        SetupEmpty();

        // Cached data builds the pages now; otherwise the carousel is disabled and the loading
        // indicator from SetupEmpty stays up until OnShopDataReceived builds them and
        // SetupShopData re-enables the carousel.
        if (Singleton<FeatureShopManager>.Instance.TryGetShopData(shopID, out m_ShopData))
        {
            SetupShopData();
            ChangeTopConfig();
        }
        else
        {
            m_CarouselMenu.enabled = false;
            Singleton<FeatureShopManager>.Instance.GetShopData(shopID, OnShopDataReceived);
        }

        // Runs in both branches so the title and background are already shown while slot data
        // loads.
        SetupShopInfo();

        m_OnMenuClose = onMenuClose;
    }

    private void SetupEmpty()
    {
        m_LoadingIndicator.SetActive(true);
        m_StorePageExample.SetActive(false);

        m_PageIndicatorOnExample.SetActive(false);
        m_PageIndicatorOffExample.SetActive(false);

        m_LeftButton.gameObject.SetActive(false);
        m_RightButton.gameObject.SetActive(false);

        m_PaidRefreshContainer.SetActive(false);
        m_FreeRefreshContainer.SetActive(false);

        m_PurchasePopup.gameObject.SetActive(false);
    }

    private void SetupShopInfo()
    {
        m_BackgroundImage.SetSprite(m_Shop.BackgroundImage, false);
        m_TitleText.text = m_Shop.LocalizedTitle;
    }

    private void SetupShopData()
    {
        // The template page is briefly active so the pages cloned from it in GetShopPage start
        // active; it is hidden again afterwards so only the clones show.
        m_StorePageExample.SetActive(true);

        for (int i = 0; i < m_ShopData.TotalSlots; i++)
        {
            // The page is fetched before the null check, so an empty slot still creates its page:
            // ten slots with slots 8 and 9 null still give two pages, the second one empty.
            RectTransform shopPage = GetShopPage(i);
            if (m_ShopData.GetSlot(i) == null)
                continue;

            GameObject listItem = Instantiate(m_StoreItemExample, shopPage, false);
            listItem_FeatureShopSlot itemSlot = listItem.GetComponent<listItem_FeatureShopSlot>();
            itemSlot.Setup(m_ShopData.GetSlot(i), OnSlotButtonClicked);

            m_ShopSlots.Add(m_ShopData.GetSlot(i), itemSlot);
        }

        m_StorePageExample.SetActive(false);
        m_LoadingIndicator.SetActive(false);

        m_CarouselMenu.Setup(m_ShopPages.ToArray(), OnCarouselPageChanged);
        m_CarouselMenu.enabled = true;

        // Starts the one-second refresh tick in Update.
        m_RefreshTimer = 0f;

        SetupPageIndicators();
        SetupRefreshButtons();
        // Sets the indicators and arrows for the first page.
        OnCarouselPageChanged(0);
    }

    private void SetupPageIndicators()
    {
        // Both templates are briefly active so the indicator copies start active.
        m_PageIndicatorOnExample.SetActive(true);
        m_PageIndicatorOffExample.SetActive(true);

        // Indicators are only made when the slots exceed one page of eight; with 20 slots there
        // are 3 pages and 3 indicators, with 8 or fewer the list stays empty and
        // UpdatePageIndicators does nothing.
        if (m_ShopData.TotalSlots > 8)
        {
            for (int i = 0; i < m_ShopPages.Count; i++)
                m_PageIndicators.Add(new PageIndicator(m_PageIndicatorParent, m_PageIndicatorOnExample, m_PageIndicatorOffExample));
        }

        m_PageIndicatorOnExample.SetActive(false);
        m_PageIndicatorOffExample.SetActive(false);
    }

    private void SetupRefreshButtons()
    {
        // Exactly one of the two refresh containers is shown.
        m_FreeRefreshContainer.SetActive(m_ShopData.FreeRefreshAvailable);
        m_PaidRefreshContainer.SetActive(!m_ShopData.FreeRefreshAvailable);

        if (!m_ShopData.FreeRefreshAvailable)
        {
            // Countdown to the next free refresh, truncated to whole seconds.
            m_PaidRefreshTimerText.text = TimeStringConverter.SecToString((int)m_ShopData.TimeToFreeRefresh.TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);

            // Costs are checked crowns, then coins, then item, and only the first positive one is
            // shown; the click handler and confirmation popup use the same order.
            if (m_Shop.RefreshCrownCost > 0)
            {
                m_PaidRefreshCostText.text = m_Shop.RefreshCrownCost.ToString();
                m_PaidRefreshCostImage.SetSprite(DB.ItemDB.CurrencySpritePath(LocalUser.CurrencyEnum.crowns, false));
            }
            else if (m_Shop.RefreshCoinCost > 0)
            {
                m_PaidRefreshCostText.text = m_Shop.RefreshCoinCost.ToString();
                m_PaidRefreshCostImage.SetSprite(DB.ItemDB.CurrencySpritePath(LocalUser.CurrencyEnum.coins, false));
            }
            else if (m_Shop.RefreshItemCost > 0)
            {
                m_PaidRefreshCostText.text = m_Shop.RefreshItemCost.ToString();
                m_PaidRefreshCostImage.SetSprite(m_Shop.RefreshItem.img); 
            }
        }
    }

    #endregion

    #region Helper Methods

    private RectTransform GetShopPage(int slotIndex)
    {
        // Eight slots per page: slots 0 to 7 go on page 0, slot 8 on page 1, slot 17 on page 2.
        int pageIndex = slotIndex / 8;

        // A page is made only when the index reaches the count; SetupShopData asks in increasing
        // slot order, so pages are added one at a time without gaps.
        if (pageIndex >= m_ShopPages.Count)
        {
            GameObject storePage = Instantiate(m_StorePageExample, m_StorePageParent, false);
            // Removes whatever the cloned template holds, so each page is filled only by slot
            // cells.
            for (int i = 0; i < storePage.transform.childCount; i++)
            {
                Destroy(storePage.transform.GetChild(i).gameObject);
            }

            m_ShopPages.Add(storePage.transform as RectTransform);
        }

        return m_ShopPages[pageIndex];
    }

    private void CleanUp()
    {
        for (int i = 0; i < m_ShopPages.Count; i++)
        {
            // Detaching first takes the old pages out of the parent straight away, because Destroy
            // only removes them at the end of the frame while new pages may be built in the same
            // frame.
            m_ShopPages[i].transform.SetParent(null);
            Destroy(m_ShopPages[i].gameObject);
        }

        m_ShopPages.Clear();

        for (int i = 0; i < m_PageIndicators.Count; i++)
        {
            m_PageIndicators[i].Destroy();
        }

        m_PageIndicators.Clear();
        // The cells themselves were children of the destroyed pages; only the map needs clearing.
        m_ShopSlots.Clear();
    }

    private void UpdateCarouselButtonDisplay()
    {
        m_LeftButton.gameObject.SetActive(m_FocusedPageIndex > 0);
        // The right arrow hides on the last page; with no pages both arrows stay hidden.
        m_RightButton.gameObject.SetActive(m_FocusedPageIndex < (m_ShopPages.Count - 1));
    }

    private void UpdatePageIndicators(int pageIndex)
    {
        for (int i = 0; i < m_PageIndicators.Count; i++)
        {
            m_PageIndicators[i].SetState(i == pageIndex);
        }
    }

    #endregion

    #region Event Methods

    private void OnLeftButtonClicked()
    {
        // Keeps the index within 0 to page count minus 1; when the carousel then stops, Update
        // reports the same page through OnCarouselPageChanged.
        if (m_FocusedPageIndex > 0)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
            m_FocusedPageIndex--;
            m_CarouselMenu.ScrollToIndex(m_FocusedPageIndex, false);
        }
    }

    private void OnRightButtonClicked()
    {
        if (m_FocusedPageIndex < (m_ShopPages.Count - 1))
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
            m_FocusedPageIndex++;
            m_CarouselMenu.ScrollToIndex(m_FocusedPageIndex, false);
        }
    }

    private void OnPaidRefreshButtonClicked()
    {
        if (m_RefreshingShop)
            return;

        // Each positive cost is checked in order crowns, coins, item; the first one the player
        // cannot cover opens its shortage menu and ends the click, and only when all pass is
        // confirmation asked.
        if (m_Shop.RefreshCrownCost > 0)
        {
            long crowns = CurrencyManager.getCurrency((int)LocalUser.CurrencyEnum.crowns);
            if (m_Shop.RefreshCrownCost > crowns)
            {
                VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns,
                    delegate (menu_OutOfCrowns menu)
                    {
                        menu.Setup(m_Shop.RefreshCrownCost);
                    });
                return;
            }
        }

        if (m_Shop.RefreshCoinCost > 0)
        {
            long coins = CurrencyManager.getCurrency((int)LocalUser.CurrencyEnum.coins);
            if (m_Shop.RefreshCoinCost > coins)
            {
                Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
                VillageManager.Instance.OpenMenu<menu_OutOfCoins>(VillageManager.MenuType.Menu_OutOfCoins,
                    delegate (menu_OutOfCoins menu)
                    {
                        menu.Setup(m_Shop.RefreshCoinCost);
                    });
                return;
            }
        }

        if (m_Shop.RefreshItemCost > 0)
        {
            int count = 0;
            // A missing item leaves count at 0; with a cost of 5 and 2 held, the resupply menu is
            // asked for the 3 missing.
            BlitzHelper.currentUser.items.TryGetValue(m_Shop.RefreshItem.ID, out count);
            if (m_Shop.RefreshItemCost > count)
            {
                Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
                VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply,
                    delegate (Menu_Resupply menu)
                    {
                        menu.Setup(m_Shop.RefreshItem, menu_Shop.StoreCategory.currencies, m_Shop.RefreshItemCost - count);
                    });
                return;
            }
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        GSConfirmationPopupData popup = GSStaticData<GSConfirmationPopupData>.ByID("FeatureShop_RefreshConfirm");
        // The amount shown uses the same crown, coin, item priority as SetupRefreshButtons.
        PopupManager.Instance().NewConfirmationPopup(popup, OnPaidRefreshConfirmed, null, m_Shop.RefreshCrownCost > 0 ? m_Shop.RefreshCrownCost : (m_Shop.RefreshCoinCost > 0 ? m_Shop.RefreshCoinCost : m_Shop.RefreshItemCost));
    }

    private void OnFreeRefreshButtonClicked()
    {
        if (m_RefreshingShop)
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Set before the request so repeated taps are ignored until OnRefresh.
        m_RefreshingShop = true;
        Singleton<FeatureShopManager>.Instance.FreeRefresh(m_Shop.id, OnRefresh);
    }

    private void OnPaidRefreshConfirmed()
    {
        // The guard is set on confirmation, not on the first tap, because the confirmation popup
        // may be dismissed.
        m_RefreshingShop = true;
        Singleton<FeatureShopManager>.Instance.PurchaseRefresh(m_Shop.id, OnRefresh);
    }

    private void OnSlotButtonClicked(FeatureShopSlotData slotData)
    {
        if (m_RefreshingShop)
            return;

        // Only a remaining count of exactly zero blocks here; an unaffordable slot still opens the
        // popup, which shows and rechecks affordability.
        if (slotData.GetPurchasesRemaining() == 0)
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.NOTIFICATION);
            Tooltip.Get().OpenTooltip("FeatureShop_PurchaseLimitReached");
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            m_PurchasePopup.Setup(slotData, delegate ()
            {
                OnPurchase(slotData);
            });
        }
    }

    private void OnPurchase(FeatureShopSlotData slotData)
    {
        listItem_FeatureShopSlot itemSlot = null;
        // Slot data not placed on this screen is ignored.
        if (m_ShopSlots.TryGetValue(slotData, out itemSlot))
        {
            itemSlot.RefreshState();
        }
    }

    private void OnCarouselPageChanged(int index)
    {
        m_FocusedPageIndex = index;

        UpdatePageIndicators(index);
        UpdateCarouselButtonDisplay();
    }

    private void OnShopDataReceived(FeatureShopData shopData)
    {
        m_ShopData = shopData;

        // Late data is laid out the same way as the cached path in Setup.
        SetupShopData();
        ChangeTopConfig();
    }

    private void OnRefresh()
    {
        // The pages and cells are kept after a refresh; each cell only redraws its own state.
        foreach (KeyValuePair<FeatureShopSlotData, listItem_FeatureShopSlot> slotPair in m_ShopSlots)
        {
            slotPair.Value.RefreshState();
        }

        SetupRefreshButtons();
        m_RefreshingShop = false;
    }

    #endregion

    #region Helper Classes

    /// <summary>
    /// A page dot whose on image is a child of the off image, centred on it: toggling the child
    /// switches the dot, and destroying the off object removes both.
    /// </summary>
    private class PageIndicator
    {
        private GameObject m_Off;
        private GameObject m_On;

        public PageIndicator(RectTransform parent, GameObject onPrefab, GameObject offPrefab)
        {
            m_Off = Instantiate(offPrefab, parent, false);
            m_On = Instantiate(onPrefab, m_Off.transform, false);
            m_On.transform.localPosition = Vector3.zero;
        }

        public void SetState(bool state)
        {
            m_On.SetActive(state);
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(m_Off);
        }
    }

    #endregion
}
