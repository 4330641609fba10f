/*
 * Provides a developer menu with two panels. One lists every entry in GSItem.data with a text
 * search and sends a typed item id and quantity to the server. The other adds or empties coins and
 * crowns. Init runs only on the first enable, building the item list and wiring the buttons. The
 * currency labels are refreshed on each enable and, while the menu is enabled, whenever
 * CurrencyManager.OnCurrencyUpdate fires. Preset currency buttons store a fixed amount in
 * CurrencyButton and are matched back to that entry by button reference when clicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public partial class menu_DevItemsAndCurrency : GameMenu
{
    [System.Serializable]
    private partial class CurrencyButton
    {
        public CurrencyButton()
        {
            // New preset entries default to an amount of 100.
            m_Quantity = 100;
        }

        public Button Button
        {
            get
            {
                return m_Button;
            }
        }

        public int Quantity
        {
            get
            {
                return m_Quantity;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Init();
        UpdateCurrencyText();

        // Subscribing here and unsubscribing in OnDisable keeps the handler from being added
        // twice, and a disabled menu receives no updates.
        CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdated;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdated;
    }

    private void Init()
    {
        if (m_Initialized)
        {
            return;
        }

        SetupItems();
        SetupCoins();
        SetupCrowns();

        m_Initialized = true;
    }

    private void SetupItems()
    {
        m_ItemsButton.onClick.AddListener(OnItemsButtonClicked);
        m_CurrencyButton.onClick.AddListener(OnCurrencyButtonClicked);

        var itemSearchResults = new List<DevItemScrollBox2DataSource>(GSItem.data.Count);
        // The flag alternates per item, starting false, to give striped rows in dictionary
        // enumeration order.
        var lightColour = false;
        foreach (var item in GSItem.data)
        {
            itemSearchResults.Add(new DevItemScrollBox2DataSource(item.Value, lightColour));
            lightColour = !lightColour;
        }

        m_ItemScrollBox.AddItems<DevItemScrollBox2DataSource>(itemSearchResults, m_ItemPrefab);
        // The template is hidden after the list is built so it does not appear as an extra row.
        m_ItemPrefab.SetActive(false);

        m_ItemClearSearchButton.onClick.AddListener(OnClearItemSearchButtonClicked);
        m_ItemSearchInput.onValueChanged.AddListener(OnItemSearchInputValueChanged);

        m_AddItemButton.onClick.AddListener(OnAddItemButtonClicked);

        // The menu starts on the items panel.
        OnItemsButtonClicked();
    }

    private void OnItemsButtonClicked()
    {
        m_ItemsPanel.SetActive(true);
        m_CurrencyPanel.SetActive(false);
    }

    private void OnCurrencyButtonClicked()
    {
        m_CurrencyPanel.SetActive(true);
        m_ItemsPanel.SetActive(false);
    }

    private void OnClearItemSearchButtonClicked()
    {
        // Setting the text raises onValueChanged, which clears the filter through
        // UpdateItemSearchFilter.
        m_ItemSearchInput.text = string.Empty;
    }

    private void OnItemSearchInputValueChanged(string value)
    {
        UpdateItemSearchFilter();
    }

    private void OnAddItemButtonClicked()
    {
        int itemId = 0;
        // An item id or quantity that is 0 or unparsable stops the request; a negative quantity is
        // sent as typed.
        int.TryParse(m_ItemIdInput.text, out itemId);
        if (itemId == 0)
        {
            return;
        }

        int quantity = 0;
        int.TryParse(m_ItemQuantityInput.text, out quantity);
        if (quantity == 0)
        {
            return;
        }

        ServerManager.Instance.SendMSG_addItem(itemId, quantity, false, OnItemsAdded);
    }

    private void UpdateItemSearchFilter()
    {
        // An empty search removes the filter so every item shows again.
        if (string.IsNullOrEmpty(m_ItemSearchInput.text))
        {
            m_ItemScrollBox.ClearFilter();
        }
        else
        {
            m_ItemScrollBox.ApplyFilter(ItemSearchFilter);
        }
    }

    /// <summary>
    /// Matching ignores case and checks name, falling back to name_id only when name is empty. For
    /// example, a name of "Iron Sword" matches the search "sword". Items with neither value are
    /// hidden while a search is active.
    /// </summary>
    private bool ItemSearchFilter(ScrollBox2DataSource data)
    {
        var itemData = data as DevItemScrollBox2DataSource;
        if (itemData == null || itemData.Item == null)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(itemData.Item.name))
        {
            return itemData.Item.name.ToLower().Contains(m_ItemSearchInput.text.ToLower());
        }
        else if (!string.IsNullOrEmpty(itemData.Item.name_id))
        {
            return itemData.Item.name_id.ToLower().Contains(m_ItemSearchInput.text.ToLower());
        }

        return false;
    }

    private void OnItemsAdded(ServerObj_Response response)
    {
    }

    private void SetupCoins()
    {
        m_AddCoinsButton.onClick.AddListener(OnAddCoinsButtonClicked);
        m_ClearCoinsButton.onClick.AddListener(OnClearCoinsButtonClicked);

        var length = m_CoinsButtons.Length;
        for (var i = 0; i < length; ++i)
        {
            var button = m_CoinsButtons[i].Button;
            if (button == null)
            {
                continue;
            }

            // button is declared inside the loop, so each lambda captures its own button.
            button.onClick.AddListener(() => OnAddCoinsQuantityButtonClicked(button));
        }
    }

    private void OnAddCoinsButtonClicked()
    {
        int coins = 0;
        // Unparsable input leaves 0, which AddCurrency ignores.
        int.TryParse(m_CoinsInput.text, out coins);
        AddCurrency((int)LocalUser.CurrencyEnum.coins, coins);
    }

    private void OnClearCoinsButtonClicked()
    {
        ServerManager.Instance.SendMSG_dev_emptyCurrency((int)LocalUser.CurrencyEnum.coins);
    }

    private void OnAddCoinsQuantityButtonClicked(Button button)
    {
        if (button == null)
        {
            return;
        }

        // Finds the preset whose button was clicked. If several entries share that button, the
        // last one wins, and no match leaves 0, which is not sent.
        int coins = 0;
        var length = m_CoinsButtons.Length;
        for (var i = 0; i < length; i++)
        {
            var c = m_CoinsButtons[i].Button;
            if (c == null)
            {
                continue;
            }

            if (c == button)
            {
                coins = m_CoinsButtons[i].Quantity;
            }
        }
        AddCurrency((int)LocalUser.CurrencyEnum.coins, coins);
    }

    private void SetupCrowns()
    {
        m_AddCrownsButton.onClick.AddListener(OnAddCrownsButtonClicked);
        m_ClearCrownsButton.onClick.AddListener(OnClearCrownsButtonClicked);

        // Wires the crown presets the same way as the coin presets in SetupCoins.
        var length = m_CrownsButtons.Length;
        for (var i = 0; i < length; ++i)
        {
            var button = m_CrownsButtons[i].Button;
            if (button == null)
            {
                continue;
            }

            button.onClick.AddListener(() => OnAddCrownsQuantityButtonClicked(button));
        }
    }

    private void OnAddCrownsButtonClicked()
    {
        int crowns = 0;
        int.TryParse(m_CrownsInput.text, out crowns);
        AddCurrency((int)LocalUser.CurrencyEnum.crowns, crowns);
    }

    private void OnClearCrownsButtonClicked()
    {
        ServerManager.Instance.SendMSG_dev_emptyCurrency((int)LocalUser.CurrencyEnum.crowns);
    }

    private void OnAddCrownsQuantityButtonClicked(Button button)
    {
        if (button == null)
        {
            return;
        }

        // Same lookup as for coins, over m_CrownsButtons.
        int crowns = 0;
        var length = m_CrownsButtons.Length;
        for (var i = 0; i < length; i++)
        {
            var c = m_CrownsButtons[i].Button;
            if (c == null)
            {
                continue;
            }

            if (c == button)
            {
                crowns = m_CrownsButtons[i].Quantity;
            }
        }
        AddCurrency((int)LocalUser.CurrencyEnum.crowns, crowns);
    }

    private void AddCurrency(int currencyType, int quantity)
    {
        // This zero check covers every add path: typed input and presets alike.
        if (quantity == 0)
        {
            return;
        }

        ServerManager.Instance.SendMSG_dev_addCurrency(currencyType, quantity);
    }

    /// <summary>
    /// The change amounts and source are ignored; the labels re-read the totals.
    /// </summary>
    private void OnCurrencyUpdated(long crownChange, long coinChange, string source)
    {
        UpdateCurrencyText();
    }

    private void UpdateCurrencyText()
    {
        m_CoinsQuantityText.text = string.Format("Quantity: {0}", CurrencyManager.getCurrency(LocalUser.CurrencyEnum.coins));
        m_CrownsQuantityText.text = string.Format("Quantity: {0}", CurrencyManager.getCurrency(LocalUser.CurrencyEnum.crowns));
    }
}
